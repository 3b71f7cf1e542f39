using Welririx.Core.Business;

namespace Welririx.GIS
{
    /// <summary>
    /// A component to mark, with a tag the client can clear markers by and an optional icon file.
    /// </summary>
    public class MarkerRequest
    {
        public IComponent Component { get; set; }
        public string Tag { get; set; }
        public string IconPath { get; set; }
    }
}
