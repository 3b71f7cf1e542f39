using System.Web.UI.WebControls;
using Xunit;
using Button = Welririx.UI.Web.Controls.Button;

namespace ServerControls.Tests.DesignTime
{
    /// <summary>
    /// Design time on this platform: the designers (System.Web.UI.Design.ControlDesigner) cannot be made on Mono, whose
    /// ControlDesigner throws NotImplementedException from its constructor; what a designer shows that its control
    /// builds itself is tried here.
    /// </summary>
    public class DesignTimeTests
    {
        [Fact]
        public void A_buttons_design_time_preview_sits_where_the_button_will_and_shows_its_text_or_else_its_id()
        {
            var button = new Button { ID = "SaveButton", ButtonText = "Save", Width = Unit.Pixel(80) };
            button.Style["LEFT"] = "10px";
            button.Style["TOP"] = "20px";
            Assert.Equal("<div style='width:0px;height;0px;position: absolute;left:10px;top:20px;'><img src='' alt='' style='width:80px;'>" +
                         "<nobr style='position:absolute;left:0px;top:0px;'>Save</nobr></div>", button.GetDesignTimeHtml());

            Assert.Contains("alt='NoText'", new Button { ID = "NoText" }.GetDesignTimeHtml());
        }
    }
}
