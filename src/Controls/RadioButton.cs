/*
 * A CheckBox variant. The constructor sets the inherited m_IsRadioButton flag, and GroupName reads
 * and writes the inherited m_GroupName field, so all radio behaviour comes from how CheckBox uses
 * those two members.
 */
using System.ComponentModel;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:RadioButton runat=server></{0}:RadioButton>")]
    public class RadioButton : CheckBox
    {
        public RadioButton()
            : base()
        {
            m_IsRadioButton = true;
        }

        [Category("Behavior")]
        [Description("The group name.  Other controls with the same group name on the page are considered to be part of the same group, and will implement mutually exclusive selection.  If not set, the button will be in the default group.")]
        public string GroupName
        {
            get
            {
                return m_GroupName;
            }
            set
            {
                m_GroupName = value;
            }
        }
    }
}
