using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// This interface defines the additional attributes that Welririx participating components
    /// now support in prep for Applet Containers and Declarative Layout.
    /// </summary>
    public interface IControlSize
    {
        /// <summary>
        /// Width in web units, for example 100px or 50%.
        /// </summary>
        Unit Width { get; set; }

        /// <summary>
        /// Height in web units.
        /// </summary>
        Unit Height { get; set; }

        /// <summary>
        /// Gap between a label and its field.
        /// </summary>
        Unit LabelOffset { get; set; }

        /// <summary>
        /// Label length in characters, used when sizing the offset.
        /// </summary>
        int LabelTextLength { get; }
    }
}
