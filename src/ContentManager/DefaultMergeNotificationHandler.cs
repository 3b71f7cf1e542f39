/*
 * Routes merge notifications to the shared ContentManager log by severity. Error goes to Error and
 * Warning to Warn; Info and any other value go to Info. The detailed overload first folds the
 * problem property XML, the full change XML and the source file path into one multi-line message,
 * then logs it the same way.
 */
using System;
using System.Web;
using Welririx.Core.ContentManager;
using ServerControls.ContentManager.Logging;

namespace Welririx.UI.Web.ContentManager
{
    public class DefaultMergeNotificationHandler : IMergeNotificationHandler
    {
        public DefaultMergeNotificationHandler() {}

        #region Implementation of IMergeNotificationHandler
        public virtual void Notify(MergeNotificationSeverity severity, string message)
        {
            switch (severity)
            {
                case MergeNotificationSeverity.Error:
                    Logger.Log.Error(message);
                    break;
                case MergeNotificationSeverity.Warning:
                    Logger.Log.Warn(message);
                    break;
                case MergeNotificationSeverity.Info:
                // Sharing the Info branch with default means an unlisted severity value is still
                // logged instead of dropped.
                default:
                    Logger.Log.Info(message);
                    break;
            }
        }

        public virtual void Notify(MergeNotificationSeverity severity, string message, string filePath, string changeXml,
                                       string problemPropertyXml, string problemOldId, string problemId)
        {
            // {0} is the line break, so message "Merge failed" becomes four lines: the message,
            // then "Problem Changes: …", "All Changes: …" and "Source File: …".
            string template =
                @"{1}{0}Problem Changes: {2}{0}All Changes: {3}{0}Source File: {4}";
            var messageWithParams = string.Format(template, Environment.NewLine, message, problemPropertyXml,
                                            changeXml, filePath);

            switch (severity)
            {
                case MergeNotificationSeverity.Error:
                    Logger.Log.Error(messageWithParams);
                    break;
                case MergeNotificationSeverity.Warning:
                    Logger.Log.Warn(messageWithParams);
                    break;
                case MergeNotificationSeverity.Info:
                default:
                    Logger.Log.Info(messageWithParams);
                    break;
            }
        }
        #endregion
    }
}
