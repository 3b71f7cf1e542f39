using System.Web.UI.Design;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Design-time preview of a monthly calendar: a bordered box at the control's place that shows its id
	/// (the calendar itself is drawn in the browser).
	/// </summary>
	public class CalendarDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			MonthlyCalendar calendar = (MonthlyCalendar)Component;
			return string.Format("<div style=\"position:{0};left:{1};top:{2};width:200px;height:160px;border:solid 1px gray;\">{3}</div>",
				calendar.Style["POSITION"], calendar.Style["LEFT"], calendar.Style["TOP"], calendar.ID);
		}
	}
}
