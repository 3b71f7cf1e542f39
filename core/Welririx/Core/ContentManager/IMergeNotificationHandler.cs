namespace Welririx.Core.ContentManager
{
    /// <summary>
    /// Hears of what goes wrong while layout changes are merged into a page: a plain message, or one that names the
    /// page file, the whole change set, the change in question and the old and new ids of its control.
    /// </summary>
    public interface IMergeNotificationHandler
    {
        void Notify(MergeNotificationSeverity severity, string message);

        void Notify(MergeNotificationSeverity severity, string message, string filePath, string changeXml,
                    string problemPropertyXml, string problemOldId, string problemId);
    }
}
