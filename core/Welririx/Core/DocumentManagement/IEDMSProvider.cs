using System.Collections.Generic;

namespace Welririx.Core.DocumentManagement
{
    /// <summary>How the attachments control shows a document: as a picture, as a file, or by its type.</summary>
    public enum DisplayMethods
    {
        Graphic,
        Zipped,
        Automatic
    }

    /// <summary>A document that a document management system found.</summary>
    public class Document
    {
        public string DisplayName { get; set; }
        public string DocumentUri { get; set; }
        public string ThumbnailURI { get; set; }
        public string MimeType { get; set; }
        public DisplayMethods DisplayMethod { get; set; }
    }

    /// <summary>
    /// A document management system (EDMS): a class of an assembly named in Config/DocumentProviders.config, made by
    /// its name with no arguments.
    /// </summary>
    public interface IEDMSProvider
    {
        /// <summary>The documents filed under the values of a search (by default a business object's Moniker and PrimaryKey).</summary>
        IEnumerable<Document> SearchForDocuments(SortedDictionary<string, string> metadata);
    }
}
