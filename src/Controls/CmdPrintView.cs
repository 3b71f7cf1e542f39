/*
 * Emits a call to instance.Print.DefaultPrint with two localized messages and the command's view
 * id. The class has no access modifier, so it is internal to its assembly.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    class CmdPrintView : Command, IQuickStringCommand
    {
        #region IScriptCommand Members

        public string Script
        {
            get
            {
                // Both messages are looked up by key each time Script is read, with this command
                // passed to the lookup.
                string TabNotLoaded = Core.ServerApplication.Strings.LoadLocalString("TabNotLoaded", this);
                string NoData = Core.ServerApplication.Strings.LoadLocalString("NoData", this);
                return "instance.Print.DefaultPrint('" + TabNotLoaded + "','" + NoData + "', '" + this.ViewId + "');";
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(this.Script);
        }

        #endregion
    }
}
