// Stand-ins for the attachment module's popups that VisualApplet opens: Welririx.Core.Attachments.AttachmentApplet and
// CatalogPopupApplet (AddAttachment), ExistingCatalogsPopupApplet (AddExistingCatalog, ShowCatalogAttachments), which
// answer UpdateAttachmentsAfterPopup with what they were handed, and MissingFileApplet (DisplayMissingFileInfo).
using Welririx.Core;
using Welririx.Stubs.OtherModules;

namespace Welririx.Core.Attachments
{
    public class AttachmentApplet : StandInApplet
    {
        public Result InitView(object[] handed)
        {
            return Open("Attachments", handed, handed);
        }
    }

    public class CatalogPopupApplet : StandInApplet
    {
        public Result InitView(object[] handed)
        {
            return Open("Catalog attachments", handed, handed);
        }
    }

    public class ExistingCatalogsPopupApplet : StandInApplet
    {
        public Result InitView(object[] handed)
        {
            return Open("Existing catalogs", handed, handed);
        }
    }

    public class MissingFileApplet : StandInApplet
    {
        public Result InitView(int attachmentKey)
        {
            return Open("Missing file", null, attachmentKey);
        }
    }
}
