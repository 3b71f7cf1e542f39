/*
 * Checks that EnhAppletGenerator writes an extension applet's C# source into the site's Agency
 * folder. Inside the site's domain the test generates StartApplet's RecordExtras applet for a
 * given control file and reads the source back. It then checks the source's namespace, its base
 * class and the enhancement-folder path it loads the control from. When generation fails, the
 * Result text replaces the code and serves as the assertion message.
 */
using System.IO;
using Welririx.Core;
using Welririx.UI.Web.Agency;
using Xunit;

namespace ServerControls.Tests.Agency
{
    public class AgencyGenerationTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public AgencyGenerationTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void The_applet_generator_writes_the_extension_applet_into_the_enhancement_folder()
        {
            string code = m_Site.Run(() =>
            {
                var generator = new EnhAppletGenerator(null, "StartApplet", "RecordExtras");
                Result result = generator.GenerateAppletDotCS("Agency_StartApplet_RecordExtrasControl.ascx");
                return result.HasFailed ? result.ToString() : File.ReadAllText(generator.PhysicalSourceDestFolder + "Agency_StartApplet_RecordExtras.cs");
            });

            Assert.True(File.Exists(Path.Combine(m_Site.Folder, "Agency", "Agency_StartApplet_RecordExtras.cs")), code);
            Assert.Contains("namespace Agency.StartApplet", code);
            Assert.Contains("public class RecordExtras: Welririx.UI.Web.EnhContainedVisualApplet", code);
            Assert.Contains("PagePath + \"/\" + ServerApplication.GetEnhancementDirectory() + \"/Agency_StartApplet_RecordExtrasControl.ascx\"", code);
        }
    }
}
