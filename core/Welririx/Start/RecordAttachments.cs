using Welririx.Core;
using Welririx.Core.Attachments;

namespace Welririx.Start
{
    public partial class Record
    {
        /// <summary>The record's attachments (its rows of START.RECORDATTACHMENT), loaded when first read.</summary>
        public RecordAttachments Attachments
        {
            get
            {
                var links = Children.GetByID("Attachments") as RecordAttachments;
                if (links == null)
                {
                    links = (RecordAttachments)ServerApplication.NewComponent(typeof(RecordAttachments).FullName, UserInfo, GetProvider());
                    links.Parent = this;
                    Children.Add(links, "Attachments");
                    if (!IsNullRec) links.Load();
                }
                return links;
            }
        }
    }

    /// <summary>A record's links to its attachments.</summary>
    public class RecordAttachments : AttachmentLinkCollection
    {
    }

    /// <summary>A link of a record to an attachment.</summary>
    public class RecordAttachmentLink : AttachmentLink
    {
    }
}
