using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.UI.Web.DetailPages
{
    public partial class CopyEnhancedCompDetails
    {
        /// <summary>
        /// Copies the extended data of a source detail into a new start detail: the values of each enhanced component
        /// that the page extensions of the detail class give the source go into the new detail's one, in the same order,
        /// less the keys (its own key and its link to the detail stay the new detail's). The first failure stops the
        /// copy and is returned.
        /// </summary>
        protected virtual Result CopyDetailData(IComponent destDetail, IComponent sourceDetail, string className)
        {
            ArrayList sourceComps, destComps = null;
            Result result = GetEnhancedCompFromDetail(out sourceComps, sourceDetail, className ?? "");
            if (result.IsSuccess)
                result = GetEnhancedCompFromDetail(out destComps, destDetail, className ?? "");
            for (int i = 0; result.IsSuccess && i < Math.Min(sourceComps.Count, destComps.Count); i++)
            {
                IComponent dest = (IComponent)destComps[i], source = (IComponent)sourceComps[i];
                SchemaTable table = dest.GetTheSchemaTable();
                foreach (SchemaColumn column in table.Columns)
                    if (result.IsSuccess && column.Name != table.KeyColumn && !string.Equals(column.FKeyAsCommonID, sourceDetail.MonikerName, StringComparison.OrdinalIgnoreCase))
                        result = dest.SetProperty(column.Name, source.GetProperty(column.Name));
            }
            return result;
        }
    }
}
