using System.Collections;
using Welririx.Core.Business;

namespace Welririx.Core
{
    /// <summary>
    /// An agency extension shown on a page: the generated applet (namespace and class of an EXTCLASS of the agency
    /// personalization file), the Welririx component it hangs off and the agency component it shows, linked by a
    /// property of each.
    /// </summary>
    public class AgencyPageExtension
    {
        public string AppletNamespace { get; set; }
        public string AppletName { get; set; }
        public string AppletMoniker { get { return AppletNamespace + "." + AppletName; } }
        public string ParentMoniker { get; set; }
        public string ChildMoniker { get; set; }
        public string ParentProperty { get; set; }
        public string ChildProperty { get; set; }
        public string ParentCompListID { get; set; }
        /// <summary>Whether the applet has a user control to show (else it only runs).</summary>
        public bool HasControl { get; set; }
        public bool Show { get; set; }
        public string Title { get; set; }
        public IComponent ParentComponent { get; set; }
        public IComponent ChildComponent { get; set; }
    }

    /// <summary>The extensions of a page, in the order the personalization file lists them.</summary>
    public class AgencyPageExtensionColl : IEnumerable
    {
        private readonly ArrayList m_List = new ArrayList();

        public ArrayList List { get { return m_List; } }

        public int Add(AgencyPageExtension extension)
        {
            return m_List.Add(extension);
        }

        public IEnumerator GetEnumerator()
        {
            return m_List.GetEnumerator();
        }
    }
}
