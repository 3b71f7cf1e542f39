/*
 * Binds one server-session context to the current HTTP request. Enter builds the context from a
 * request envelope and stores it in HttpContext.Items, Current returns it, and Exit removes it and
 * returns the response's envelope. The constructor also finds or creates the ServerSession in
 * ASP.NET session state under a fixed key. It checks again under a shared lock before creating
 * one. Enter and Exit must be paired within a request: entering twice, or exiting without
 * entering, throws.
 */
using System;
using System.Web;

namespace Welririx.ServerControls.Ajax
{
	/// <summary>
	/// Summary description for ServerSessionContext.
	/// </summary>
	public class ServerSessionContext
	{
		/// <summary>
		/// Throws when there is no current HttpContext, which means the code is running outside an
		/// ASP.NET request.
		/// </summary>
		private ServerSessionContext(SessionEnvelope requestEnvelope)
		{
			if(HttpContext.Current == null)
			{
				throw new System.ApplicationException("ServerSession only supports ASP.NET applications. An attempt was made to use ServerSession outside of an ASP.NET application.");
			}
			_session = ((ServerSession)HttpContext.Current.Session[HTTP_SESSION_SERVER_SESSION_KEY]);
			
			if(_session == null)
			{
				// Checks the session again under the lock, so a request that lost the race uses
				// the object already stored instead of replacing it.
				lock(_sync)
				{
					_session = (ServerSession)HttpContext.Current.Session[HTTP_SESSION_SERVER_SESSION_KEY];
					if(HttpContext.Current.Session[HTTP_SESSION_SERVER_SESSION_KEY] == null)
					{
						_session = new ServerSession();
						HttpContext.Current.Session[HTTP_SESSION_SERVER_SESSION_KEY] = _session;
					}
				}
			}
			
			_request = new ServerSessionRequest(requestEnvelope);
			_response = new ServerSessionResponse();

			ServerSession session = ((ServerSession)HttpContext.Current.Session[HTTP_SESSION_SERVER_SESSION_KEY]);
			if(session == null)
			{
				lock(_sync)
				{
					session = (ServerSession)HttpContext.Current.Session[HTTP_SESSION_SERVER_SESSION_KEY];
					if(session == null)
					{
						session = new ServerSession();
						HttpContext.Current.Session[HTTP_SESSION_SERVER_SESSION_KEY] = session;
					}
				}
			}
		}

		/// <summary>
		/// The context is kept in HttpContext.Items, so it lasts only for the current request.
		/// </summary>
		public static void Enter(SessionEnvelope requestEnvelope)
		{
			if(IsInServerSessionContext)
			{
				throw new ApplicationException("An attempt was made to enter a server session context while the request was already in a server session context.");
			}
			ServerSessionContext serverSessionContext = new ServerSessionContext(requestEnvelope);
			HttpContext.Current.Items[HTTP_CONTEXT_SERVER_SESSION_CONTEXT_KEY] = serverSessionContext;
		}

		/// <summary>
		/// Clears the stored context, then closes the current user's connection, then returns the
		/// envelope held by the response built in the constructor.
		/// </summary>
		public static SessionEnvelope Exit()
		{
			if(!IsInServerSessionContext)
			{
				throw new ApplicationException("No ServerSessionContext exists to exit.");
			}
			ServerSessionContext serverSessionContext = ServerSessionContext.Current;
			HttpContext.Current.Items[HTTP_CONTEXT_SERVER_SESSION_CONTEXT_KEY] = null;
			
			//Close current user's connection.
			if(Core.Security.UserSecurityService.IsCurrentUserAvailable)
			{
				Core.Security.UserSecurityService.CurrentUser.UsersDefaultProvider.CloseConnection();
			}

			return serverSessionContext.Response.SessionEnvelope;
		}
		
		/// <summary>
		/// Returns false both outside ASP.NET and when no context has been entered.
		/// </summary>
		public static bool IsInServerSessionContext
		{
			get
			{
				if(HttpContext.Current == null) return false;
				if(HttpContext.Current.Items[HTTP_CONTEXT_SERVER_SESSION_CONTEXT_KEY] == null) return false;
				return true;
			}
		}

		/// <summary>
		/// Throws instead of returning null when no context is active.
		/// </summary>
		public static ServerSessionContext Current
		{
			get
			{
				if(!IsInServerSessionContext)
				{
					throw new ApplicationException("No ServerSessionContext exists.");
				}
				return (ServerSessionContext)HttpContext.Current.Items[HTTP_CONTEXT_SERVER_SESSION_CONTEXT_KEY];
			}
		}

		private ServerSessionRequest _request;
		public ServerSessionRequest Request
		{
			get {return _request;}
		}

		private ServerSessionResponse _response;
		public ServerSessionResponse Response
		{
			get {return _response;}
		}

		private ServerSession _session;
		public ServerSession Session
		{
			get {return _session;}
		}
		
		/// <summary>
		/// This lock is static, so a single lock orders session creation across all requests in the
		/// process.
		/// </summary>
		private static object _sync = new object();
		private const string HTTP_CONTEXT_SERVER_SESSION_CONTEXT_KEY = "SessionContext";
		private const string HTTP_SESSION_SERVER_SESSION_KEY = "ServerSession";
	}
}
