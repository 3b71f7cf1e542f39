using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.GIS
{
    public partial class MapApplication
    {
        /// <summary>
        /// Readies a component to be located: one with a key that is not loaded yet is read, so its
        /// properties (coordinates, locating components, label fields) are there. Null passes.
        /// </summary>
        private Result CheckComponent(ref IComponent p_oComp)
        {
            Result oResult = Result.Success;
            if (p_oComp != null && !p_oComp.IsLoaded && MapUtils.ValidKey(p_oComp.PrimaryKey))
            {
                oResult += p_oComp.LoadByKey();
            }
            return oResult;
        }
    }
}
