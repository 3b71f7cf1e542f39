/*
 * Exposes one attachment row's columns as typed properties read from the component's stored
 * values. Catalog turns the catalog's foreign key column into the catalog component. ThumbFile
 * writes back through SetProperty and passes the Result to Assert.
 */
using System;
using Welririx.Core.Business;

namespace Welririx.Core.Attachments
{
    /// <summary>An attachment: a row of Core.ATTACHMENT, its file named by ATTACHMENTID in the folder of its catalog.</summary>
    public class Attachment : Component, IAttachment
    {
        public int AttachmentKey { get { return Convert.ToInt32(PrimaryKey ?? 0); } }
        public string AttachmentID { get { return Value("ATTACHMENTID") as string; } }
        public string Description { get { return Value("DESCRIPTION") as string; } }
        public string EDMSFilename { get { return Value("EDMSFILENAME") as string; } }

        public string ThumbFile
        {
            get { return Value("THUMBFILE") as string; }
            set { SetProperty("THUMBFILE", value).Assert(); }
        }

        /// <summary>
        /// Held only in memory, not in a column; AttachmentLink fills it with the link's parent
        /// when it is first read.
        /// </summary>
        public IComponent BusinessObject { get; set; }

        public IAttachmentsCatalog Catalog { get { return GetProperty("ATTACHMENTSCATALOGKEY") as IAttachmentsCatalog; } }
    }
}
