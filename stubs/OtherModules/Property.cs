// Stand-ins for the property module's address views that an address control (AddressControlBase) loads into its
// container: Welririx.Property.AddressFullApplet (also read by OpenAgencyPopupSearch("ADDRESS") for its popup page),
// AddressSearchApplet, AddressDataMinerOnlyApplet, AddressPrimaryReadOnlyApplet and AddressCompactApplet.
using Welririx.Stubs.OtherModules;

namespace Welririx.Property
{
    public class AddressFullApplet : ContainedStandInApplet
    {
        /// <summary>The page of the address popup search, below the applet's page path.</summary>
        public string AddressPopupOnlyPage => StandInApplet.Page;
    }

    public class AddressSearchApplet : ContainedStandInApplet { }

    public class AddressDataMinerOnlyApplet : ContainedStandInApplet { }

    public class AddressPrimaryReadOnlyApplet : ContainedStandInApplet { }

    public class AddressCompactApplet : ContainedStandInApplet { }
}
