using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Business;

namespace Welririx.Core.Attachments
{
    /// <summary>A catalog: a row of Core.ATTACHMENTSCATALOG.</summary>
    public class AttachmentsCatalog : Component, IAttachmentsCatalog
    {
        public int AttachmentsCatalogKey { get { return Convert.ToInt32(PrimaryKey ?? 0); } }
        public string CatalogID { get { return Value("CATALOGID") as string; } }
        public string Provider { get { return Value("PROVIDER") as string; } }
        public string URIPath { get { return Value("URIPATH") as string; } }
        public string ThumbnailPath { get { return Value("THUMBNAILPATH") as string; } }
    }

    /// <summary>
    /// All catalogs. A catalog whose provider is a document provider of type EDMS (Config/DocumentProviders.config)
    /// is kept by that document management system.
    /// </summary>
    public class AttachmentsCatalogCollection : ComponentCollection, IAttachmentsCatalogCollection
    {
        /// <summary>The document providers of type EDMS.</summary>
        public IList<string> GetEDMSProviderNames()
        {
            return ServerApplication.DocumentProviders.Config.List.DocumentProviders.Where(p => p.Type == "EDMS").Select(p => p.Name).ToList();
        }

        private IEnumerable<IAttachmentsCatalog> EDMSCatalogs()
        {
            if (!IsLoaded) Load().Assert();
            IList<string> providers = GetEDMSProviderNames();
            return this.Cast<IAttachmentsCatalog>().Where(c => providers.Contains(c.Provider));
        }

        public IList<string> GetEDMSCatalogNames()
        {
            return EDMSCatalogs().Select(c => c.CatalogID).ToList();
        }

        /// <summary>The providers of the EDMS catalogs whose attachments the user may view.</summary>
        public IList<string> GetUserViewableEDMSProviderNames()
        {
            return EDMSCatalogs().Where(c => UserInfo.HaveAccRight("Resource/Attachments Catalog/" + c.CatalogID + "/View Attachment", null))
                .Select(c => c.Provider).Distinct().ToList();
        }
    }
}
