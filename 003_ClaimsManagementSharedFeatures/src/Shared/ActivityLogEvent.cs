/*
 * Defines each kind of activity-log event as an enum member and attaches three kinds of metadata
 * through attributes. The metadata are a localized display name given by a key in the Shared
 * resource class, one or more text keys in the ActivityTile resource class, and a Visibility
 * setting of two flags plus a PermissionMode. Attributes only take effect when code reads them
 * through reflection, so this file holds data and no behaviour. Members are claim events
 * (PermissionMode.Claims), settlement events (PermissionMode.Settlements) and three
 * custom-calendar events (PermissionMode.None). Keys are written with nameof, so renaming or
 * deleting a resource property breaks the build instead of producing a missing key at run time.
 */
using ClaimsManagement.Shared.Attributes;
using ClaimsManagement.Shared.Features.Permissions;
using Enable.EnumDisplayName;
using ClaimsManagement.Languages.General;
using ActivityTile = ClaimsManagement.Languages.General.ActivityTile;

namespace ClaimsManagement.Shared.Features.Shared
{
	using Shared = ClaimsManagement.Languages.General.Shared;

	/// <summary>
	/// No member has an explicit value, so each takes its declaration position as its number:
	/// ClaimCreated is 0, ClaimDeleted 1, ClaimEdited 2, and SettlementApproved, the last, is 68.
	/// Inserting, removing or reordering a member renumbers every member after it, which matters to
	/// anything that keeps the numbers rather than the names. Across the whole enum, the second
	/// Visibility flag is true only where the first is; no member uses (false, true).
	/// </summary>
	public enum ActivityLogEvent
	{
		/// <summary>
		/// Shared resolves to the resource class because its alias sits inside the namespace block.
		/// At file level the name would bind first to the enclosing
		/// ClaimsManagement.Shared.Features.Shared namespace, and typeof(Shared) would not compile.
		/// Throughout the enum, the display-name key is the member's own name.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimCreated), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.CreatedTheClaim), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Claims)]
		ClaimCreated,

		[EnumDisplayName(nameof(Shared.ClaimDeleted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.DeletedTheClaim), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimDeleted,

		/// <summary>
		/// Deleting this member would shift every later member down by one, for example
		/// ClaimCommentAdded from 3 to 2. [Obsolete] makes any new reference raise a compiler
		/// warning. It is the only member with no ActivityTileText attribute, so reading that
		/// attribute from it finds nothing.
		/// </summary>
		[Obsolete("Replaced by ClaimNameEdited & ClaimStatusEdited")]
		[EnumDisplayName(nameof(Shared.ClaimEdited), typeof(Shared))]
		[Visibility(false, false, PermissionMode.Claims)]
		ClaimEdited,

		[EnumDisplayName(nameof(Shared.ClaimCommentAdded), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AddedComment), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimCommentAdded,

		/// <summary>
		/// Carries a single tile key and both Visibility flags false, unlike
		/// ClaimsScheduledForAgreement below, which has two keys and a true first flag.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimScheduled), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ScheduledTheClaim), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Claims)]
		ClaimScheduled,

		/// <summary>
		/// The third ActivityTileText argument adds a second key, with the one-claim text first and
		/// the multiple-claims text second. Every ScheduledFor and GeneratedFor member in the enum
		/// follows this pattern with Visibility(true, false).
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimsScheduledForAgreement), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ScheduledOneClaim), typeof(ActivityTile), nameof(ActivityTile.ScheduledMulitpleClaims))]
		[Visibility(true, false, PermissionMode.Claims)]
		ClaimsScheduledForAgreement,

		[EnumDisplayName(nameof(Shared.ClaimFileUploaded), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.UploadedFile), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimFileUploaded,

		[EnumDisplayName(nameof(Shared.ClaimFileDeleted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.DeletedFile), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimFileDeleted,

		/// <summary>
		/// The third argument is null and the alternate key comes fourth, so this key sits in a
		/// different slot from the one/multiple pairs. ClaimStatusEdited and SettlementNameEdited
		/// use the same null-then-fourth layout.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimNameEdited), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.EditedTheClaimNameFor), typeof(ActivityTile), null, nameof(ActivityTile.EditedTheClaimName))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimNameEdited,

		[EnumDisplayName(nameof(Shared.ClaimStatusEdited), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.EditedTheClaimStatusFor), typeof(ActivityTile), null, nameof(ActivityTile.EditedTheClaimStatus))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimStatusEdited,

		/// <summary>
		/// Points at ActivityTile.Empty. Every member that uses that key also has both Visibility
		/// flags false: this one, AgreementAddedToClaims, the three custom-calendar members,
		/// AgreementAddedToSettlements and SettlementApproved.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimApproved), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.Empty), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Claims)]
		ClaimApproved,

		/// <summary>
		/// Here the third slot holds a from-draft variant rather than a plural, so that slot does
		/// not carry one fixed kind of text across members. SettlementAdvanced uses it the same
		/// way.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimAdvanced), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ClaimAdvanced), typeof(ActivityTile), nameof(ActivityTile.ClaimAdvancedFromDraft))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimAdvanced,

		/// <summary>
		/// Same one/multiple key layout as ClaimsScheduledForAgreement, with keys worded for
		/// several agreements.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimsScheduledForAgreements), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ScheduledOneClaimForMultipleAgreements), typeof(ActivityTile), nameof(ActivityTile.ScheduledMulitpleClaimsForMultipleAgreements))]
		[Visibility(true, false, PermissionMode.Claims)]
		ClaimsScheduledForAgreements,

		[EnumDisplayName(nameof(Shared.ClaimAdvancedToClosedState), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AdvancedToClosed), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimAdvancedToClosedState,

		[EnumDisplayName(nameof(Shared.ClaimsGeneratedForAgreement), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.GeneratedOneClaim), typeof(ActivityTile), nameof(ActivityTile.GeneratedMulitpleClaims))]
		[Visibility(true, false, PermissionMode.Claims)]
		ClaimsGeneratedForAgreement,

		[EnumDisplayName(nameof(Shared.ClaimsGeneratedForAgreements), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.GeneratedOneClaimForMultipleAgreements), typeof(ActivityTile), nameof(ActivityTile.GeneratedMulitpleClaimsForMultipleAgreements))]
		[Visibility(true, false, PermissionMode.Claims)]
		ClaimsGeneratedForAgreements,

		/// <summary>
		/// ActivityTile.Queried is also the tile key of SettlementQueried, so editing that resource
		/// text changes both events.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimQueried), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.Queried), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimQueried,

		/// <summary>
		/// The ContinuedTheApprovalWorkflow key is shared with SettlementWorkflowContinued.
		/// ClaimWorkflowStopped and SettlementWorkflowStopped use separate keys.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimWorkflowContinued), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ContinuedTheApprovalWorkflow), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimWorkflowContinued,

		[EnumDisplayName(nameof(Shared.ClaimWorkflowStopped), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ClaimStopped), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimWorkflowStopped,

		[EnumDisplayName(nameof(Shared.ClaimPosted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ClaimPosted), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimPosted,

		[EnumDisplayName(nameof(Shared.ClaimSettled), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ClaimSettled), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimSettled,

		[EnumDisplayName(nameof(Shared.ClaimAdjusted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ClaimAdjusted), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimAdjusted,

		/// <summary>
		/// Differs from ClaimCommentAdded only in its second Visibility flag, which is false here
		/// and true there. The settlement comment pair repeats that split.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimInternalCommentAdded), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AddedInternalComment), typeof(ActivityTile))]
		[Visibility(true, false, PermissionMode.Claims)]
		ClaimInternalCommentAdded,

		/// <summary>
		/// First settlement member, at value 23. After it, claim, settlement and calendar members
		/// are interleaved, so the three PermissionMode groups cannot be told apart by numeric
		/// range; only the Visibility attribute separates them.
		/// </summary>
		[EnumDisplayName(nameof(Shared.SettlementDeleted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.DeletedTheSettlement), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementDeleted,

		[EnumDisplayName(nameof(Shared.SettlementPosted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.SettlementPosted), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementPosted,

		[EnumDisplayName(nameof(Shared.SettlementSettled), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.SettlementSettled), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementSettled,

		/// <summary>
		/// The singular AgreementAddedToClaim and AgreementAddedToClaims both have
		/// Visibility(false, false). AgreementsAddedToClaim below has (true, true) and a
		/// single/many key pair.
		/// </summary>
		[EnumDisplayName(nameof(Shared.AgreementAddedToClaim), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AgreementAddedToClaim), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Claims)]
		AgreementAddedToClaim,

		[EnumDisplayName(nameof(Shared.AgreementAddedToClaims), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.Empty), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Claims)]
		AgreementAddedToClaims,

		/// <summary>
		/// Unlike the ScheduledFor and GeneratedFor members, this one-versus-many pair has a true
		/// second Visibility flag.
		/// </summary>
		[EnumDisplayName(nameof(Shared.AgreementsAddedToClaim), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.SingleAgreementAddedToClaim), typeof(ActivityTile), nameof(ActivityTile.ManyAgreementsAddedToClaim))]
		[Visibility(true, true, PermissionMode.Claims)]
		AgreementsAddedToClaim,

		[EnumDisplayName(nameof(Shared.ClaimAgreementRemoved), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AgreementRemovedFromClaim), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Claims)]
		ClaimAgreementRemoved,

		/// <summary>
		/// The arguments wrap onto two lines; the wrapped nameof is still the third argument, the
		/// many-agreements key. ClaimAgreementRemoved above has (false, false), while this plural
		/// form has (true, true).
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimAgreementsRemoved), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.SingleAgreementRemovedFromClaim), typeof(ActivityTile),
			nameof(ActivityTile.ManyAgreementsRemovedFromClaim))]
		[Visibility(true, true, PermissionMode.Claims)]
		ClaimAgreementsRemoved,

		/// <summary>
		/// Every comment-deletion member in the enum, for claims and for settlements alike, has
		/// both Visibility flags false, while the matching comment-added members have a true first
		/// flag.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimInternalCommentDeleted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.DeletedInternalComment), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Claims)]
		ClaimInternalCommentDeleted,

		[EnumDisplayName(nameof(Shared.ClaimCommentDeleted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.DeletedComment), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Claims)]
		ClaimCommentDeleted,

		/// <summary>
		/// PermissionMode.None appears only on the three custom-calendar members. They are not
		/// adjacent: CustomCalendarDeleted is 33, while CustomCalendarCreated and
		/// CustomCalendarEdited are 37 and 38, with claim members between them.
		/// </summary>
		[EnumDisplayName(nameof(Shared.CustomCalendarDeleted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.Empty), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.None)]
		CustomCalendarDeleted,

		[EnumDisplayName(nameof(Shared.CollaboratorsUpdatedOnClaim), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.UpdatedCollaborators), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Claims)]
		CollaboratorsUpdatedOnClaim,

		/// <summary>
		/// Has a true first Visibility flag and a real tile key, whereas ClaimApproved has both
		/// flags false and the Empty key.
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimAutomaticallyApproved), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ClaimAutomaticallyApproved), typeof(ActivityTile))]
		[Visibility(true, false, PermissionMode.Claims)]
		ClaimAutomaticallyApproved,

		[EnumDisplayName(nameof(Shared.ClaimPaymentAllocated), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AllocatedClaimPayment), typeof(ActivityTile))]
		[Visibility(true, false, PermissionMode.Claims)]
		ClaimPaymentAllocated,

		[EnumDisplayName(nameof(Shared.CustomCalendarCreated), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.Empty), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.None)]
		CustomCalendarCreated,

		[EnumDisplayName(nameof(Shared.CustomCalendarEdited), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.Empty), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.None)]
		CustomCalendarEdited,

		/// <summary>
		/// ActivityTile.PaymentCreated is shared with SettlementPaymentCreated; both members use
		/// Visibility(true, false).
		/// </summary>
		[EnumDisplayName(nameof(Shared.ClaimPaymentCreated), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.PaymentCreated), typeof(ActivityTile))]
		[Visibility(true, false, PermissionMode.Claims)]
		ClaimPaymentCreated,

		/// <summary>
		/// Mirrors ClaimScheduled: one tile key and both flags false, against (true, false) with a
		/// one/multiple pair on SettlementsScheduledForAgreement.
		/// </summary>
		[EnumDisplayName(nameof(Shared.SettlementScheduled), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ScheduledTheSettlement), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Settlements)]
		SettlementScheduled,

		[EnumDisplayName(nameof(Shared.SettlementsGeneratedForAgreement), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.GeneratedOneSettlement), typeof(ActivityTile), nameof(ActivityTile.GeneratedMulitpleSettlements))]
		[Visibility(true, false, PermissionMode.Settlements)]
		SettlementsGeneratedForAgreement,

		[EnumDisplayName(nameof(Shared.AgreementAddedToSettlement), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AgreementAddedToSettlement), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Settlements)]
		AgreementAddedToSettlement,

		[EnumDisplayName(nameof(Shared.AgreementAddedToSettlements), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.Empty), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Settlements)]
		AgreementAddedToSettlements,

		[EnumDisplayName(nameof(Shared.SettlementCommentAdded), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AddedCommentToSettlement), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementCommentAdded,

		[EnumDisplayName(nameof(Shared.SettlementInternalCommentAdded), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AddedInternalCommentToSettlement), typeof(ActivityTile))]
		[Visibility(true, false, PermissionMode.Settlements)]
		SettlementInternalCommentAdded,

		[EnumDisplayName(nameof(Shared.SettlementInternalCommentDeleted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.DeletedInternalCommentOnSettlement), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Settlements)]
		SettlementInternalCommentDeleted,

		[EnumDisplayName(nameof(Shared.SettlementCommentDeleted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.DeletedCommentOnSettlement), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Settlements)]
		SettlementCommentDeleted,

		/// <summary>
		/// Like ClaimCreated, this creation event has both Visibility flags false, even though it
		/// has a non-empty tile key.
		/// </summary>
		[EnumDisplayName(nameof(Shared.SettlementCreated), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.CreatedTheSettlement), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Settlements)]
		SettlementCreated,

		[EnumDisplayName(nameof(Shared.SettlementNameEdited), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.EditedTheSettlementNameFor), typeof(ActivityTile), null, nameof(ActivityTile.EditedTheSettlementName))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementNameEdited,

		[EnumDisplayName(nameof(Shared.SettlementFileUploaded), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.UploadedFileToSettlement), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementFileUploaded,

		[EnumDisplayName(nameof(Shared.SettlementFileDeleted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.DeletedFileFromSettlement), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementFileDeleted,

		[EnumDisplayName(nameof(Shared.SettlementAutomaticallyApproved), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.SettlementAutomaticallyApproved), typeof(ActivityTile))]
		[Visibility(true, false, PermissionMode.Settlements)]
		SettlementAutomaticallyApproved,

		[EnumDisplayName(nameof(Shared.SettlementWorkflowStopped), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.SettlementStopped), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementWorkflowStopped,

		[EnumDisplayName(nameof(Shared.SettlementAdjusted), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.SettlementAdjusted), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementAdjusted,

		[EnumDisplayName(nameof(Shared.SettlementWorkflowContinued), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ContinuedTheApprovalWorkflow), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementWorkflowContinued,

		/// <summary>
		/// Shares the AdvancedToClosed tile key with ClaimAdvancedToClosedState; only the
		/// display-name key and the PermissionMode differ.
		/// </summary>
		[EnumDisplayName(nameof(Shared.SettlementAdvancedToClosedState), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AdvancedToClosed), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementAdvancedToClosedState,

		[EnumDisplayName(nameof(Shared.SettlementQueried), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.Queried), typeof(ActivityTile))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementQueried,

		[EnumDisplayName(nameof(Shared.SettlementsScheduledForAgreement), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ScheduledOneSettlement), typeof(ActivityTile), nameof(ActivityTile.ScheduledMulitpleSettlements))]
		[Visibility(true, false, PermissionMode.Settlements)]
		SettlementsScheduledForAgreement,

		[EnumDisplayName(nameof(Shared.AgreementsAddedToSettlement), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.SingleAgreementAddedToSettlement), typeof(ActivityTile), nameof(ActivityTile.ManyAgreementsAddedToSettlement))]
		[Visibility(true, true, PermissionMode.Settlements)]
		AgreementsAddedToSettlement,

		[EnumDisplayName(nameof(Shared.SettlementAgreementsRemoved), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.SingleAgreementRemovedFromSettlement), typeof(ActivityTile),
			nameof(ActivityTile.ManyAgreementsRemovedFromSettlement))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementAgreementsRemoved,

		[EnumDisplayName(nameof(Shared.SettlementPaymentAllocated), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AllocatedSettlementPayment), typeof(ActivityTile))]
		[Visibility(true, false, PermissionMode.Settlements)]
		SettlementPaymentAllocated,

		[EnumDisplayName(nameof(Shared.SettlementPaymentCreated), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.PaymentCreated), typeof(ActivityTile))]
		[Visibility(true, false, PermissionMode.Settlements)]
		SettlementPaymentCreated,

		[EnumDisplayName(nameof(Shared.SettlementsScheduledForAgreements), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.ScheduledOneSettlementForMultipleAgreements), typeof(ActivityTile),
			nameof(ActivityTile.ScheduledMulitpleSettlementsForMultipleAgreements))]
		[Visibility(true, false, PermissionMode.Settlements)]
		SettlementsScheduledForAgreements,

		/// <summary>
		/// The blank line between the attributes and the member name does not detach them; all
		/// three attributes still apply to SettlementsGeneratedForAgreements.
		/// </summary>
		[EnumDisplayName(nameof(Shared.SettlementsGeneratedForAgreements), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.GeneratedOneSettlementForMultipleAgreements), typeof(ActivityTile), nameof(ActivityTile.GeneratedMulitpleSettlementsForMultipleAgreements))]
		[Visibility(true, false, PermissionMode.Settlements)]

		SettlementsGeneratedForAgreements,

		/// <summary>
		/// As with ClaimAdvanced, the third slot holds a from-draft key rather than a plural.
		/// </summary>
		[EnumDisplayName(nameof(Shared.SettlementAdvanced), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.SettlementAdvanced), typeof(ActivityTile), nameof(ActivityTile.SettlementAdvancedFromDraft))]
		[Visibility(true, true, PermissionMode.Settlements)]
		SettlementAdvanced,

		/// <summary>
		/// Uses its own key, UpdatedCollaboratorsSettlements, instead of the claim key
		/// UpdatedCollaborators, so the two collaborator texts can be localized separately.
		/// </summary>
		[EnumDisplayName(nameof(Shared.CollaboratorsUpdatedOnSettlement), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.UpdatedCollaboratorsSettlements), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Settlements)]
		CollaboratorsUpdatedOnSettlement,

		[EnumDisplayName(nameof(Shared.SettlementAgreementRemoved), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.AgreementRemovedFromSettlement), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Settlements)]
		SettlementAgreementRemoved,

		/// <summary>
		/// Last member, at 68. A member appended after it takes 69 and leaves every existing number
		/// unchanged. The trailing comma lets a new member be added without editing this line.
		/// </summary>
		[EnumDisplayName(nameof(Shared.SettlementApproved), typeof(Shared))]
		[ActivityTileText(nameof(ActivityTile.Empty), typeof(ActivityTile))]
		[Visibility(false, false, PermissionMode.Settlements)]
		SettlementApproved,
	}
}
