using System;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Command class for replacing the content of a Tab.
    /// </summary>
    public class CmdFillTab : CmdSwapContentBase
    {

        private string m_TabId;
        public string TabID
        {
            get
            {
                return m_TabId;
            }
        }

        private string ChildControls { get; set; }

        /// <param name="dest">TabPane client id</param>
        /// <param name="tab">TabPage to be swapped</param>
        /// <param name="url">url for loading new tab content</param>
        /// <param name="disposePreviousContent">Specifies whether previous tab content will be disposed or not</param>
        public CmdFillTab(string dest, string tab, string url, bool disposePreviousContent = false, string controls = "")
        {
            m_Dest = dest;
            m_TabId = tab;
            m_Url = url;
            DisposePreviousContent = disposePreviousContent;
            ChildControls = controls;
        }

        /// <param name="dest">TabPane client id</param>
        /// <param name="tab">TabPage to be swapped</param>
        /// <param name="cont">Content for the new Tab</param>
        /// <param name="disposePreviousContent">Specifies whether previous tab content will be disposed or not</param>
        public CmdFillTab(string dest, string tab, Control cont, bool disposePreviousContent = false, string controls = "")
        {
            m_Dest = dest;
            m_TabId = tab;
            m_Control = cont;
            DisposePreviousContent = disposePreviousContent;
            ChildControls = controls;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string contents = null;

            // Content precedence is a control or url first, then literal contents; with none, null
            // contents are sent.
            if (m_Control != null || m_Url != null)
            {
                // we have a control, we need to convert it to html
                var sb = new System.Text.StringBuilder();
                System.IO.TextWriter localWriter = new System.IO.StringWriter(sb);
                var htw = new HtmlTextWriter(localWriter);

                // because we may be rendering this inside of a different thread we need to push the view id
                IWelririxPage page = (IWelririxPage)Page;
                // The view id is switched temporarily so child rendering sees this command's view.
                // It is not restored if rendering throws.
                string old_view_id = page.ViewId;
                page.ViewId = ViewId;

                // Literal controls skip the init context, so ChildControls keeps the constructor
                // value.
                if (m_Control is System.Web.UI.LiteralControl)
                {
                    RenderChildren(htw);
                }
                else
                {
                    // For other controls the child control list from the init context replaces the
                    // constructor value.
                    ChildControls = Parent.ControlInitWithinContext(() => RenderChildren(htw), false);
                }
                page.ViewId = old_view_id;
                contents = sb.ToString().Trim();
            }
            else if (m_Contents != null)
            {
                contents = m_Contents.Trim();
            }

            // Tab changes must start before the fill call writes into the pane.
            TabPane.StartTabChanges(writer, m_Dest);
            TabPage.FillTab(writer, m_TabId, contents, ChildControls, m_Url);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Applet id and moniker are only looked up when either is missing, so values set
            // earlier are kept.
            if (AppletID == null || Moniker == null)
            {
                string applet, moniker;
                ServerControlUtils.FindAppletBase(out applet, out moniker, this);
                AppletID = applet;
                Moniker = moniker;
            }
        }
    }
}
