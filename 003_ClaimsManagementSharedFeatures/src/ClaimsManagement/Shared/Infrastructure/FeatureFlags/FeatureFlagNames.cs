/*
 * Gathers the string keys of the claims application's feature flags as named fields, so code
 * refers to a flag by its field rather than by retyping the key. The class holds no logic or state
 * beyond these values.
 */
namespace ClaimsManagement.Shared.Infrastructure.FeatureFlags;

/// <summary>
/// It is abstract and has only static members, so it cannot be instantiated directly and its fields
/// are reached through the type name.
/// </summary>
public abstract class FeatureFlagNames
{
	/// <summary>
	/// The fields are static readonly rather than const, so their values are read at run time and
	/// cannot appear where C# needs a constant, such as attribute arguments or case labels.
	/// </summary>
	public static readonly string EnableSubscribeFunctionality = "ice-2502_enablesubscribefunctionality";
	public static readonly string ConfigurableErpColumns = "ice-2712_configurableerpcolumns";
	public static readonly string EnableAutoScheduler = "ice-3224_enableautoscheduler";
	public static readonly string EnableAddAndRemoveClaimAgreements = "ice-3276_enableaddandremoveclaimagreements";
	public static readonly string BulkDeleteFunctionality = "ice-3295_bulkdeletefunctionality";
	public static readonly string InternalComments = "ice-3607_internalcomments";
	public static readonly string EnableSettlements = "ice-3659_enablesettlements";
	public static readonly string SendSignOffClaimEmail = "ice-3660_sendsignoffclaimemail";
	public static readonly string SendSignOffNotification = "ice-3671_sendsignoffnotification";
	public static readonly string Categories = "ice-3820_categories";
	public static readonly string ClaimsPayments = "ice-3948_claims_payments";
	public static readonly string ReschedulingAgreements = "ice-3546_reschedulingagreements";
	/// <summary>
	/// Keys do not follow the field names or a single format (compare this key, and the hyphens in
	/// UseTeamsExceptionLogging's key), so a key cannot be derived from its field name and must be
	/// copied exactly.
	/// </summary>
	public static readonly string EnablePopulateAgreementClaimsProperty = "ice-2977_populateagreementclaimedproperty";
	public static readonly string CategoryPermissions = "ice-3772_categorypermissions";
	public static readonly string RequestOrdering = "ice-4229_requestordering";
	public static readonly string EnableNotifications = "ice-4015_enablenotificationsinclaims";
	public static readonly string ShowInvoicesOnClaimAgreements = "ice-4336_showinvoicesonclaimagreements";
	public static readonly string UseTeamsExceptionLogging = "ice-3152_use-teams-exception-logging";
	public static readonly string CreatePaymentMenu = "ice-4440_createpaymentmenu";
	public static readonly string ImproveCustomCalendarDeletion = "ice-4470_improvecustomcalendardeletion";
	public static readonly string UpdatingCategoryUpdatesClaims = "ice-4568_updatingcategoryupdatesclaims";
	public static readonly string PaymentWithholding = "ice-4180_paymentwitholding";
	public static readonly string ScheduleAgreements = "ice-4533_scheduleagreements";
	public static readonly string ClaimGranularity = "ice-3356_greaterclaimgranularity";
	public static readonly string UpdateNestedTradingPartnersUsingAzureFunction = "ice-4750_updatenestedtradingpartnersusingazurefunction";
	public static readonly string ShowUncategorizedOnClaimAndSettlementCategories = "ice-4570_showuncategorizedonclaimandsettlementcategories";
}
