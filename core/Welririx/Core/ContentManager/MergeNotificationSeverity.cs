namespace Welririx.Core.ContentManager
{
    /// <summary>How grave a message of the content manager's merge of layout changes is, in rising order.</summary>
    public enum MergeNotificationSeverity
    {
        Info,
        Warning,
        Error,
        Critical
    }
}
