using System.Text;

namespace Welririx.Core.Logging.Layout
{
    /// <summary>One line per entry: time, severity, code, source and description; an exception follows on its own lines.</summary>
    public class ResultLayout : ILayout
    {
        public string Format(Result entry)
        {
            var text = new StringBuilder();
            text.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", entry.DateTime, entry.Severity, entry.Code);
            if (!string.IsNullOrEmpty(entry.Source)) text.Append(" [").Append(entry.Source).Append(']');
            text.Append(' ').Append(entry.Description).AppendLine();
            if (entry.Exception != null) text.AppendLine(entry.Exception.ToString());
            return text.ToString();
        }
    }
}
