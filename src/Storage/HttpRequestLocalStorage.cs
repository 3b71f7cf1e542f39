/*
 * Keeps per-request values in HttpContext.Current.Items under StorageKeys entries, so each value
 * lives only as long as the current HTTP request. RequestStart gives a fresh applet cache and a
 * zero call count, and RequestEnd removes the entries. All members need a current HttpContext;
 * without one, access throws NullReferenceException.
 */
using System.Web;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace Welririx.UI.Web.Storage
{
    internal class HttpRequestLocalStorage : IRequestStorage
    {
        public HttpRequestLocalStorage()
        {
        }

        public System.Collections.Hashtable ControlValues
        {
            get
            {
                // The as cast yields null when the entry is absent or holds another type.
                return HttpContext.Current.Items[StorageKeys.ControlValues] as System.Collections.Hashtable;
            }
            set
            {
                HttpContext.Current.Items[StorageKeys.ControlValues] = value;
            }
        }

        public System.Collections.Generic.Dictionary<string, Applet> AppletCache
        {
            get
            {
                return HttpContext.Current.Items[StorageKeys.AppletCache] as System.Collections.Generic.Dictionary<string, Applet>;
            }
            set
            {
                HttpContext.Current.Items[StorageKeys.AppletCache] = value;
            }
        }

        public string EventApplet
        {
            get
            {
                // A missing entry reads as null; a non-string value makes the cast throw.
                return (string)HttpContext.Current.Items[StorageKeys.EventApplet];
            }
            set
            {
                HttpContext.Current.Items[StorageKeys.EventApplet] = value;
            }
        }

        public int EventAppletCalls
        {
            get
            {
                // An absent entry, for example after RequestEnd, reads as 0.
                if (HttpContext.Current.Items[StorageKeys.EventAppletCalls] != null)
                {
                    return (int)HttpContext.Current.Items[StorageKeys.EventAppletCalls];
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                HttpContext.Current.Items[StorageKeys.EventAppletCalls] = value;
            }
        }

        public string ViewId
        {
            get
            {
                return (string)HttpContext.Current.Items[StorageKeys.ViewId];
            }
            set
            {
                HttpContext.Current.Items[StorageKeys.ViewId] = value;
            }
        }

        public System.Collections.Specialized.StringCollection ToWindowCallers
        {
            get
            {
                return (System.Collections.Specialized.StringCollection)HttpContext.Current.Items[StorageKeys.ToWindowCallers];
            }
            set
            {
                HttpContext.Current.Items[StorageKeys.ToWindowCallers] = value;
            }
        }

        /// <summary>
        /// Nothing to prepare here, since Items is a separate dictionary for each request.
        /// </summary>
        public void ApplicationStart()
        {
        }

        public void ApplicationEnd()
        {
        }

        public void RequestStart()
        {
            AppletCache = new Dictionary<string, Applet>();
            EventAppletCalls = 0;
        }

        public void RequestEnd()
        {
            if (ControlValues != null)
            {
                HttpContext.Current.Items.Remove(StorageKeys.ControlValues);
            }
            if (AppletCache != null)
            {
                HttpContext.Current.Items.Remove(StorageKeys.AppletCache);
            }
            if (EventApplet != null)
            {
                HttpContext.Current.Items.Remove(StorageKeys.EventApplet);
            }
            if (ToWindowCallers != null)
            {
                HttpContext.Current.Items.Remove(StorageKeys.ToWindowCallers);
            }
            // The counter entry is removed without a check; the getter then reports 0.
            HttpContext.Current.Items.Remove(StorageKeys.EventAppletCalls);
        }
    }
}
