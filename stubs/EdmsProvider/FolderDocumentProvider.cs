// Stand-in for an outside document management system (EDMS) and the provider that reaches it: the store is the
// folder EDMS/ of the application, a document is filed in the folder named by the search's values in key order
// (by default EDMS/<Moniker>/<PrimaryKey>/), and its URI is its URL below the application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.Core.DocumentManagement;

namespace Welririx.Stubs.EdmsProvider
{
    public class FolderDocumentProvider : IEDMSProvider
    {
        public IEnumerable<Document> SearchForDocuments(SortedDictionary<string, string> metadata)
        {
            var parts = new List<string> { "EDMS" };
            parts.AddRange(metadata.Values.Where(v => !string.IsNullOrEmpty(v)).Select(FolderName));
            string folder = Path.Combine(ServerApplication.Path, Path.Combine(parts.ToArray()));
            if (!Directory.Exists(folder)) yield break;
            string url = Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl("/" + string.Join("/", parts.Select(Uri.EscapeDataString)));
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                string name = Path.GetFileName(file);
                if (name.EndsWith(".thumb.png", StringComparison.OrdinalIgnoreCase) || name.StartsWith(".")) continue;
                string thumbnail;
                Result r = ImageUtility.CreateThumbnail(folder, name, out thumbnail);
                yield return new Document
                {
                    DisplayName = name,
                    DocumentUri = url + "/" + Uri.EscapeDataString(name),
                    ThumbnailURI = r.IsSuccess ? url + "/" + Uri.EscapeDataString(thumbnail) : string.Empty,
                    MimeType = MimeMapping.GetMimeMapping(name),
                    DisplayMethod = DisplayMethods.Automatic
                };
            }
        }

        /// <summary>A value as one folder name: characters a name can't hold, and a name of dots only, become "_".</summary>
        private static string FolderName(string value)
        {
            string name = string.Concat(value.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return name.Trim('.').Length == 0 ? "_" : name;
        }
    }
}
