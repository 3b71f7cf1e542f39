namespace Welririx.Core
{
    /// <summary>Result codes that the code names rather than writes as numbers.</summary>
    public static class ResultCode
    {
        public const long ERR_SetPropertyFailure = 1009;
        public const long ERR_UiInvalidBindString = 30110;
        public const long ERR_UiFailedPropertyAssignment = 30111;
        /// <summary>The applet's state is gone from the session (callers test 30106).</summary>
        public const long ERR_SessionTimeout = 30106;
    }

    /// <summary>Codes of general events a result may be raised for.</summary>
    public static class ResultEvent
    {
        public const long UNKNOWN_ERROR = 10001;
        public const long INVALID_ARGUMENT = 10002;
        public const long INVALID_PRECONDITION = 10003;
        public const long INVALID_ATTRIBUTE_XML = 10004;
    }
}

namespace Welririx.Core
{
    /// <summary>Codes of results raised for failures of the application itself.</summary>
    public enum ApplicationExceptionID
    {
        ExceptionOccurred = 10005
    }
}
