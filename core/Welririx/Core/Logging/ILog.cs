namespace Welririx.Core.Logging
{
    /// <summary>A named log that code writes messages to.</summary>
    public interface ILog
    {
        /// <summary>The logger that filters the entries by level and hands them to its appenders.</summary>
        ILogger Logger { get; }
        void Error(string message);
        void Warn(string message);
        void Info(string message);
    }

    public interface ILogger
    {
        string Name { get; }
        void Log(Result entry);
    }

    /// <summary>Writes log entries somewhere.</summary>
    public interface IAppender
    {
        void Append(Result entry);
    }

    /// <summary>Turns a log entry into text.</summary>
    public interface ILayout
    {
        string Format(Result entry);
    }
}
