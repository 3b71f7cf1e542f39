/*
 * Emits a script call that finds an element by id in cview's document and invokes on it a
 * no-argument method named by the caller.
 */
using System.Web;
using System.Web.UI;
using Welririx.Core.Logging;
namespace Welririx.UI.Web.Controls
{
    public class CmdInvokeMethod : Command
    {
        private string m_controlID;
        private string m_function;

        public CmdInvokeMethod(string conID, string function)
        {
            m_controlID = conID;
            m_function = function;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The id is quoted, but the method name is inserted as given. Nothing is written for a
            // null id or an empty name.
            if (m_controlID != null && m_function.Length > 0)
            {
                writer.Write("cview.document.getElementById(" + JSUtils.Quote(m_controlID) + ")." + m_function + "();");
            }
        }
    }
}
