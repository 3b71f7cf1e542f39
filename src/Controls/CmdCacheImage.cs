/*
 * Emits one line of client script that calls addImgCache with an image path and an id, either
 * through the Script property or by writing that same text on render.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    public class CmdCacheImage : Command, IQuickStringCommand
    {
        string m_Path;
        string m_ID;

        public CmdCacheImage(string path, string id)
        {
            m_Path = path;
            m_ID = id;
        }

        public string Script
        {
            get
            {
                // Both values go inside single quotes as given, and the trailing newline keeps
                // consecutive calls on separate lines.
                return string.Format("addImgCache('{0}','{1}');\n", m_Path, m_ID);
            }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            writer.Write(Script);
        }
    }
}
