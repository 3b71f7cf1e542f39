using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Welririx.Core.AccessControl;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Components by id, in the order they were added (ids are compared without case). Enumerating it directly
    /// gives DictionaryEntry items; as an IEnumerable&lt;IComponent&gt; it gives the components.
    /// </summary>
    public class ComponentList : IEnumerable<IComponent>
    {
        private readonly OrderedDictionary m_Items = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
        private readonly IAccessUser m_User;

        public ComponentList(IAccessUser user)
        {
            m_User = user;
        }

        public int Count { get { return m_Items.Count; } }

        public IComponent this[string id]
        {
            get { return GetByID(id); }
            set { m_Items[id] = value; }
        }

        public int Add(Component component, string id) { return Add(id, (IComponent)component); }
        public int Add(IComponent component, string id) { return Add(id, component); }

        /// <summary>Adds the component under the id (in place of one already there) and gives its position.</summary>
        public int Add(string id, IComponent component)
        {
            if (id == null) throw new ArgumentNullException("id");
            m_Items[id] = component;
            return m_Items.Keys.Cast<string>().ToList().FindIndex(k => string.Equals(k, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Creates a component of the moniker for the list's user and adds it under the id; -1 when none can be made.</summary>
        public int Add(string moniker, string id)
        {
            IComponent component = ServerApplication.NewComponent(moniker, m_User);
            return component == null ? -1 : Add(id, component);
        }

        public IComponent GetByID(string id)
        {
            return id == null ? null : m_Items[id] as IComponent;
        }

        public T GetById<T>(string id) where T : class
        {
            return GetByID(id) as T;
        }

        public Result RemoveByID(string id)
        {
            if (id == null || !m_Items.Contains(id)) return Result.NoDataFound;
            m_Items.Remove(id);
            return Result.Success;
        }

        /// <summary>Removes the component under the id when it is that component.</summary>
        public Result Remove(IComponent component, string id)
        {
            return GetByID(id) == component ? RemoveByID(id) : Result.NoDataFound;
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator<IComponent> IEnumerable<IComponent>.GetEnumerator()
        {
            return m_Items.Values.Cast<IComponent>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
