using System.Web.UI.Design;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Design-time preview of a decision model: a bordered box of the control's size and place that shows its
	/// id and root node text (the tree itself is drawn in the browser).
	/// </summary>
	public class DecisionModelDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			DecisionModel model = (DecisionModel)Component;
			return string.Format("<div style=\"position:{0};left:{1};top:{2};width:{3};height:{4};border:solid 1px gray;\">{5}<br>{6}</div>",
				model.Style["POSITION"], model.Style["LEFT"], model.Style["TOP"], model.Width, model.Height,
				model.ID, System.Web.HttpUtility.HtmlEncode(model.RootNodeDisplayText));
		}
	}
}
