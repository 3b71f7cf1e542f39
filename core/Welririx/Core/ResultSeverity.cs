namespace Welririx.Core
{
    /// <summary>
    /// How grave a <see cref="Result"/> is, in rising order. Everything below
    /// <see cref="ApplicationUsageError"/> counts as a success; the files use both spellings of some members.
    /// </summary>
    public enum ResultSeverity
    {
        Trace = 0,
        Verbose = 1,
        Debug = 2,
        DEBUG = Debug,
        Information = 3,
        Info = Information,
        Informational = Information,
        Acknowledgement = 4,
        Sensitive = 5,
        Warning = 6,
        PRODUCTION_WARNING = 7,
        ApplicationUsageError = 8,
        Alert = 9,
        Error = 10,
        ERROR = Error,
        ErrorAlert = 11,
        Failure = 12,
        SystemError = 13,
        Exception = 14,
        Severe = 15,
        Critical = 16,
        Fatal = 17,
        Halt = 18,
        Crash = 19
    }
}
