using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// A collection class of MenuItem objects to create a popup menu with apctx styled ruleId, moniker, and display text capabilities.
    /// </summary>
    public class MenuCommandCollection : System.Collections.CollectionBase
    {
        #region Member variables
        /// <summary>
        /// Null until UseMenuCommandCache is called; once set it cannot be replaced.
        /// </summary>
        private MenuCommandCache m_MenuCommandCache = null;
        private bool m_Track = false;
        #endregion

        #region IStateManager members
        public bool IsTrackingViewState
        {
            get { return m_Track; }
        }
        /// <summary>
        /// Marks the collection as tracking view state.
        /// </summary>
        public void TrackViewState()
        {
            m_Track = true;
        }


        /// <summary>
        /// Loads previously saved state into the collection.
        /// </summary>
        /// <param name="state">the Object instance to load</param>
        public void LoadViewState(object state)
        {
            // The state must be an IList of MenuCommand; existing items are kept and the loaded
            // ones are appended.
            foreach (MenuCommand cmd in (IList)state)
            {
                InnerList.Add(cmd);
            }
        }

        /// <summary>
        /// Returns the current state which needs to be saved
        /// </summary>
        /// <returns></returns>
        public object SaveViewState()
        {
            // Returns the live inner list, not a copy, so later changes to the collection show up
            // in the saved state.
            return InnerList;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Adds a menu item to the collection
        /// </summary>
        /// <param name="cmd">the MenuCommand object to add</param>
        public void Add(MenuCommand cmd)
        {
            // When a cache is attached, each added command gets its CacheId straight away.
            InnerList.Add(cmd);
            if (m_MenuCommandCache != null)
            {
                m_MenuCommandCache.StoreAndGetId(cmd);
            }
        }
        /// <summary>
        /// Removes a menu item from the collection
        /// </summary>
        /// <param name="cmd">the MenuCommand object to remove</param>
        public void Remove(MenuCommand cmd)
        {
            // Removal does not take the command out of the cache, so its CacheId stays reserved.
            InnerList.Remove(cmd);
        }

        public MenuCommand this[int i]
        {
            get
            {
                return this.InnerList[i] as MenuCommand;
            }
        }
        #endregion

        #region Cache Functions
        public void UseMenuCommandCache(MenuCommandCache cache)
        {
            if (m_MenuCommandCache != null)
            {
                // Only one cache may be attached, since commands already carry ids from the first
                // one.
                throw new ArgumentException("Another cache already in use.");
            }
            m_MenuCommandCache = cache;
            // Commands added before the cache was attached are numbered now, in list order.
            foreach (MenuCommand cmd in InnerList)
            {
                cache.StoreAndGetId(cmd);
            }
        }
        #endregion

        /// <summary>
        /// Expresses this collection as a JSON array.
        /// </summary>
        /// <param name="accessUser">The access user used to determine which commands are visible.</param>
        /// <returns></returns>
        public JSONArray ToJs(IAccessUser accessUser)
        {
            JSONArray oArr = new JSONArray();
            foreach (MenuCommand cmd in this)
            {
                // A ViewAccessId of 0 means no right is needed; otherwise a null user never sees
                // the command.
                if (cmd.ViewAccessId == 0 || (accessUser != null && accessUser.HasAccess(cmd.ViewAccessId)))
                {
                    // Both checks must pass: an empty license is open to all, and a null user gets
                    // no licensed command.
                    if (string.IsNullOrEmpty(cmd.ViewLicense) || (accessUser != null && accessUser.HasLicense(cmd.ViewLicense)))
                    {
                        JSONObject obj = cmd.ToJs();
                        oArr.Add(obj);
                    }
                }
            }

            return oArr;
        }
    }
}
