using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// used for implementing Tree Commands
    /// </summary>
    public abstract class CmdTreeCommand : Command, IPageDependantCommand
    {
        string m_ControlId;
        Page m_Page;

        public virtual string ControlId
        {
            get { return m_ControlId; }
        }

        /// <summary>
        /// DependentPage and Page share one field; the page must be set before subclasses that cast
        /// Page render.
        /// </summary>
        public Page DependentPage
        {
            get
            {
                return m_Page;
            }
            set
            {
                m_Page = value;
            }
        }
        public System.Web.UI.Page Page
        {
            get 
            {
                return m_Page;
            }
        }

        protected CmdTreeCommand(string controlId)
        {
            m_ControlId = controlId;
        }

        /// <summary>
        /// Overload used when rendered through CmdMultipleTreeCommands; var names a client variable
        /// that only some subclasses use.
        /// </summary>
        public abstract void Render(System.Web.UI.HtmlTextWriter writer, string var);
        /// <summary>
        /// Does nothing by default; commands that set up tree node menus override this
        /// to use the shared <see cref="MenuCommandCache"/>
        /// </summary>
        /// <param name="cache"></param>
        public virtual void UseMenuCommandCache(MenuCommandCache cache)
        {
        }
    }
}
