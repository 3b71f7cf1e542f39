using System;
using System.Collections;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Summary description for GridControlBuilder.
    /// </summary>
    public class GridControlBuilder:System.Web.UI.ControlBuilder
    {
        /// <summary>
        /// GetChildControlType()
        /// </summary>
        /// <param name="tagName">Tag name</param>
        /// <param name="attributes">Tag attributes</param>
        /// <returns></returns>
        public override Type GetChildControlType(string tagName, IDictionary attributes)
        {
            // check the tag name to determine what column we got
            if (tagName.EndsWith("GRIDCOLUMN", StringComparison.OrdinalIgnoreCase))
                return typeof(GridColumn);
            return null;
        }

        /// <summary>
        /// Overridden so text between column tags never becomes a literal control among the
        /// columns.
        /// </summary>
        public override void AppendLiteralString(string s)
        {
            // literal content is ignored
        }

    }
}
