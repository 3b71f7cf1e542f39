/*
 * Emits a closeTaskView call for the command's own view id. The file also declares a plain data
 * holder for window override settings.
 */
using System.Web;
using System.Web.UI;
using Welririx.Core.Logging;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Close a task view
    /// </summary>
    public class CmdCloseTaskView : Command, IQuickStringCommand, ICloseWindowCommand, ISequenceDependentCommand
    {
        public string Script
        {
            get
            {
                return string.Format("closeTaskView('{0}');", ViewId);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(Script);
        }
    }

    /// <summary>
    /// Its lowercase public fields keep the same names when CmdNavigateView serializes an instance
    /// with JavaScriptSerializer.
    /// </summary>
    internal class OpenWindowOverrides
    {
        public bool aschild;
        public string src;
        public int width;
        public int height;
        public string options;
    }
}
