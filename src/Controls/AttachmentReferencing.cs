/*
 * Keeps a per-applet map in session state from generated Guid ids to attachment URI references, so
 * a view can refer to attachments by id instead of by URI. The constructor loads the map from
 * session, keyed by ParentAppletId together with a fixed key. Set reuses the id of an entry with
 * the same URI, or adds a new entry and writes the whole map back to session. Get resolves an id
 * back to its reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.IO;

namespace Welririx.UI.Web.Controls
{
	public class CmdAttachmentItem
	{
		public int AttachmentKey { get; set; }
		public int CatalogKey { get; set; }
		public string ThumbnailUrl { get; set; }
		public string Filename { get; set; }
		public string Description { get; set; }
		public bool IsGraphic { get; set; }
		public string Moniker { get; set; }
		public bool ShowDeleteCommand { get; set; }
	}

	public class CmdEDMSTempAttachmentItem
	{
        public string ThumbnailUrl { get; set; }
        public string Url { get; set; }
		public bool IsGraphic { get; set; }
	}

	/// <summary>
	/// Temporarily collects and parameterizes native attachments (model) (non-EDM) to be referenced
	/// within a set of native attachment applets (view). This object is instantiated and utilized
	/// by anything (e.g. views, millbases, databases, etc) acting as a container for native attachments.
	/// </summary>
	public class CmdAttachmentsIdToUriMap
	{
		private const string IdToUrlMapSessionKey = "CmdAddAttachments_IdToUriMap";
		private IDictionary<Guid, AttachmentUriReference> _map;

		public string ParentAppletId { get; private set; }

		public CmdAttachmentsIdToUriMap(string parentAppletId)
		{
			// A null, empty or whitespace-only id is rejected because the id scopes the session
			// storage.
			if (string.IsNullOrEmpty((parentAppletId ?? "").Trim()))
			{
				throw new ArgumentNullException("parentAppletId");
			}

			ParentAppletId = parentAppletId;
			RefreshMap();
		}

		private void RefreshMap()
		{
			_map = GetMap();
		}

		private IDictionary<Guid, AttachmentUriReference> GetMap()
		{
			var map = SessionUtils.GetSessionValue<IDictionary<Guid, AttachmentUriReference>>(ParentAppletId, IdToUrlMapSessionKey);
			// When nothing is stored yet, an empty map is used; it is written to session only once
			// Set adds an entry.
			map = map ?? new Dictionary<Guid, AttachmentUriReference>();

			return map;
		}

		private void Save(IDictionary<Guid, AttachmentUriReference> map)
		{
			map = map ?? new Dictionary<Guid, AttachmentUriReference>();
			SessionUtils.SetSessionValue(ParentAppletId, IdToUrlMapSessionKey, map);
		}

		private bool IsExist(string uri)
		{
			return Find(uri) != Guid.Empty;
		}

		private Guid Find(string uri)
		{
		    // Matching ignores case, so "A.PDF" and "a.pdf" are the same entry. When nothing
		    // matches, the default pair's Key is Guid.Empty; more than one match makes
		    // SingleOrDefault throw.
		    return _map.SingleOrDefault(m => string.Compare(m.Value.Uri, uri, StringComparison.OrdinalIgnoreCase) == 0).Key;
		}

		public Guid Set(AttachmentUriReference reference)
		{
			var key = Find(reference.Uri);

			// For a URI already present, the stored id is returned and session is not rewritten.
			if ( key == Guid.Empty )
			{
                key = Guid.NewGuid();
                _map.Add(key, reference);
                Save(_map);
            }

			return key;
		}

		public AttachmentUriReference Get(Guid id)
		{
			// An unknown id throws KeyNotFoundException.
			return _map[id];
		}
	}

	/// <summary>
	/// Instances are stored in session through the map.
	/// </summary>
	[Serializable]
	public class AttachmentUriReference
	{
		public string Uri { get; set; }
		public string DisplayName { get; set; }

        public string MimeType { get; set; }

		public AttachmentUriReference(string uri, string displayName, string mimeType)
		{
			Uri = uri;
		    MimeType = mimeType;
			// With a blank display name, the name falls back to the URI's file name, so
			// "docs/report.pdf" gives "report.pdf".
			DisplayName = !string.IsNullOrWhiteSpace(displayName) ? displayName : Path.GetFileName(uri);
		}
		public AttachmentUriReference() { }
	}
}
