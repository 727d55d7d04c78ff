/*
 * Shows a claim's or settlement's files in an open accordion, with upload, delete, download and a
 * queued ERP export. Both lists come from the parent and are changed in place: uploaded files are
 * added to and deleted files removed from the Files list, and evidence attachments get their
 * Hidden flag flipped. Each server action goes through the mediator and needs ClaimId; when it is
 * null, uploads do nothing past the size and duplicate checks, and the other actions return early.
 * Downloads fetch an access token and hand a relative URL, the tenant id and the token to the
 * JavaScript function triggerFileDownload. The ERP export queues a request, then polls its status
 * once per second for up to a minute before downloading the result.
 */
using ClaimsManagement.Client.Features.Manage.Shared.Files.Card;
using ClaimsManagement.Client.Features.Shared;
using ClaimsManagement.Client.Infrastructure.Toast;
using ClaimsManagement.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared;
using ClaimsManagement.Shared.Features.Manage.Shared.Files;
using ClaimsManagement.Shared.Features.Permissions;
using ClaimsManagement.Shared.Features.Shared;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Diagnostics;
using Accordion = Enable.Design.Accordion.Accordion;
using Attachment = ClaimsManagement.Shared.Features.Manage.Shared.Attachment;
using File = ClaimsManagement.Shared.Features.Manage.Shared.File;
using LanguageLang = ClaimsManagement.Languages.Features.ManageClaim.ClaimOrSettlementFiles;


namespace ClaimsManagement.Client.Features.Manage.Shared.Files
{
    [Authorize]
    public class ClaimOrSettlementFiles : ComponentBase
    {
        [Inject]
        private EnableToastService ToastService { get; set; } = null!;

        [Inject]
        private IJSRuntime JsRuntime { get; set; } = null!;

        [Inject]
        private IMediator Mediator { get; set; } = null!;

        [CascadingParameter]
        private TenantSettingMapping? ActiveTenant { get; set; }


        [Parameter]
        public Guid? TradingPartnerId { get; set; }

        [Parameter]
        public Guid? ClaimId { get; set; }

        [Parameter, EditorRequired]
        public List<File> Files { get; set; } = null!;

        [Parameter, EditorRequired]
        public List<Attachment> Attachments { get; set; } = null!;

        [Parameter, EditorRequired]
        public bool IsSettlementsMode { get; set; }

        [Parameter]
        public bool IsDeletedClaimOrSettlement { get; set; } = false;

        [Parameter]
        public PermissionType UserPermissionType { get; set; }

        /// <summary>
        /// Used as the render key of the InputFile. It gets a new value after each upload attempt
        /// that reaches the server, so the next render builds a fresh InputFile and its input
        /// element.
        /// </summary>
        private string _inputFileId = Guid.NewGuid().ToString();
        /// <summary>
        /// Upload limit in bytes. 102,400,000 bytes is about 97.7 MiB. A larger file is refused
        /// before any request is sent.
        /// </summary>
        private readonly long _maxFileSize = 102400000;
        /// <summary>
        /// True while an ERP export is being queued and polled. It disables the export button and
        /// switches its label.
        /// </summary>
        private bool _fileRequestIsGenerating = false;
        private string GenerateErpButtonLabel => !_fileRequestIsGenerating ? LanguageLang.PreviewErpOutput : LanguageLang.GeneratingErpFile;

        /// <summary>
        /// The component builds its markup by hand. Sequence numbers must stay fixed per source
        /// position so Blazor can diff renders, which is why gaps such as 24, 28 and 49 are
        /// harmless and existing numbers should not be reused.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Hides the whole section only when the record is deleted and there is nothing to
            // show. The count covers every attachment, so a deleted record with only non-evidence
            // attachments still renders an empty accordion.
            if (IsDeletedClaimOrSettlement && Attachments.Count + Files.Count <= 0)
            {
                return;
            }

            builder.OpenComponent<Accordion>(0);
            builder.AddComponentParameter(1, "Open", true);
            builder.AddComponentParameter(2, "HeadingSize", default(Accordion.AccordionHeadingSize));
            // The header and body are passed as render fragments, so each is built in its own
            // frame scope when the accordion renders them.
            builder.AddAttribute(3, "HeaderContent", (RenderFragment)RenderHeader);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "mb-0 pb-4");
            builder.AddContent(6, LanguageLang.Files);
            builder.CloseElement();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(8, "section");
            builder.AddAttribute(9, "class", "flex flex-wrap gap-4 content-start mb-4 fs-exclude");

            // Upload is offered only below six files, on a live record, for Write users. Once a
            // sixth file is added, the next render drops the upload area.
            if (Files.Count < 6 && !IsDeletedClaimOrSettlement && UserPermissionType == PermissionType.Write)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "id", "file-upload-area");
                builder.AddAttribute(12, "class", "flex items-center w-[22rem] max-w-[22rem] h-[76px]");

                builder.OpenElement(13, "label");
                // The label targets the hidden InputFile's id, so clicking the dashed box opens
                // the browser's file picker.
                builder.AddAttribute(14, "for", "dropzone-file");
                builder.AddAttribute(15, "class", "flex flex-col justify-center w-full h-full px-4 border border-steel-20 border-dashed rounded-lg cursor-pointer hover:bg-brand-background-secondary");

                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "flex flex-row items-center justify-center -ml-3");
                builder.AddMarkupContent(18, "<svg class=\"w-8 h-8 mr-4 text-brand-primary\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 16.5V9.75m0 0l3 3m-3-3l-3 3M6.75 19.5a4.5 4.5 0 01-1.41-8.775 5.25 5.25 0 0110.233-2.33 3 3 0 013.758 3.848A3.752 3.752 0 0118 19.5H6.75z\"></path></svg>");

                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "flex flex-col");

                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "mb-2 text-base text-steel-60 font-bold");
                builder.AddContent(23, LanguageLang.ClickToUpload);
                builder.CloseElement();

                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "text-[13px] leading-5 text-steel-60 font-400");
                builder.AddContent(27, LanguageLang.UploadDetails);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<InputFile>(29);
                builder.AddComponentParameter(30, "id", "dropzone-file");
                builder.AddComponentParameter(31, "class", "hidden");
                builder.AddComponentParameter(32, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadFile));
                // InputFile passes unmatched attributes such as accept on to its input element.
                // This limits what the picker offers, but the only server-side checks here are
                // size and name.
                builder.AddComponentParameter(33, "accept", ".csv,.pdf,.msg,.mp4,.xlsx,.jpg,.png,.mov,.mp3,.acc,.flac,.zip");
                // Keying on _inputFileId lets a new id replace the InputFile instead of reusing
                // it.
                builder.SetKey(_inputFileId);
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "id", "download");
            // Blazor renders a disabled attribute for true and omits it for false, so the button
            // is blocked only while an export is running.
            builder.AddAttribute(36, "disabled", _fileRequestIsGenerating);
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, QueueDownload));
            builder.AddAttribute(38, "class", "flex items-center w-[22rem] max-w-[22rem] h-[76px] border border-steel-20 border-dashed rounded-lg bg-white hover:bg-brand-background-secondary");

            builder.OpenElement(39, "label");
            builder.AddAttribute(40, "class", "flex flex-col justify-center w-full h-full px-4 cursor-pointer");

            builder.OpenElement(41, "span");
            builder.AddAttribute(42, "class", "flex flex-row items-center justify-start");
            builder.AddMarkupContent(43, "<svg class=\"w-8 h-8 mr-4 text-brand-primary\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 9.75v6.75m0 0-3-3m3 3 3-3m-8.25 6a4.5 4.5 0 0 1-1.41-8.775 5.25 5.25 0 0 1 10.233-2.33 3 3 0 0 1 3.758 3.848A3.752 3.752 0 0 1 18 19.5H6.75Z\"></path></svg>");

            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "flex flex-col");

            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "mb-2 text-base text-steel-60 font-bold text-left");
            builder.AddContent(48, GenerateErpButtonLabel);
            builder.CloseElement();

            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "text-[13px] leading-5 text-steel-60 font-400");
            builder.AddContent(52, IsSettlementsMode ? LanguageLang.GenerateErpDetailsSettlementText : LanguageLang.GenerateErpDetailsText);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Uploaded files can be deleted only on a live record by a Write user; everyone else
            // gets read-only cards.
            AttachmentCard.AttachmentCardVariant uploadedFileVariant = !IsDeletedClaimOrSettlement && UserPermissionType == PermissionType.Write
                ? AttachmentCard.AttachmentCardVariant.Deletable
                : AttachmentCard.AttachmentCardVariant.ReadOnly;

            // Each File is turned into an Attachment only for display. The foreach variable is new
            // on every pass, so each card's click lambdas capture their own file name.
            foreach (Attachment fileAttachment in Files.Select(MapFileToClaimAttachment))
            {
                builder.OpenComponent<AttachmentCard>(53);
                builder.AddComponentParameter(54, "Attachment", fileAttachment);
                builder.AddComponentParameter(55, "HideDate", true);
                builder.AddComponentParameter(56, "Variant", uploadedFileVariant);
                builder.AddComponentParameter(57, "OnFileClicked", EventCallback.Factory.Create(this, () => DownloadFile(fileAttachment.Name)));
                builder.AddComponentParameter(58, "OnActionClicked", EventCallback.Factory.Create(this, () => DeleteFile(fileAttachment.Name)));
                builder.CloseComponent();
            }

            // Only Evidence attachments are shown, oldest RequestedAt first. Hidden ones are
            // skipped for users without Write permission, so those users never see or download
            // them.
            foreach (Attachment attachment in Attachments.Where(a => a.Type == "Evidence").OrderBy(a => a.RequestedAt))
            {
                if (UserPermissionType != PermissionType.Write && attachment.Hidden)
                {
                    continue;
                }

                builder.OpenComponent<AttachmentCard>(59);
                builder.AddComponentParameter(60, "Attachment", attachment);
                builder.AddComponentParameter(61, "BarColor", AttachmentCard.AttachmentCardBarColor.Secondary);
                builder.AddComponentParameter(62, "Variant", GetEvidenceFileAttachmentVariant());
                // Evidence downloads use BlobIdentifier to build the URL and Name as the saved
                // file name.
                builder.AddComponentParameter(63, "OnFileClicked", EventCallback.Factory.Create(this, () => DownloadCalculationEvidenceFile(attachment.BlobIdentifier, attachment.Name)));
                // The action button flips the current Hidden value. The lambda reads
                // attachment.Hidden when clicked, not when rendered.
                builder.AddComponentParameter(64, "OnActionClicked", EventCallback.Factory.Create(this, () => UpdateAttachmentHiddenState(attachment, !attachment.Hidden)));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Evidence cards can be hidden or unhidden, but not deleted, under the same conditions
        /// that make uploaded files deletable.
        /// </summary>
        private AttachmentCard.AttachmentCardVariant GetEvidenceFileAttachmentVariant()
        {
            return !IsDeletedClaimOrSettlement && UserPermissionType == PermissionType.Write
                ? AttachmentCard.AttachmentCardVariant.Hidable
                : AttachmentCard.AttachmentCardVariant.ReadOnly;
        }

        /// <summary>
        /// File.Name fills both name arguments and the type is fixed to "Upload". Both timestamps
        /// are taken anew on every render; the uploaded-file cards are told to hide the date.
        /// </summary>
        private Attachment MapFileToClaimAttachment(File file)
        {
            return new Attachment(
                file.Name,
                file.Name,
                "Upload",
                false,
                DateTimeOffset.Now,
                DateTimeOffset.Now,
                file.Bytes
            );
        }

        /// <summary>
        /// Checks run in order: size, then duplicate name (exact, case-sensitive match), then
        /// upload. Each rejection raises a toast and sends nothing.
        /// </summary>
        private async Task UploadFile(InputFileChangeEventArgs e)
        {
            if (e.File.Size > _maxFileSize)
            {
                ToastService.RaiseError(LanguageLang.FileTooLargeMessage);
            }
            else if (Files.Where(o => o.Name.Equals(e.File.Name)).Any(o => o.Name.Equals(e.File.Name)))
            {
                ToastService.RaiseError(LanguageLang.DuplicateFileMessage);
            }
            else if (ClaimId is not null)
            {
                IBrowserFile file = e.File;
                // The browser file stream is handed to the mediator request. The local list
                // changes only after the server reports success.
                Result result = await Mediator.Send(new UploadFileRequest(ClaimId.Value, file));

                if (result.IsError)
                {
                    ToastService.RaiseError(LanguageLang.UnableToUploadFileMessage);
                }
                else
                {
                    // The size is cast to int. Every size that passed the limit check fits.
                    Files.Add(new ClaimsManagement.Shared.Features.Manage.Shared.File(e.File.Name, (int)e.File.Size, false));
                    // StateHasChanged is called here because the list change happens after the
                    // await, inside the upload callback.
                    StateHasChanged();
                }

                // The key changes after both success and failure, but not when a check above
                // rejects the file.
                _inputFileId = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Downloads an uploaded file by name. Without an active tenant or a ClaimId nothing
        /// happens and no message is shown. The name is URI-escaped for the route, but passed
        /// unescaped as the saved file name.
        /// </summary>
        private async Task DownloadFile(string fileName)
        {
            if (ActiveTenant is not null)
            {
                if (ClaimId != null)
                {
                    string fileUrl = $"/{DownloadFileRequest.GetRoute(ClaimId.ToString()!, Uri.EscapeDataString(fileName))}";

                    string accessToken = await GetAccessToken();
                    // An empty token, which GetAccessToken returns on error, raises a toast.
                    // Execution then continues to the JavaScript call.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        ToastService.RaiseError(LanguageLang.UnableToDownloadFileMessage);
                    }

                    await JsRuntime.InvokeVoidAsync("triggerFileDownload", fileName, fileUrl, ActiveTenant.Id.ToString()!, accessToken);
                }
            }
        }

        /// <summary>
        /// One-argument variant: the blob name serves as both the route segment and the saved file
        /// name. The cards call the two-argument overload.
        /// </summary>
        private async Task DownloadCalculationEvidenceFile(string blobFileName)
        {
            if (ActiveTenant is not null)
            {
                if (ClaimId != null)
                {
                    string fileUrl = $"/{DownloadCalculationEvidenceFileRequest.GetRoute(ClaimId.ToString()!, Uri.EscapeDataString(blobFileName))}";

                    string accessToken = await GetAccessToken();
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        ToastService.RaiseError(LanguageLang.UnableToDownloadFileMessage);
                    }

                    await JsRuntime.InvokeVoidAsync("triggerFileDownload", blobFileName, fileUrl, ActiveTenant.Id.ToString()!, accessToken);
                }
            }
        }

        private async Task DownloadCalculationEvidenceFile(string blobFileName, string downloadFileName)
        {
            if (ActiveTenant is not null)
            {
                if (ClaimId != null)
                {
                    string fileUrl = $"/{DownloadCalculationEvidenceFileRequest.GetRoute(ClaimId.ToString()!, Uri.EscapeDataString(blobFileName))}";

                    string accessToken = await GetAccessToken();
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        ToastService.RaiseError(LanguageLang.UnableToDownloadFileMessage);
                    }

                    await JsRuntime.InvokeVoidAsync("triggerFileDownload", downloadFileName, fileUrl, ActiveTenant.Id.ToString()!, accessToken);
                }
            }
        }

        /// <summary>
        /// Downloads a finished ERP export by the file name returned from polling. It is called
        /// only from QueueDownload.
        /// </summary>
        private async Task DownloadGeneratedErpFile(string fileName)
        {
            if (ActiveTenant is not null)
            {
                if (ClaimId is not null)
                {
                    string fileUrl = $"/{DownloadGeneratedErpFileRequest.GetRoute(ClaimId.ToString()!, Uri.EscapeDataString(fileName))}";

                    string accessToken = await GetAccessToken();
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        ToastService.RaiseError(LanguageLang.UnableToDownloadFileMessage);
                    }

                    await JsRuntime.InvokeVoidAsync("triggerFileDownload", fileName, fileUrl, ActiveTenant.Id.ToString()!, accessToken);
                }
            }
        }

        /// <summary>
        /// Deletes on the server first, then removes the matching local entry. Single throws if no
        /// entry or more than one entry has this name, so the list relies on the duplicate-name
        /// check at upload.
        /// </summary>
        private async Task DeleteFile(string fileName)
        {
            if (ClaimId is not null)
            {
                Result result = await Mediator.Send(new DeleteFileRequest((Guid)ClaimId!, fileName));

                if (result.IsError)
                {
                    ToastService.RaiseError(LanguageLang.UnableToDeleteFileMessage);
                }
                else
                {
                    File file = this.Files.Single(o => o.Name.Equals(fileName));
                    this.Files.Remove(file);
                    StateHasChanged();
                }
            }
        }

        private async Task UpdateAttachmentHiddenState(Attachment attachment, bool newHiddenState)
        {
            // Repeats the permission check from the render code, so a click that arrives without
            // Write permission or without a claim does nothing.
            if (ClaimId is null || UserPermissionType != PermissionType.Write)
            {
                return;
            }

            // The whole attachment is sent along with the target state. On error the local flag is
            // left unchanged.
            Result result = await Mediator.Send(new UpdateAttachmentHiddenStatusRequest((Guid)ClaimId!, attachment, newHiddenState));

            if (result.IsError)
            {
                ToastService.RaiseError(newHiddenState ? LanguageLang.UnableToHideFileMessage : LanguageLang.UnableToUnhideFileMessage);
            }
            else
            {
                // Update local state to reflect the change
                var localAttachment = Attachments.FirstOrDefault(f => f.BlobIdentifier == attachment.BlobIdentifier);
                // The card passes the same object held in Attachments, so the lookup by
                // BlobIdentifier normally finds it. If nothing matches, the success toast still
                // shows but the list is not updated.
                if (localAttachment != null)
                {
                    localAttachment.Hidden = newHiddenState;
                    StateHasChanged();
                }

                ToastService.RaiseSuccess(newHiddenState ? LanguageLang.FileHiddenSuccessMessage : LanguageLang.FileUnhiddenSuccessMessage);
            }
        }

        /// <summary>
        /// Turns a failed token request into an empty string, which each download method checks
        /// with IsNullOrEmpty.
        /// </summary>
        private async Task<string> GetAccessToken()
        {
            Result<string> tokenResult = await Mediator.Send(new UserAccessTokenRequest());

            return tokenResult.IsError ? string.Empty : tokenResult.Payload;
        }

        /// <summary>
        /// The flag is set before the first await. Blazor re-renders when an event handler yields,
        /// so the button shows as disabled with the generating label while the export runs, and
        /// again when it finishes.
        /// </summary>
        private async Task QueueDownload()
        {
            if (ClaimId is null)
            {
                return;
            }

            _fileRequestIsGenerating = true;

            Result<Guid> queueResult = await Mediator.Send(new GenerateErpDownloadRequest((Guid)ClaimId));

            if (queueResult.IsError)
            {
                ToastService.RaiseError(LanguageLang.UnableToDownloadFileMessage);
            }
            else
            {
                // The success toast confirms only that the request was queued. The file may still
                // fail or time out during polling, which raises its own error toast.
                ToastService.RaiseSuccess(LanguageLang.DownloadSuccessfullyQueued);

                string? fileName = await AttemptToReturnFileName(queueResult.Payload);

                if (!string.IsNullOrEmpty(fileName))
                {
                    await DownloadGeneratedErpFile(fileName);
                }
            }

            // Reset on both paths, including timeout and errored status, so the button becomes
            // usable again.
            _fileRequestIsGenerating = false;
        }

        /// <summary>
        /// Polls about once a second while less than 60 seconds have passed on the stopwatch. For
        /// example, if the status shows a file name on the third check, it returns after about two
        /// one-second delays plus request time.
        /// </summary>
        private async Task<string?> AttemptToReturnFileName(Guid downloadRequestId)
        {
            Stopwatch timer = new();
            timer.Start();

            // The time check happens before each request, so a slow final request can run past 60
            // seconds.
            while (timer.Elapsed.TotalSeconds < 60)
            {
                // ClaimId is non-null here because QueueDownload returns early when it is null.
                Result<CheckDownloadStatusRequest.DownloadStatusResult> requestStatus = await Mediator.Send(new CheckDownloadStatusRequest(downloadRequestId, ClaimId!.Value));

                // A failed status request is not treated as the end: the loop waits and asks
                // again. Only a reported error or a file name ends it early.
                if (requestStatus.IsSuccess)
                {
                    if (requestStatus.Payload.DownloadHasErrored)
                    {
                        ToastService.RaiseError(LanguageLang.UnableToDownloadFileMessage);
                        return null;
                    }

                    // A successful status with no file name means the export is still in progress,
                    // so the loop waits and tries again.
                    if (requestStatus.Payload.FileName != null)
                    {
                        return requestStatus.Payload.FileName;
                    }
                }

                await Task.Delay(TimeSpan.FromSeconds(1));
            }

            timer.Stop();
            // Reached only on timeout. The caller then gets null and downloads nothing.
            ToastService.RaiseError(LanguageLang.UnableToDownloadFileMessage);

            return null;
        }

        private string GetFileType(string fileName)
        {
            // Returns the extension with its dot, upper-cased, e.g. "report.pdf" gives ".PDF", and
            // an empty string when the name has no extension.
            return Path.GetExtension(fileName).ToUpper();
        }
    }
}
