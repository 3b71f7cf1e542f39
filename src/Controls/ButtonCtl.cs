/*
 * Supplies the parse-time builder and design-time renderer for a button control: the builder drops
 * all literal text between its tags and turns only child tags ending in "MenuCommand" into
 * MenuCommand objects, while the designer asks the Button component for its own design-time HTML.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    public class ButtonControlBuilder : ControlBuilder
    {
        public override void AppendLiteralString(string s)
        {
            //Eat all strings
        }

        public override Type GetChildControlType(string tagName, IDictionary attributes)
        {
            if (tagName.EndsWith("MenuCommand"))
                return typeof(MenuCommand);
            return null;
        }
    }

    public class ButtonDesigner : System.Web.UI.Design.ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            Button control = Component as Button;
            return control.GetDesignTimeHtml();
        }
    }


}
