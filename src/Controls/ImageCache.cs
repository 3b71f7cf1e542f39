using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// ImageCache is used to store and retrieve images that have been dynamically generated
	/// </summary>
	public class ImageCache
	{
		/// <summary>
		/// The query string key that SendCachedImage reads back.
		/// </summary>
		const string CACHEIMAGEQUERYSTRINGNAME = "n";
		const string CACHEASPXPAGE = "/CachedImageRequest.aspx";
		private static int RandomSeed;

		#region Constructor(s)
		/// <summary>
		/// Constructor which cannot be invoked
		/// </summary>
		private ImageCache()
		{
		}
		#endregion


		/// <summary>
		/// Saves the Bitmap in the session and returns the URL to retrieve the image
		/// </summary>
		/// <param name="thePage"></param>
		/// <param name="image"></param>
		/// <returns></returns>
		public static string SaveImage(Page thePage, Bitmap image)
		{
			// The seed grows on every call, so two calls in the same tick still get different
			// random suffixes. The static counter is shared without locking.
			RandomSeed += DateTime.Now.Millisecond;
			Random RandomObject = new Random(RandomSeed);
			// The key is the current tick count followed by a five-digit number between 10000 and
			// 99999.
			string strCacheName = DateTime.Now.Ticks.ToString() + RandomObject.Next(10000, 99999).ToString();

			// The bitmap stays in session state until the session ends, since nothing here removes
			// it.
			thePage.Session[strCacheName] = image;

			return GetCachedImageURL(thePage, strCacheName);
		}


		public static string GetCachedImageURL(Page thePage, string CacheName)
		{
			return thePage.Request.ApplicationPath.TrimEnd('/') + CACHEASPXPAGE + "?" + CACHEIMAGEQUERYSTRINGNAME + "=" + CacheName;
		}


		/// <summary>
		/// Sends the cached image to the Response stream
		/// </summary>
		/// <param name="thePage"></param>
		public static void SendCachedImage(Page thePage)
		{
			// Get the key (name) from the query string
			string strCacheName = thePage.Request.QueryString[CACHEIMAGEQUERYSTRINGNAME];

			thePage.Response.ContentType = "image/jpeg";

			// Check if we have valid object in the cache
			Bitmap theBitmap = thePage.Session[strCacheName] as Bitmap;
			// An unknown or expired key gets an empty response.
			if (theBitmap != null)
			{
				// Stream the bitmap object to the client as a jpeg image
				theBitmap.Save(thePage.Response.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
		}
	}
}
