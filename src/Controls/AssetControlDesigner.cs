using System.ComponentModel;
using System.Web.UI.Design.WebControls;
using System.Web.UI.WebControls;
using System.Drawing.Drawing2D;

namespace Welririx.UI.Web.Controls
{
    /// <summary> Design-time support for the AssetControl.
    /// </summary>
    public class AssetControlDesigner : System.Web.UI.Design.ControlDesigner
    {
        /// <summary> Overrides the default behavior of the designer and returns the html content needed to render the control on the canvas</summary>
        /// <returns>html content needed to render the control on the canvas</returns>
        public override string GetDesignTimeHtml()
        {
            // Assumes the designed component is an AssetControl; any other type gives null and the
            // next call throws.
            AssetControl ctrl = this.Component as AssetControl;
            string html = ctrl.GetDesignTimeHtml();
            return html;
        }
    }
}
