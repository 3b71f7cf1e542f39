using System.Collections.Generic;
using Welririx.Core.Business;

namespace Welririx.Core.Attachments
{
    /// <summary>A catalog of attachments: the folder of its files (URIPath; their thumbnails in its Thumbnails folder), the URL of the thumbnails, and its provider.</summary>
    public interface IAttachmentsCatalog : IComponent
    {
        int AttachmentsCatalogKey { get; }
        string CatalogID { get; }
        /// <summary>"Fileserver Provider" for files kept by the application, else the name of a document provider.</summary>
        string Provider { get; }
        string URIPath { get; }
        /// <summary>The URL path below the site (no leading slash) that serves the thumbnails.</summary>
        string ThumbnailPath { get; }
    }

    /// <summary>The catalogs, and which of them a document management system (EDMS) keeps.</summary>
    public interface IAttachmentsCatalogCollection : IComponentCollection
    {
        IList<string> GetEDMSProviderNames();
        IList<string> GetEDMSCatalogNames();
        IList<string> GetUserViewableEDMSProviderNames();
    }

    /// <summary>One attached file of a catalog.</summary>
    public interface IAttachment : IComponent
    {
        int AttachmentKey { get; }
        /// <summary>The file's name in its catalog.</summary>
        string AttachmentID { get; }
        string Description { get; }
        /// <summary>The staged file of a document on its way to a document management system, else empty.</summary>
        string EDMSFilename { get; }
        string ThumbFile { get; set; }
        /// <summary>The business object the attachment was reached through.</summary>
        IComponent BusinessObject { get; }
        IAttachmentsCatalog Catalog { get; }
    }

    /// <summary>The link of a business object to an attachment.</summary>
    public interface IAttachmentLink : IComponent
    {
        IAttachment Attachment { get; }
        Result DeleteAttachmentLink();
    }

    /// <summary>A business object's links to its attachments.</summary>
    public interface IAttachmentLinkCollection : IComponentCollection
    {
        void RemoveAt(int index);
    }
}
