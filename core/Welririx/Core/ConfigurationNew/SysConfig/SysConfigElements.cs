using System.Xml;

namespace Welririx.Core.ConfigurationNew.SysConfig
{
    /// <summary>The culture of the system: its name and the date and time patterns the grids and edit boxes write.</summary>
    public class CultureInfoElement : ConfigElement
    {
        public CultureInfoElement(XmlElement element) : base(element) { }

        public string Name { get { return Attr("name") ?? "en-US"; } }
        public string ShortDatePattern { get { return Attr("shortdatepattern") ?? "MM/dd/yyyy"; } }
        public string ShortTimePattern { get { return Attr("shorttimepattern") ?? "hh:mm tt"; } }
    }

    /// <summary>Attachment settings: where documents for a document management system are uploaded first.</summary>
    public class AttachmentsElement : ConfigElement
    {
        public AttachmentsElement(XmlElement element) : base(element) { }

        public string TemporaryEDMSUploadUrl { get { return Attr("temporaryedmsuploadurl"); } }
    }
}
