/*
 * Per-user object kept in ASP.NET session state. IsFirstRequest is true once constructed, User
 * always reads null and ignores any value assigned to it.
 */
using System.Web;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Welririx.ServerControls.Ajax
{
	public class ServerSession
	{
		private const string HTTP_SESSION_KEY = "ServerSession";
		private bool _isFirstRequest;
		
		internal ServerSession()
		{
			_isFirstRequest = true;
		}

		public bool IsFirstRequest
		{
			get{return _isFirstRequest;}
		}

		public IAccessUser User
		{
			get{return null;}
			set{}
		}
	}
}
