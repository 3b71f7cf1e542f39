using System.Drawing.Imaging;

namespace Welririx.Core.Attachments
{
    /// <summary>What the attachments control posts about itself: its applet, the parent's moniker, key and key type, its bind and thumbnail format.</summary>
    public class AttachmentInfo
    {
        public string AppID { get; set; }
        public string Moniker { get; set; }
        public object MainKey { get; set; }
        public string ID { get; set; }
        public string ImageType { get; set; }
        public string KeyType { get; set; }
        public string Bind { get; set; }
        public ImageFormat FormatType { get; set; }
    }
}
