using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Design-time placeholder of the decision model: a bordered box sized and placed like the control, showing its ID.
    /// </summary>
    public class DecisionModelDesigner : ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            WebControl ctrl = (WebControl)Component;
            return string.Format("<DIV style='width:{0};height:{1};border:solid blue 1px;overflow:hidden;left:{2};top:{3};position:{4}'>{5}</DIV>",
                ctrl.Width, ctrl.Height, ctrl.Style["LEFT"], ctrl.Style["TOP"], ctrl.Style["POSITION"], ctrl.ID);
        }
    }
}
