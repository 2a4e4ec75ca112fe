/*
 * Uploads a file and inserts a tracked link to it at the cursor of a mail being composed.
 * ExecuteAsync checks its inputs, asks UploadService for upload parameters and chains
 * CreateUploadParametersCallback, which posts the file to the S3 endpoint and then runs
 * UploadCallback with the object key. UploadCallback either registers the file as a tracked
 * presentation through PresentationService or builds a tracked attachment URL, sets the matching
 * feature flags on MailItemWrapper, inserts the link HTML and turns tracking on. Errors along the
 * way are logged and shown in a message box rather than thrown to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using Range = Microsoft.Office.Interop.Word.Range;
using System.Net.Http;
using System.Collections.Generic;
using Elvilia.Config;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Office.Extensions;
using Elvilia.Office.Properties;
using Elvilia.Office.Wrappers;
using Elvilia.Services;
using static Elvilia.Data.Models.ElviliaModel;

namespace Elvilia.Office.Contexts
{
    public class CreateTrackedAttachmentContext : ContextBase
    {
        public FileInfo FileInfo { get; set; }

        public MailItemWrapper MailItemWrapper { get; set; }

        public IMailComposeInspectorWrapper InspectorWrapper { get; set; }

        public IExplorerWrapper ExplorerWrapper { get; set; }

        /// <summary>
        /// Used both in the tracked attachment URL and in the presentation embed token and path.
        /// </summary>
        public string TrackId { get; set; }

        public CapabilitySetModel CapabilitySet { get; set; }

        /// <summary>
        /// Optional; when it is null, ExecuteAsync creates one from the current SettingsManager
        /// preferences and user.
        /// </summary>
        public UploadService UploadService { get; set; }

        public PresentationService PresentationService { get; set; }

        /// <summary>
        /// This flag and ShouldCollectNames are passed only to CreatePresentation, so they have no
        /// effect on files that are not handled as presentations.
        /// </summary>
        public bool IsDownloadable { get; set; }

        public bool ShouldCollectNames { get; set; }

        private static readonly string[] PresentationFileExtensions = { ".ppt", ".pptx", ".pdf" };

        public override Task ExecuteAsync()
        {
            FileInfo.ThrowInvalidOperationIfNull("FileInfo");
            MailItemWrapper.ThrowInvalidOperationIfNull("MailItemWrapper");
            TrackId.ThrowInvalidOperationIfNull("TrackId");
            CapabilitySet.ThrowInvalidOperationIfNull("CapabilitySet");

            // Every path of this flow yields a tracked link, so attachment tracking is required up
            // front; presentation tracking is a separate capability tested later in
            // UploadCallback.
            if (!CapabilitySet.IsAttachmentTrackingEnabled())
            {
                throw new InvalidOperationException("CapabilitySet must include attachment tracking.");
            }

            try
            {
                UploadService = UploadService ?? new UploadService
                {
                    Preferences = SettingsManager.Instance.Preferences,
                    User = SettingsManager.Instance.User
                };

                // Create Upload Parameters
                return UploadService.CreateUploadParameters(FileInfo, UploadService.UploadType.TrackedEmail)
                    .ContinueWith(CreateUploadParametersCallback);
            }
            catch (Exception e)
            {
                Logger.Warn(e);
                ShowError(Resources.GenericErrorMessage);
            }

            // Reached only when setting up the upload throws; the error has already been shown,
            // and null is returned instead of a task.
            return null;
        }

        protected void CreateUploadParametersCallback(Task<Dictionary<string, string>> task)
        {
            if (task == null || task.Result == null)
            {
                Logger.Warn("Failed to create upload parameters");
                ShowError(Resources.GenericErrorMessage);
                return;
            }

            try
            {
                var postParameters = task.Result;
                // Post file to s3
                var uploadTask = UploadService.PostUpload(UrlConfig.S3Endpoint, postParameters, FileInfo);
                // Reading Result blocks this continuation until the upload finishes, so the status
                // is logged before UploadCallback runs.
                Logger.Info("Upload file '{0}' response status: '{1}'", FileInfo.Name, uploadTask.Result.StatusCode);

                // The key parameter is the object key under which the file was stored and becomes
                // the path after the S3 endpoint. Wait keeps UploadCallback inside this try block,
                // so its failures reach the general handler below as wrapped exceptions.
                uploadTask.ContinueWith((uploadFileTask) => UploadCallback(uploadFileTask, postParameters["key"])).Wait();
            }
            catch (FileNotFoundException e)
            {
                // FileNotFoundException derives from IOException, so this handler has to stay
                // before the IOException one for the moved-or-deleted message to be shown.
                Logger.Warn(e);
                ShowError(Resources.FileMovedOrDeletedErrorMessage);
            }
            catch (IOException e)
            {
                Logger.Warn(e);
                ShowError(Resources.FileLockedErrorMessage);
            }
            catch (Exception e)
            {
                Logger.Warn(e);
                ShowError(Resources.GenericErrorMessage);
            }
        }

        protected void UploadCallback(Task<HttpResponseMessage> task, string filePath)
        {
            // A non-success status ends the flow without inserting any link.
            if (!task.Result.IsSuccessStatusCode)
            {
                Logger.Warn("Upload to S3 returned status code {0}", task.Result.StatusCode);
                ShowError(Resources.GenericErrorMessage);
                return;
            }

            var url = string.Format("{0}/{1}", UrlConfig.S3Endpoint, filePath);
            string trackedAttachmentUrl;

            // Presentation handling needs both the capability and a .ppt, .pptx or .pdf extension;
            // otherwise the file gets an ordinary tracked attachment URL and flags.
            if (CapabilitySet.IsPresentationTrackingEnabled() && IsPresentation())
            {
                if (!TryGetPresentationUrl(url, out trackedAttachmentUrl))
                {
                    // TryGetPresentationUrl has already logged and shown the error, so nothing is
                    // inserted.
                    return;
                }
            }
            else
            {
                trackedAttachmentUrl = url.ToTrackedAttachmentUrl(TrackId, MailItemWrapper.TrackKey, FileInfo.Name);
                
                MailItemWrapper.FeatureFlags.HasTrackedAttachment = true;

                MailItemWrapper.FeatureFlags.IsAttachmentTrackingActive = true;
            }

            InsertAttachmentMarkup(trackedAttachmentUrl, FileInfo.Name);
            // When neither an inspector nor an explorer wrapper is set, tracking is updated on the
            // mail wrapper directly.
            if (InspectorWrapper != null)
            {
                InspectorWrapper.IsTrackEmailToggleButtonPressed = true;
            }
            else if (ExplorerWrapper != null)
            {
                ExplorerWrapper.IsTrackEmailToggleButtonPressed = true;
            }
            else
            {
                this.MailItemWrapper.UpdateTracking();
            }
        }

        private void InsertAttachmentMarkup(string url, string text)
        {
            url.ThrowArgumentNullIfNull("url");
            text.ThrowArgumentNullIfNull("text");

            // Inserts at the Word editor's current selection, so the link lands where the user's
            // cursor is.
            Range editorRange = MailItemWrapper.WordEditor.Application.Selection.Range;
            editorRange.InsertHTML(string.Format("<a href=\"{0}\">{1}</a>", url, text));
        }

        /// <summary>
        /// Generate a tracked url for presentations.
        /// </summary>
        /// <param name="uploadedFileUrl"></param>
        /// <param name="trackedAttachmentUrl"></param>
        /// <returns></returns>
        private bool TryGetPresentationUrl(string uploadedFileUrl, out string trackedAttachmentUrl)
        {           
            PresentationService = PresentationService ?? new PresentationService();

            // The token is the hex digest of the URL-encoded upload URL followed by TrackId and a
            // literal 0; the same token is sent to the service and becomes the last segment of the
            // tracked URL.
            var embedToken = string.Format("{0}{1}0", HttpUtility.UrlEncode(uploadedFileUrl), TrackId).ToHexDigest();
            // Result blocks until the presentation service responds.
            var createResponse = PresentationService.CreatePresentation(uploadedFileUrl,
                FileInfo.Name, embedToken, IsDownloadable, ShouldCollectNames).Result;
            Logger.Info("Created presentation '{0}'", FileInfo.Name);

            if (!createResponse.IsSuccessStatusCode)
            {
                Logger.Warn("Presentation creation returned status code {0}", createResponse.StatusCode);
                ShowError(Resources.GenericErrorMessage);
                trackedAttachmentUrl = null;
                return false;
            }

            // For example, PresentationApi P, TrackId t, TrackKey k and token e give P/t/k/e.
            trackedAttachmentUrl = string.Format("{0}/{1}/{2}/{3}",
                UrlConfig.PresentationApi, TrackId, MailItemWrapper.TrackKey, embedToken);

            MailItemWrapper.FeatureFlags.HasTrackedPresentation = true;
            
            return true;
        }

        // In a method of its own, as the WPF message box is needed only when an error is shown.
        private static void ShowError(string message)
        {
            MessageBox.Show(message, "Elvilia");
        }

        /// <summary>
        /// Check if file extension is a presentation that might work in an s3 embedded url.
        /// </summary>
        /// <returns></returns>
        public bool IsPresentation()
        {
            // Matches .PPTX as well as .pptx; a file with no extension never matches.
            return PresentationFileExtensions.Any(ext => string.Equals(ext, FileInfo.Extension, StringComparison.OrdinalIgnoreCase));
        }
    }
}
