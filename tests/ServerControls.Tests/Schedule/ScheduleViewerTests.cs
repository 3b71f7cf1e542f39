using System;
using System.Web.UI.WebControls;
using ServerControls.Tests.Agency;
using ServerControls.Tests.AssetManagement;
using Welririx.ResourcesManager.Scheduling;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.LinearAsset;
using Welririx.UI.Web.Controls.TimeViewer;
using Welririx.WorkManagement;
using Xunit;

namespace ServerControls.Tests.Schedule
{
    public class ScheduleViewerTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public ScheduleViewerTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void Renders_the_resources_schedule_blocks_on_a_time_ruler()
        {
            string output = SignedIn.In(m_Site, () =>
            {
                var viewer = new ScheduleViewer { ID = "sv", Width = Unit.Pixel(700) };
                viewer.BeginTime = new DateTime(2024, 6, 3);
                viewer.EndTime = new DateTime(2024, 6, 8);
                viewer.AddResource("E100", "Casey Clerk", FeatureRowType.Employees, 1);
                viewer.AddResource("E200", "Alex Admin", FeatureRowType.Employees, 2);
                viewer.AddScheduleBlock("E100", "1", new DateTime(2024, 6, 3, 8, 0, 0), new DateTime(2024, 6, 3, 12, 0, 0), "Repave Main Street", ScheduleSource.WorkOrder);
                // The trailing true is passed only for the vacation block.
                viewer.AddScheduleBlock("E100", "3", new DateTime(2024, 6, 7, 10, 0, 0), new DateTime(2024, 6, 7, 11, 0, 0), "Vacation", ScheduleSource.Vacation, true);
                viewer.AddScheduleBlock("E200", "4", new DateTime(2024, 6, 5, 10, 0, 0), new DateTime(2024, 6, 5, 11, 0, 0), "Meet the contractor", ScheduleSource.Appointment);
                // The vacation colour is appended after a final newline, so the test can split it
                // from the rendered HTML.
                return SignedIn.Render(viewer) + "\n" + new WebColorConverter().ConvertToInvariantString(TimeLineViewer.GetScheduleBlockTypeColor(ScheduleSource.Vacation));
            });

            Assert.Contains("Resource", output);
            Assert.Contains("Casey Clerk", output);
            Assert.Contains("Alex Admin", output);
            Assert.Contains("Repave Main Street", output);
            Assert.Contains("Meet the contractor", output);
            string vacationColor = output.Substring(output.LastIndexOf('\n') + 1);
            // The vacation block is drawn in the colour given for its type.
            Assert.Contains(vacationColor, output.Substring(0, output.LastIndexOf('\n')));
            // The schedule viewer renders through the linear asset viewer client control.
            Assert.Contains("type: 'ipsLinearAssetViewer'", output);
        }

        [Fact]
        public void Legends_show_a_swatch_per_block_type_in_the_viewers_colour_but_none()
        {
            string output = SignedIn.In(m_Site, () =>
                SignedIn.Render(new ScheduleViewerLegend { ID = "legend" }) + "|" + SignedIn.Render(new WorkOrderScheduleViewerLegend { ID = "wolegend" }) + "|"
                + new WebColorConverter().ConvertToInvariantString(TimeLineViewer.GetScheduleBlockTypeColor(ScheduleSource.SickLeave)));

            string[] parts = output.Split('|');
            foreach (string source in new[] { "WorkOrder", "Inspection", "Appointment", "Vacation", "SickLeave" })
                Assert.Contains(">" + source, parts[0]);
            // The None type gets no swatch in either legend.
            Assert.DoesNotContain(">None", parts[0]);
            // The swatch uses the same colour the viewer gives the block type.
            Assert.Contains("BACKGROUND-COLOR:" + parts[2], parts[0]);
            foreach (string kind in new[] { "Estimated", "Scheduled", "Actual" })
                Assert.Contains(">" + kind, parts[1]);
            Assert.DoesNotContain(">None", parts[1]);
        }
    }
}
