using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Welririx.Core
{
    /// <summary>
    /// The outcome of a call: a code, a severity, a description and perhaps an exception. Results combine with
    /// <c>+</c>; the combined result keeps every part (enumerable) and shows the gravest one.
    /// </summary>
    public class Result : IEnumerable<Result>
    {
        private readonly List<Result> m_Parts = new List<Result>();

        private static readonly Result s_Success = new Result(0, ResultSeverity.Information, "Success");
        private static readonly Result s_NoDataFound = new Result(1, ResultSeverity.Information, "No data found") { m_NoData = true };

        /// <summary>One shared instance: results never change once made, so callers may compare with it.</summary>
        public static Result Success { get { return s_Success; } }
        public static Result NoDataFound { get { return s_NoDataFound; } }

        private bool m_NoData;

        public long Code { get; private set; }
        public ResultSeverity Severity { get; private set; }
        public string Description { get; private set; }
        public Exception Exception { get; private set; }
        public DateTime DateTime { get; private set; }
        /// <summary>Who raised the result: a type name or the source text that was passed.</summary>
        public string Source { get; private set; }

        public Result(long code, ResultSeverity severity, string description) : this(null, code, severity, description, null) { }
        public Result(long code, ResultSeverity severity, string description, Exception exception) : this(null, code, severity, description, exception) { }
        public Result(long code, ResultSeverity severity, Exception exception) : this(null, code, severity, exception == null ? null : exception.Message, exception) { }
        public Result(object source, long code, ResultSeverity severity, string description) : this(source, code, severity, description, null) { }
        public Result(object source, long code, ResultSeverity severity, Exception exception) : this(source, code, severity, exception == null ? null : exception.Message, exception) { }

        public Result(object source, long code, ResultSeverity severity, string description, Exception exception)
        {
            Source = source == null ? null : source is string ? (string)source : source is Type ? ((Type)source).FullName : source.GetType().FullName;
            Code = code;
            Severity = severity;
            Description = description ?? string.Empty;
            Exception = exception;
            DateTime = DateTime.Now;
            m_Parts.Add(this);
        }

        public bool IsSuccess { get { return Severity < ResultSeverity.ApplicationUsageError; } }
        public bool HasFailed { get { return !IsSuccess; } }
        /// <summary>True when every part of the result is a NoDataFound.</summary>
        public bool IsNoDataFound { get { return m_Parts.TrueForAll(p => p.m_NoData); } }

        /// <summary>The severity that a level name of the settings stands for (Error when the name is unknown).</summary>
        public static ResultSeverity GetLevel(string level)
        {
            ResultSeverity severity;
            if (!string.IsNullOrEmpty(level) && Enum.TryParse(level.Trim(), true, out severity)) return severity;
            return ResultSeverity.Error;
        }

        /// <summary>
        /// Combines two results. A success adds nothing to a failure; the combined result takes the code, text and
        /// exception of its gravest part, and a NoDataFound gives way to any other part.
        /// </summary>
        public static Result operator +(Result a, Result b)
        {
            if (a == null) return b;
            if (b == null) return a;
            var combined = new Result(null, 0, ResultSeverity.Trace, null, null);
            combined.m_Parts.Clear();
            foreach (var part in a.m_Parts.Concat(b.m_Parts))
                if (!part.IsSuccess || !part.m_NoData || combined.m_Parts.Count == 0) combined.m_Parts.Add(part);
            if (combined.m_Parts.Count > 1) combined.m_Parts.RemoveAll(p => p.m_NoData && p.IsSuccess);
            if (combined.m_Parts.Count == 0) combined.m_Parts.Add(a.m_Parts[0]);
            Result worst = combined.m_Parts[0];
            foreach (var part in combined.m_Parts)
                if (part.Severity > worst.Severity) worst = part;
            combined.Code = worst.Code;
            combined.Severity = worst.Severity;
            combined.Description = worst.Description;
            combined.Exception = worst.Exception;
            combined.Source = worst.Source;
            combined.DateTime = worst.DateTime;
            combined.m_NoData = worst.m_NoData;
            return combined;
        }

        /// <summary>Throws a <see cref="ResultException"/> when the result has failed.</summary>
        public void Assert()
        {
            if (HasFailed) throw new ResultException(this);
        }

        public void Assert(string message)
        {
            if (HasFailed) throw new ResultException(message, this);
        }

        public IEnumerator<Result> GetEnumerator() { return m_Parts.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public override string ToString()
        {
            var text = new StringBuilder();
            foreach (var part in m_Parts)
            {
                if (text.Length > 0) text.AppendLine();
                text.AppendFormat("{0} {1}: {2}", part.Severity, part.Code, part.Description);
                if (part.Exception != null) text.Append(" (").Append(part.Exception.Message).Append(')');
            }
            return text.ToString();
        }
    }

    /// <summary>An exception that carries a failed <see cref="Result"/>.</summary>
    public class ResultException : Exception
    {
        public Result Result { get; private set; }

        public ResultException(Result result) : base(result == null ? "Failure" : result.Description, result == null ? null : result.Exception)
        {
            Result = result;
        }

        public ResultException(string message, Result result) : base(message + (result == null ? "" : ": " + result.Description), result == null ? null : result.Exception)
        {
            Result = result;
        }
    }
}
