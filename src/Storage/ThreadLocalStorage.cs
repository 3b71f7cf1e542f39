/*
 * Keeps the same per-request values in named thread-local data slots, for code running without an
 * HttpContext. Each property reads or writes the slot named after its StorageKeys value, so a
 * value is seen only by the thread that set it. ApplicationStart allocates named slots and
 * ApplicationEnd frees them, while RequestStart and RequestEnd reset the values for the current
 * thread.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Threading;

namespace Welririx.UI.Web.Storage
{
    internal class ThreadLocalStorage : IRequestStorage
    {
        
        public Dictionary<string, Applet> AppletCache
        {
            get
            {
                return GetNamedDataSlot(StorageKeys.AppletCache) as Dictionary<string, Applet>;
            }
            set
            {
                SetNamedDataSlot(StorageKeys.AppletCache, value);
            }
        }


        public StringCollection ToWindowCallers
        {
            get
            {
                return (StringCollection)GetNamedDataSlot(StorageKeys.ToWindowCallers);
            }
            set
            {
                SetNamedDataSlot(StorageKeys.ToWindowCallers, value);
            }
        }

        public System.Collections.Hashtable ControlValues
        {
            get
            {
                return GetNamedDataSlot(StorageKeys.ControlValues) as System.Collections.Hashtable;
            }
            set
            {
                SetNamedDataSlot(StorageKeys.ControlValues, value);
            }
        }

        public string EventApplet
        {
            get
            {
                return (string)GetNamedDataSlot(StorageKeys.EventApplet);
            }
            set
            {
                SetNamedDataSlot(StorageKeys.EventApplet, value);
            }
        }

        public string ViewId
        {
            get
            {
                return (string)GetNamedDataSlot(StorageKeys.ViewId);
            }
            set
            {
                SetNamedDataSlot(StorageKeys.ViewId, value);
            }
        }

        public int EventAppletCalls
        {
            get
            {
                // Unboxing needs a value set earlier on this thread, which RequestStart does by
                // setting 0. A null slot, as after RequestEnd, makes this cast throw.
                return (int)GetNamedDataSlot(StorageKeys.EventAppletCalls);
            }
            set
            {
                SetNamedDataSlot(StorageKeys.EventAppletCalls, value);
            }
        }

        public void ApplicationStart()
        {
            // AllocateNamedDataSlot throws if the name already exists, so this must run once per
            // ApplicationEnd. The ViewId and EventAppletCalls slots are not listed;
            // GetNamedDataSlot creates them on first use.
            Thread.AllocateNamedDataSlot(StorageKeys.AppletCache.ToString());
            Thread.AllocateNamedDataSlot(StorageKeys.ControlValues.ToString());
            Thread.AllocateNamedDataSlot(StorageKeys.EventApplet.ToString());
            Thread.AllocateNamedDataSlot(StorageKeys.ToWindowCallers.ToString());
        }

        public void ApplicationEnd()
        {
            Thread.FreeNamedDataSlot(StorageKeys.ControlValues.ToString());
            Thread.FreeNamedDataSlot(StorageKeys.AppletCache.ToString());
            Thread.FreeNamedDataSlot(StorageKeys.ToWindowCallers.ToString());
            Thread.FreeNamedDataSlot(StorageKeys.EventApplet.ToString());
        }

        public void RequestStart()
        {
            // Threads can serve several requests, so a new empty cache replaces anything a
            // previous request left on this thread.
            AppletCache = new Dictionary<string,Applet>();
            EventAppletCalls = 0;
        }

        public void RequestEnd()
        {
            // Clears every value on this thread so a reused thread starts empty.
            ControlValues = null;
            AppletCache = null;
            EventApplet = null;
            ToWindowCallers = null;
            ViewId = null;
            // Goes around the int property because its setter cannot take null.
            SetNamedDataSlot(StorageKeys.EventAppletCalls, null);
        }

        private void SetNamedDataSlot(StorageKeys key, object val)
        {
            // The slot is looked up by the enum's name string on every access.
            LocalDataStoreSlot dataSlot = Thread.GetNamedDataSlot(key.ToString());
            Thread.SetData(dataSlot, val);
        }

        private object GetNamedDataSlot(StorageKeys key)
        {
            LocalDataStoreSlot dataSlot = Thread.GetNamedDataSlot(key.ToString());
            // Returns null for a slot that was never set on this thread.
            return Thread.GetData(dataSlot);
        }      
    }
}
