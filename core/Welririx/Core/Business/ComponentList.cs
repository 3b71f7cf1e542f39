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
    [Serializable]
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

        public Result Add(Component component, string id) { return Add(id, (IComponent)component); }
        public Result Add(IComponent component, string id) { return Add(id, component); }

        public Result Add(string id, IComponent component)
        {
            if (string.IsNullOrEmpty(id)) return new Result(this, 2050, ResultSeverity.Error, "A component needs an id in the list.");
            if (m_Items.Contains(id)) return new Result(this, 2051, ResultSeverity.Error, "The list already holds a component " + id + ".");
            m_Items.Add(id, component);
            return Result.Success;
        }

        /// <summary>Creates a component of the moniker for the list's user and adds it under the id.</summary>
        public Result Add(string moniker, string id)
        {
            IComponent component = ServerApplication.NewComponent(moniker, m_User);
            if (component == null) return new Result(this, 2052, ResultSeverity.Error, "No component " + moniker + ".");
            return Add(id, component);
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
