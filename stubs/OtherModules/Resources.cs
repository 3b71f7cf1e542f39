// Stand-ins for the resources module's lookups that VisualApplet.OpenAgencyPopupSearch opens:
// Welririx.Resources.ContactLookUpApplet (lists the contacts), ContractorLookupApplet and BudgetNumberPopupApplet (show
// the value handed).
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Stubs.OtherModules;

namespace Welririx.Resources
{
    public class ContactLookUpApplet : StandInApplet
    {
        public Result InitView(int contactKey, bool licensed)
        {
            List(null, new DBOperativeCollection { new IDOperativeByCommonID("Resources", "Contact.FULLNAME") });
            return Open("Contacts", null, contactKey, licensed);
        }
    }

    public class ContractorLookupApplet : StandInApplet
    {
        public Result InitView(object value)
        {
            return Open("Contractors", null, value);
        }
    }

    public class BudgetNumberPopupApplet : StandInApplet
    {
        public Result InitView(object value, bool popup)
        {
            return Open("Budget numbers", null, value);
        }
    }
}
