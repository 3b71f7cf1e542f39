using System;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Collection Bind attribute class
    /// </summary>
    public class CollectionBindAttribute : Attribute
    {
        /// <summary>
        /// Creates a new instance of CollectionBindAttribute.
        /// </summary>
        public CollectionBindAttribute()
            : base()
        {
        }
    }
}
