using System;
using System.Web;
using System.Web.UI;


namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Summary description for CmdDownloadAttachment.
	/// </summary>
	/// <filepath>Display\ClientControls\code\Utilities\Controls\CmdDownloadAttachment.cs</filepath>
	public class CmdDownloadAttachment : Command, IQuickStringCommand
	{
		// properties
		private string filename;
		private byte[] data = null;
		private string contentType;
		private bool showOpenSaveDialog = false;
		public string FileName
		{
			get{ return filename; }
			set{ filename = value; }
		}
		public string ContentType
		{
			get{ return contentType; }
			set{ contentType = value; }
		}
		public byte[] Data
		{
			get{ return data; }
			set{ data = value; }
		}
		public bool ShowOpenSaveDialog
		{
			get{ return showOpenSaveDialog; }
			set{ showOpenSaveDialog = value; }
		}

		private int height = 600;
		public int Height
		{
			get{ return height; }
			set{ height = value; }
		}
		private int width = 800;
		public int Width
		{
			get{ return width; }
			set{ width = value; }
		}
		public CmdDownloadAttachment()
		{
		}


		public string Script
		{
			get
			{
				// GUID = Global Unique Identifier.  It is a 128-bit integer number
				// used to identify a resource, in this case for a given
				// session.  No two GUID will be the same.
				string file = HttpContext.Current.Request.ApplicationPath + "/Core/DownloadAttachment/Download.aspx";

				// store attachment in Session, because attachment is
				// downloaded via a seperate html page that doesn't have
				// direct access to the attachment.  It uses the Session to
				// retrieve the attachment.
				string key = System.Guid.NewGuid().ToString();
				HttpContext.Current.Session[key] = data;
				// Content type and file name are URL-escaped, and a null becomes an empty
				// parameter. The key is a GUID and needs no escaping.
				string urlString = string.Format("{0}?contentType={1}&sessionKey={2}&showOpenDialog={3}&fileName={4}",
					file, Uri.EscapeDataString(contentType ?? string.Empty), key, showOpenSaveDialog, Uri.EscapeDataString(filename ?? string.Empty));
				// With the dialog option, the hidden download frame is navigated. Otherwise the
				// URL opens in an iframe browser sized by Width and Height, 800 by 600 by default.
				if(showOpenSaveDialog)
				{
					// to get the Open/Save dialog box, redirect the downloadFrame
					// to the urlString
					return string.Format(
						"instance.frames.downloadFrame.location.href = '{0}';", JSUtils.EscapeString(urlString));
				}
				// Default to use UI Width and Height provided
				CmdOpenIFrameBrowser saveBrowser = new CmdOpenIFrameBrowser(urlString, width, height);
				return saveBrowser.Script;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine(this.Script);
		}
	}
}
