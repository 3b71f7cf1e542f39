/*
 * Tests the agency personalization file that links extension classes to pages. WriteProbe compiles
 * an empty class Agency.StartApplet.Probe into the bin folder once. It then rewrites the file so
 * it declares that class and links it to Record.aspx under family Start and applet RecordApplet,
 * which gives each test the same starting content. Each test runs inside the site and returns what
 * it saw as one space-joined string. The tests cover lookups by page and by class name, a page
 * linked to a removed class, numbering of new assemblies, the write lock, and removal of deletable
 * assemblies.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;
using Microsoft.CSharp;
using Welririx.Core;
using Welririx.Core.AgencyUtils;
using Xunit;

namespace ServerControls.Tests.Agency
{
    /// <summary>The agency personalization file that the generators write and the pages read their extensions from.</summary>
    public class PageExtensionTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public PageExtensionTests(AgencySite site)
        {
            m_Site = site;
        }

        /// <summary>A personalization file with the class Agency.StartApplet.Probe (compiled to its bin) linked to Record.aspx.</summary>
        private static void WriteProbe()
        {
            string bin = Path.Combine(AgencyConfig.PhysicalSourceFilePath, "bin");
            Directory.CreateDirectory(bin);
            // The DLL is compiled only when absent, so later calls reuse the same file. The
            // personalization file below is rewritten on every call.
            if (!File.Exists(Path.Combine(bin, "Agency_StartApplet_Probe.dll")))
            {
                CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(
                    new CompilerParameters { OutputAssembly = Path.Combine(bin, "Agency_StartApplet_Probe.dll") },
                    "namespace Agency.StartApplet { public class Probe { } }");
                // A compile failure stops the test with the first error, instead of leaving the
                // file pointing at a DLL that is not there.
                if (compiled.Errors.HasErrors) throw new InvalidOperationException(compiled.Errors[0].ToString());
            }
            // The EXTCLASS attributes come back as properties in the first test. parmonk and
            // childmonk become ParentMoniker and ChildMoniker, plinkprop and clinkprop become
            // ParentProperty and ChildProperty, parentcomplistid becomes ParentCompListID, and
            // cont='True' shows as HasControl True.
            File.WriteAllText(AgencyConfig.PhysicalConfigPath + AgencyConfig.AgencyConfigFile,
                "<AGENCYPERSONALIZATION><EXTCLASSES><NAMESPACE name='Agency.StartApplet'>" +
                "<EXTCLASS name='Probe' dll='Agency_StartApplet_Probe.dll' parmonk='Welririx.Start.Record' childmonk='Agency.Start.RecordExtra' " +
                "plinkprop='RecordKey' clinkprop='RecordKey' parentcomplistid='Record' cont='True' /></NAMESPACE></EXTCLASSES>" +
                "<PAGELINKS><FAMILY name='Start'><APPLET name='RecordApplet'><PAGE name='Record.aspx'>" +
                "<EXTAUTO class='Probe' namespace='Agency.StartApplet' title='Inspection' /></PAGE></APPLET></FAMILY></PAGELINKS></AGENCYPERSONALIZATION>");
        }

        [Fact]
        public void A_page_gets_the_extensions_linked_to_it_and_their_assembly_is_loaded()
        {
            string seen = m_Site.Run(() =>
            {
                WriteProbe();
                AgencyPageExtensionColl coll, none;
                Type probe;
                // The page is asked for as RECORD.aspx while the file says Record.aspx. The
                // expected count of 1 shows that the page lookup ignores case. Other.aspx has no
                // link, and it is expected to succeed with a null collection.
                ServerApplication.GetPageExtensionCollection("Start", "RecordApplet", "RECORD.aspx", out coll).Assert();
                ServerApplication.GetPageExtensionCollection("Start", "RecordApplet", "Other.aspx", out none).Assert();
                AgencyPageExtension e = (AgencyPageExtension)coll.List[0];
                // AppletMoniker is expected to be the namespace and class name joined. The last
                // value checks that the probe type resolves, meaning its assembly was loaded from
                // bin.
                return coll.List.Count + " " + e.AppletMoniker + " " + e.Title + " " + e.Show + " " + e.HasControl + " " + e.ParentMoniker + " " +
                       e.ChildMoniker + " " + e.ParentProperty + " " + e.ChildProperty + " " + e.ParentCompListID + " " +
                       (none == null) + " " + ServerApplication.GetType("Agency.StartApplet.Probe", out probe).IsSuccess;
            });

            Assert.Equal("1 Agency.StartApplet.Probe Inspection True True Welririx.Start.Record Agency.Start.RecordExtra RecordKey RecordKey Record True True", seen);
        }

        [Fact]
        public void A_detail_class_finds_its_extension_by_its_name_alone_or_with_its_namespace()
        {
            string seen = m_Site.Run(() =>
            {
                WriteProbe();
                // missing starts non-null so the test can show that an unknown class sets it to
                // null. bare and full are expected to be different objects with the same moniker.
                AgencyPageExtension bare = null, full = null, missing = new AgencyPageExtension();
                ServerApplication.GetPageExtension("Probe", ref bare).Assert();
                ServerApplication.GetPageExtension("Agency.StartApplet.Probe", ref full).Assert();
                ServerApplication.GetPageExtension("NoSuchClass", ref missing).Assert();
                AgencyPageExtensionColl coll = null;
                // A list holding one unknown name is expected to succeed with just 1 entry: the
                // unknown name is skipped rather than failing the call.
                ServerApplication.GetPageExtensionCollection(new ArrayList { "Probe", "NoSuchClass" }, ref coll).Assert();
                return bare.AppletMoniker + " " + full.AppletMoniker + " " + (bare != full) + " " + (missing == null) + " " + coll.List.Count;
            });

            Assert.Equal("Agency.StartApplet.Probe Agency.StartApplet.Probe True True 1", seen);
        }

        [Fact]
        public void A_page_linked_to_a_class_the_file_lacks_fails()
        {
            string seen = m_Site.Run(() =>
            {
                WriteProbe();
                XmlDocument doc = AgencyConfig.OpenDocToWrite();
                XmlNode classes = AgencyConfig.GetExtensionClassesNode(doc, false);
                // Emptying EXTCLASSES leaves PAGELINKS still naming Probe. The page lookup is then
                // expected to fail and give a null collection.
                classes.RemoveAll();
                AgencyConfig.SaveDocument(doc);
                AgencyPageExtensionColl coll;
                Result result = ServerApplication.GetPageExtensionCollection("Start", "RecordApplet", "Record.aspx", out coll);
                return result.HasFailed + " " + (coll == null);
            });

            Assert.Equal("True True", seen);
        }

        [Fact]
        public void A_new_assembly_is_numbered_past_the_files_the_one_it_replaces_and_the_loaded_ones()
        {
            string seen = m_Site.Run(() =>
            {
                // GetIdentityNumberString is given the folder with a trailing backslash; the file
                // calls trim it before Path.Combine.
                string bin = Path.Combine(AgencyConfig.PhysicalSourceFilePath, "numbering") + "\\";
                Directory.CreateDirectory(bin.TrimEnd('\\'));
                string free, taken, replaced, loaded;
                // An empty folder gives an empty string, so the first copy of an assembly gets no
                // number.
                AgencyConfig.GetIdentityNumberString(bin, "Agency_StartApplet_X", "X.dll", out free).Assert();
                File.WriteAllText(Path.Combine(bin.TrimEnd('\\'), "Agency_StartApplet_X.dll"), "");
                File.WriteAllText(Path.Combine(bin.TrimEnd('\\'), "Agency_StartApplet_X1.dll.mod"), "");
                // X.dll and X1.dll.mod both count as taken, even the .mod copy, so the next number
                // is 2.
                AgencyConfig.GetIdentityNumberString(bin, "Agency_StartApplet_X", "X.dll", out taken).Assert();
                // Naming X2.dll as the file being replaced pushes the number past it to 3.
                AgencyConfig.GetIdentityNumberString(bin, "Agency_StartApplet_X", "Agency_StartApplet_X2.dll", out replaced).Assert();
                // No Core files exist in the folder, yet 1 is expected; by the test's name, the
                // loaded assemblies take the bare name.
                AgencyConfig.GetIdentityNumberString(bin, "Core", null, out loaded).Assert();
                return "[" + free + "] " + taken + " " + replaced + " " + loaded;
            });

            Assert.Equal("[] 2 3 1", seen);
        }

        [Fact]
        public void A_writer_holds_the_personalization_file_until_it_saves()
        {
            string seen = m_Site.Run(() =>
            {
                WriteProbe();
                XmlDocument doc = AgencyConfig.OpenDocToWrite();
                string other = null;
                var writer = new Thread(() =>
                {
                    XmlDocument second = AgencyConfig.OpenDocToWrite();
                    other = second == null ? "none" : second.DocumentElement.GetAttribute("mark");
                    AgencyConfig.ReleaseFileLock();
                });
                writer.Start();
                // Join(500) returns false while the second thread is still blocked in
                // OpenDocToWrite. The negation makes True mean it waited.
                bool waited = !writer.Join(500);
                // A reader is not blocked by the held writer. It sees the file as last written,
                // without the mark, so the value is empty.
                string read = AgencyConfig.OpenDocToRead().DocumentElement.GetAttribute("mark");
                doc.DocumentElement.SetAttribute("mark", "saved");
                // Saving lets the waiting writer go on. It then reads the mark saved here, which
                // is why other is expected to be saved.
                AgencyConfig.SaveDocument(doc);
                writer.Join();
                AgencyConfig.ReleaseFileLock();
                return waited + " [" + read + "] " + other;
            });

            Assert.Equal("True [] saved", seen);
        }

        [Fact]
        public void A_deletable_assembly_is_deleted_and_not_recorded_as_locked()
        {
            string seen = m_Site.Run(() =>
            {
                WriteProbe();
                string file = Path.Combine(AgencyConfig.PhysicalSourceFilePath, "bin", "Agency_StartApplet_Old.dll");
                File.WriteAllText(file, "");
                // The file is deletable, so it is expected to be gone and no ASSEMBLY element to
                // be written anywhere in the document.
                AgencyConfig.AddLockedAssembly("Agency_StartApplet_Old.dll", null).Assert();
                return File.Exists(file) + " " + AgencyConfig.OpenDocToRead().SelectNodes("//ASSEMBLY").Count;
            });

            Assert.Equal("False 0", seen);
        }
    }
}
