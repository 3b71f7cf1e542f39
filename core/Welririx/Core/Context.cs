using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.Core
{
    /// <summary>
    /// What a method set is created and called in: its instance id, its moniker (the full name of its type),
    /// the user, and whether it keeps state between requests. The instance made for an id is kept for the
    /// rest of the request, so that every call on that id in the request reaches the same object.
    /// </summary>
    public class Context
    {
        private const string CacheKey = "Welririx.Core.Context.InstanceCache";
        private readonly string m_MonikerName;
        private Moniker m_Moniker;

        public Context(string id, string moniker, IAccessUser user)
        {
            InstanceId = id;
            m_MonikerName = moniker;
            CurrentUser = user;
            HasState = true;
        }

        public string InstanceId { get; set; }

        /// <summary>False for a call that neither restores nor saves the instance's state.</summary>
        public bool HasState { get; set; }

        public IAccessUser CurrentUser { get; private set; }

        /// <summary>The method set that this context created or found.</summary>
        public MethodSet Instance { get; internal set; }

        /// <summary>The moniker of the instance: its entry in the monikers file, else one made from the name.</summary>
        public Moniker Moniker
        {
            get
            {
                if (m_Moniker == null && !string.IsNullOrEmpty(m_MonikerName))
                {
                    try { ServerApplication.GetMoniker(m_MonikerName, true, out m_Moniker); }
                    catch (Exception) { }
                    if (m_Moniker == null)
                        m_Moniker = new Moniker(m_MonikerName, Moniker.GetCompName(m_MonikerName), string.Empty, new Hashtable(StringComparer.OrdinalIgnoreCase));
                }
                return m_Moniker;
            }
        }

        internal string MonikerName
        {
            get { return m_MonikerName; }
        }

        private static Dictionary<string, MethodSet> RequestCache(bool create)
        {
            HttpContext http = HttpContext.Current;
            if (http == null) return null;
            var cache = http.Items[CacheKey] as Dictionary<string, MethodSet>;
            if (cache == null && create) http.Items[CacheKey] = cache = new Dictionary<string, MethodSet>();
            return cache;
        }

        /// <summary>Keeps the method set under its instance id for the rest of the request.</summary>
        public virtual Result AddToInstanceCache(MethodSet methodSet)
        {
            Dictionary<string, MethodSet> cache = RequestCache(true);
            string id = methodSet.Context == null ? null : methodSet.Context.InstanceId;
            if (cache == null || string.IsNullOrEmpty(id)) return Result.NoDataFound;
            cache[id] = methodSet;
            return Result.Success;
        }

        /// <summary>The method set kept for the id in this request; NoDataFound (and null) when there is none.</summary>
        public virtual Result CheckInstanceCache(string instanceIdentifier, out MethodSet methodSet)
        {
            methodSet = null;
            Dictionary<string, MethodSet> cache = RequestCache(false);
            if (cache == null || instanceIdentifier == null || !cache.TryGetValue(instanceIdentifier, out methodSet))
                return Result.NoDataFound;
            return Result.Success;
        }

        /// <summary>Takes on a kept method set: it is this context's instance, and this context becomes its context.</summary>
        public virtual void SetCachedInstance(MethodSet methodSet)
        {
            Instance = methodSet;
            methodSet.Context = this;
        }
    }
}
