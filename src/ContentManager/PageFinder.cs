/*
 * Finds the content pages for an applet moniker and the URL root they live under. The applet's
 * "GetContentLayoutColl" event proc runs through VisualApplet.CallEventProc with a stateless
 * VisualContext, and the collection is read back from the first slot of the argument array. Only a
 * non-empty collection leads on to ServerApplication.GetMoniker and the rootPath build. Failures
 * come back as halting Results, and out values already set stay set.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Events;


namespace Welririx.UI.Web.ContentManager
{
	public class PageFinder
	{
		private PageFinder()
		{
		}

		/// <summary>
		/// Same lookup for callers that do not need rootPath; the root path is still computed and
		/// then dropped.
		/// </summary>
		public static Result ReturnPagesForMoniker(IWelririxPage page, string moniker, out BusObjPageCollection pageColl)
		{
			String  rootPath = null;
			return ReturnPagesForMoniker( page, moniker, out rootPath, out pageColl );
		}


		public static Result ReturnPagesForMoniker( IWelririxPage page, string moniker, out string rootPath, out BusObjPageCollection pageColl )
		{
			pageColl = null;
			rootPath = null;
			Result result = Result.Success;
			if(moniker==null)
				return new Result(44018,ResultSeverity.Halt, "Invalid page request for null applet moniker");
			#region CallEventProc comment
			// every eventproc needs a parameters array, the first parameter represents the out value
			// of the called eventproc
			#endregion
			object[] pageArgs = new object[] {pageColl};
			Hashtable localsTable = new Hashtable();
			result = VisualApplet.CallEventProc( new VisualContext(null, page, localsTable, null, moniker, null, null)
				{
					HasState = false
				}, 
				"GetContentLayoutColl", 
				(EventDelegate)null, 
				pageArgs );

			if( result.IsSuccess )
			{
				// A slot holding anything other than a BusObjPageCollection reads as null here and
				// is reported as code 44019.
				pageColl = pageArgs[0] as BusObjPageCollection;
				if( pageColl != null && pageColl.Count > 0)
				{
					Moniker mon;
					String appPath;
					// Trimming the trailing slash keeps each join to a single slash: an
					// application path of "/" becomes "" and yields rootPath "/", while "/site"
					// with PagePath "shop" yields "/site/shop/" when a deep-path flag is set.
					appPath = HttpContext.Current.Request.ApplicationPath.TrimEnd('/');
					result = ServerApplication.GetMoniker(moniker, true, out mon );
					if( result.IsSuccess )
					{
						if ( mon != null)
						{
							if ( ServerApplication.DeepPath || ServerApplication.IsPagePathDeep)
								rootPath = appPath + "/" + mon.PagePath + "/";
							else
								rootPath = appPath + "/";
						}
						else
							result = new Result(44018,ResultSeverity.Halt, "Null moniker or moniker path returned for applet moniker" + moniker);
					}
				}
				else
					result = new Result(44019,ResultSeverity.Halt, "Null or empty business page object collection was returned from content layout call.  moniker = " + moniker);
			}
			return result;
		}
	} 
}
