/*
 * Serves a generated picture and its client-side image map as two requests that share one key.
 * Whichever request arrives first runs Generate once and returns its own half. It parks the other
 * half in a per-session ImageMapManager until the companion request collects it. Parked halves are
 * single-use and are swept once older than ExpirationTime at the end of each render. Exceptions
 * from Generate become a white bitmap carrying the error text.
 */
namespace Welririx.UI.Web.Controls
{
	using System;
	using System.Web.UI;
	using System.Web;
	using System.IO;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Drawing.Drawing2D;
	using System.Data.SqlTypes;
	using System.Collections.Specialized;
	using System.Collections;

	using Welririx.Core;

	/*	This is a generic Image Page generator for use with <img> request handled by a page
		
		Derived Page must implement Generate(out ClientImageMap map, out Image im) abstract method to fill Image with image.
	*/
	
	
	[Serializable]
	public abstract class ImageGenerator : Page
	{
		/// <summary>
		/// Called only when the requested half was not already parked by the companion request.
		/// </summary>
		protected abstract void Generate(out ClientImageMap map, out Image im);

		/// <summary>
		/// Query-string name of the key that pairs an image request with its map request.
		/// </summary>
		public static readonly string mapKeyParamName = "mapname";
		/// <summary>
		/// The presence of this parameter, whatever its value, makes Render write the map markup
		/// instead of PNG bytes.
		/// </summary>
		public static readonly string isMapParamName = "map";
		
		/// <summary>
		/// Filled from the id query parameter before any generation runs.
		/// </summary>
		protected string ChartClientId { get; set; }
		protected override void Render(HtmlTextWriter writer)
		{
			string key = Request.QueryString[ImageGenerator.mapKeyParamName];

			if ( Request.QueryString["id"] != null )
			{
				ChartClientId = Request.QueryString["id"];
			}

			
			// One manager per session, created on first use, so parked halves are only visible to
			// requests from the same session.
			ImageMapManager manager = this.Session[SessionConstants.ImageMapManager] as ImageMapManager;
			if (manager==null)
				this.Session[SessionConstants.ImageMapManager] = manager = new ImageMapManager();

			Image im = null;
			ClientImageMap map = null;
					
            
			if ( Request.QueryString[ImageGenerator.isMapParamName] != null )
			{
				// With no key nothing can be looked up or parked, so both halves are generated and
				// the image is dropped.
				if (key != null)
					map = manager.GetMap( key );
				
				if (map == null)
				{
					TryGenerate(out im, out map);
	
					// Parks the image for the companion request; AddImage ignores a null key.
					if (im != null) manager.AddImage(key, im);

					if (CurrentUser != null)
						CurrentUser.UsersDefaultProvider.CloseConnection();
				}

				// An empty map is still rendered, so the page gets a map element carrying the
				// expected ID.
				if (map == null)
					map = new ClientImageMap();
				
				map.ID = key;
				map.RenderControl(writer);
			}
			else
			{
				if (key!=null)
					im = manager.GetImage(key);

				if (im == null)
				{
					TryGenerate(out im, out map);

					if (map != null)
					{
						map.ID = key;
						manager.AddMap(key, map);
					}
				}

            if (CurrentUser != null)
               CurrentUser.UsersDefaultProvider.CloseConnection();

            // image is not needed anymore, send it to the client
				Response.ContentType = "image/png";

				using (MemoryStream ms = new MemoryStream())
				{
					im.Save(ms, ImageFormat.Png);
					// GetBuffer returns the whole internal array, which can be longer than the
					// data written, so only Length bytes are copied.
					Response.OutputStream.Write(ms.GetBuffer(), 0, (int)ms.Length);
				}
			}	

			// Sweeping after every request bounds how long an uncollected half stays in session
			// memory.
			manager.Expire();
		}

		private void TryGenerate(out Image im, out ClientImageMap map)
		{
			try
			{
				Generate(out map, out im);
			}
			catch(Exception ex)
			{
				// Any exception is turned into an error picture, so the client still receives a
				// PNG and a map.
				GenerateErrorImage(out map, out im, ex);
			}
		}
		
		// use this as a top level exception handler and/or for graceful display in a window frame
		protected void GenerateErrorImage(out ClientImageMap map, out Image im, Exception e)
		{
			map = new ClientImageMap();

			int w, h;
			// h is only read when w is present; a zero in either, for example w=0 and h=150,
			// resets both to 200 by 200.
			if (Request.QueryString["w"] != null)
			{
				w = int.Parse(Request.QueryString["w"]);
				h = int.Parse(Request.QueryString["h"]);
			}
			else
			{
				w = 200;
				h = 200;
			}
			if (w==0 || h==0) { w = 200; h= 200; }
			
			im = new Bitmap( w, h );
			Graphics g = Graphics.FromImage( im );
			
			DrawErrorImage(g, map, e, 0, 0, w, h);
		}
		
		[Obsolete("Use GenerateErrorImage or DrawErrorImage")]
		protected void CreateErrorImage(Result r, int w, int h, out Image im, out ClientImageMap map)
		{
			im = new Bitmap( w, h );
			Graphics g = Graphics.FromImage( im );

			map = new ClientImageMap();

			DrawErrorImage(g, map, r, 0, 0, w, h);
		}

		protected void DrawErrorImage(Graphics g, ClientImageMap map, Exception ex, int x, int y, int w, int h)
		{
			DrawErrorImage(g, map, new Result(0, ResultSeverity.Error, ex), x, y, w, h);
		}

		protected virtual void DrawErrorImage(Graphics g, ClientImageMap map, Result r, int x, int y, int w, int h)
		{
			// Reports the first failed result that r yields; if none failed, r itself is drawn.
			foreach (Result res in r)
			{
				if (res.HasFailed)
				{
					r = res;
					break;
				}
			}

			g.SmoothingMode = SmoothingMode.AntiAlias; 
			
			g.FillRectangle(Brushes.White, x, y, w, h);
					
			// add text results to image if any
			string txt = string.Format("{0} {1}:{2}", r.Severity, r.Code, r.Description);
			RectangleF rect = new RectangleF(x, y, w, h);
			Font font = new Font("Arial", 9, FontStyle.Regular, GraphicsUnit.Pixel);
			// Only whole lines that fit the rectangle are drawn, and cut text ends in an ellipsis
			// at a word boundary.
			StringFormat format = new StringFormat(StringFormatFlags.LineLimit);
			format.Trimming = StringTrimming.EllipsisWord;

			Color color = Color.Black;
			
			// For example, a result built from an exception gives "Error code: 0" and the
			// exception message on the next line.
			txt = string.Format("Error code: {0}\r\n{1}", r.Code, r.Exception == null ? r.Description : r.Exception.Message);

			g.MeasureString(txt, font, rect.Size, format);
			g.DrawString(txt, font, new SolidBrush(color), rect, format);
		}
	}

	[Serializable]
	public class ImageMapManager
	{
		/// <summary>
		/// Static, so a change applies to every session's manager.
		/// </summary>
		public static TimeSpan ExpirationTime = TimeSpan.FromSeconds( 30 );
		

		/// <summary>
		/// m_Times and m_Objects share keys, and each key holds either an image or a map; a later
		/// Add for the same key replaces the object and restarts its clock.
		/// </summary>
		private IDictionary m_Times = new Hashtable(); 
		
		public int Count { get { return m_Times.Count; } }

		private IDictionary m_Objects = new Hashtable();

		public void Expire()
		{
			StringCollection todel = new StringCollection();
			
			// Keys are collected first because removing from a Hashtable while enumerating it
			// throws.
			foreach (DictionaryEntry de in m_Times)
			{
				if (DateTime.Now - (DateTime)de.Value > ExpirationTime)
				{
					todel.Add(de.Key as string);
				}
			}
			
			foreach (string key in todel)
			{
				m_Times.Remove(key);
				m_Objects.Remove(key);
			}
		}
		
		public void AddImage(string key, Image image)
		{
			if (image != null && key != null)
			{
				m_Times[key] = DateTime.Now;
				m_Objects[key] = image;
			}
		}
		
		public void AddMap(string key, ClientImageMap map)
		{
			if (key != null)
			{
				m_Times[key] = DateTime.Now;
				m_Objects[key] = map;
			}
		}
		
		public Image GetImage(string key)
		{
			// The as-cast yields null when the key holds a map, so nothing is removed then.
			Image im = m_Objects[key] as Image;
			if (im != null)
			{
				m_Times.Remove(key);
				m_Objects.Remove(key);
			}

			return im;
		}
		
		// single use - if client decides not to request the image, it will stay in memory anyway for some time
		public ClientImageMap GetMap(string key)
		{
			ClientImageMap m = m_Objects[key] as ClientImageMap;
			if (m != null)
			{
				m_Times.Remove(key);
				m_Objects.Remove(key);
			}

			return m;
		}
	}
}
