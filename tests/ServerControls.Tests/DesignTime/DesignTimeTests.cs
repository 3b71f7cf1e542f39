using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;
using Xunit;
using Button = Welririx.UI.Web.Controls.Button;
using Control = System.Web.UI.Control;
using Page = Welririx.UI.Web.Controls.Page;

namespace ServerControls.Tests.DesignTime
{
    /// <summary>
    /// Design time on this platform: the designers (System.Web.UI.Design.ControlDesigner) cannot be made on Mono 6.8, whose
    /// HtmlControlDesigner (the base of ControlDesigner) throws NotImplementedException from its constructor, as
    /// ControlDesigner.Initialize and its other members do. What a designer of this library reads is its Component, which
    /// ComponentDesigner keeps in a field that Initialize sets: <see cref="Preview"/> makes the designer without its
    /// constructor, sets that field and asks for the design-time HTML, as Visual Studio's design view does.
    /// </summary>
    public class DesignTimeTests
    {
        private static string Preview(Type designerType, Control control)
        {
            var designer = (ControlDesigner)FormatterServices.GetUninitializedObject(designerType);
            typeof(ComponentDesigner).GetField("_component", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(designer, control);
            return designer.GetDesignTimeHtml();
        }

        private static Type DesignerOf(Type control)
        {
            var designer = (DesignerAttribute)TypeDescriptor.GetAttributes(control)[typeof(DesignerAttribute)];
            Type type = designer == null ? null : Type.GetType(designer.DesignerTypeName, false);
            return type != null && type.Assembly == typeof(Button).Assembly ? type : null;
        }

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

        [Fact]
        public void Each_designer_previews_the_controls_that_name_it_as_they_come_from_the_toolbox()
        {
            // A text template's preview is written through the designed page, a Welririx page; a header's reads the image
            // path of that page from the session of a request.
            var controls = typeof(Button).Assembly.GetTypes()
                .Where(t => typeof(Control).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null && !typeof(Header).IsAssignableFrom(t))
                .Select(t => Tuple.Create(t, DesignerOf(t))).Where(c => c.Item2 != null)
                .Append(Tuple.Create(typeof(GroupBox), typeof(GroupBoxDesigner))).ToList();   // no control names the group box's designer
            var failed = new List<string>();
            foreach (var c in controls)
            {
                var control = (Control)Activator.CreateInstance(c.Item1);
                control.ID = "Preview1";
                if (control is TextTemplate) new Page().Controls.Add(control);
                try
                {
                    string html = Preview(c.Item2, control).Trim();
                    if (!html.StartsWith("<")) failed.Add(c.Item1.Name + ": " + html);
                }
                catch (Exception e) { failed.Add(c.Item1.Name + ": " + e.GetType().Name + " " + e.Message); }
            }
            Assert.True(controls.Count > 40);
            Assert.Empty(failed);
        }
    }
}
