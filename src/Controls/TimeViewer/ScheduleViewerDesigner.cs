/*
 * Holds two design-time renderers. The first draws a placeholder table for a TimeLineViewer, split
 * into a ruler row and a resources/schedule row. The second draws a colored div for a legend
 * showing its type name. Both take position, size and offsets from the component's Width, Height
 * and style values.
 */
using System;
using System.ComponentModel;

using System.Web.UI;
using System.Web.UI.Design;

using Welririx.UI.Web.Controls.LinearAsset;

namespace Welririx.UI.Web.Controls.TimeViewer
{
	public class TimeLineViewerDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			TimeLineViewer scheduleViewer = this.Component as TimeLineViewer;
			// Arguments {7} to {9} are filled with "Not used" and never referenced by the format.
			// The header row height and left column width come from LinearViewer's RulerHeight and
			// LeftSideWidth.
			string html = String.Format("\r\n" +
				"<table width='{3}' height='{4}' cellPadding='0' cellspacing='0' border=1 " +
					"style='table-layout:fixed;overflow:hidden;word-wrap:break-word;position:{0};left:{1};top:{2};width:{3};height:{4};border:solid blue 2px;'>\r\n" +
				"\r\n" +
				"<tr height='{10}px'>\r\n" +
				"<td width='{11}px'><font size='-3'>{5}<br>{6}</font></td>\r\n" +
				"<td width='100%'>Rulers</td>\r\n" +
				"</tr>\r\n" +
				"\r\n" +
				"<tr height = '100%'>\r\n" +
				"<td width='{11}px'>Resources</td>\r\n" +
				"<td width='100%'>Schedule View</td>\r\n" +
				"</tr>\r\n" +
				"\r\n" +
				"</table>\r\n" +
				"\r\n" +
				"</div>\r\n",

				scheduleViewer.Style["POSITION"],
				scheduleViewer.Style["LEFT"],
				scheduleViewer.Style["TOP"],
				scheduleViewer.Width,
				scheduleViewer.Height,
				scheduleViewer.GetType().Name,
				scheduleViewer.ID,
				"Not used",
				"Not used",
				"Not used",

				LinearViewer.RulerHeight,
				LinearViewer.LeftSideWidth
				);

			return html;
		}

	}

	public class ScheduleViewerLegendDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			TimeLineViewerLegend legend = this.Component as TimeLineViewerLegend;
			// The div's only content is the legend's runtime type name (argument {2}), so
			// subclasses show their own class name.
			string html = String.Format("\r\n" +
				"<div width = '{0}', height='{1}' " + 
				"style = 'width:{0};height:{1};left:{3};top:{4};position:{5};border:solid black 2px;background-color:#FAFAD2'>{2}</div>\r\n",
				
				legend.Width,
				legend.Height,
				legend.GetType().Name,
				legend.Style["LEFT"],
				legend.Style["TOP"],
				legend.Style["POSITION"]
				);

			return html;
		}

	}

} // Namespace Welririx.UI.Web.Controls.TimeViewer
