using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.UI.Web.DetailPages
{
    public partial class CopyEnhancedCompDetails
    {
        /// <summary>
        /// Copies the extended data of a source detail into a new start detail: each enhanced component
        /// that the page extensions of the detail class give the source is copied into the new detail's
        /// one, in the same order. The first failure stops the copy and is returned.
        /// </summary>
        protected virtual Result CopyDetailData(IComponent destDetail, IComponent sourceDetail, string className)
        {
            ArrayList sourceComps, destComps = null;
            Result result = GetEnhancedCompFromDetail(out sourceComps, sourceDetail, className ?? "");
            if (result.IsSuccess)
                result = GetEnhancedCompFromDetail(out destComps, destDetail, className ?? "");
            for (int i = 0; result.IsSuccess && i < Math.Min(sourceComps.Count, destComps.Count); i++)
                result = ((IComponent)destComps[i]).CopyFrom((IComponent)sourceComps[i]);
            return result;
        }
    }
}
