using System;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using Welririx.Core.ConfigurationNew;

namespace Welririx.UI.Web.Controls
{
    [Serializable()]
    public class ToDoListUserConfig : MyWelririxItemUserConfig
    {
        private StringDictionary m_Parameters;

        public ToDoListUserConfig(Welririx.Core.ConfigurationNew.Derived.Dashboard.TodoListConfigElement toDoListConfig)
        {
            InitializeFromGlobal(toDoListConfig);
            m_Parameters = new StringDictionary();
        }

		protected override void CopyCloneProps(MyWelririxItemUserConfig clone)
		{
			// The cast selects the private overload below instead of this method calling itself.
			CopyCloneProps(clone as ToDoListUserConfig);
		}

		private void CopyCloneProps(ToDoListUserConfig clone)
		{
            // A fresh dictionary keeps the clone's parameters independent of the original; Add
            // cannot hit a duplicate because the source keys are already unique.
            clone.m_Parameters = new StringDictionary();
			foreach (DictionaryEntry entry in this.m_Parameters)
			{
				clone.m_Parameters.Add((string)entry.Key, (string)entry.Value);
			}
		}

        public ToDoListUserConfig(XmlElement element)
        {
            InitializeFromXml(element);
            m_Parameters = new StringDictionary();
            // Indexer assignment means a repeated name keeps its last value instead of throwing,
            // unlike the gauge's CTRLPARAM reading; PARAM elements at any depth are found.
            foreach(XmlElement param in element.GetElementsByTagName("PARAM"))
            {
                m_Parameters[param.GetAttribute("name")] = param.GetAttribute("value");
            }
        }

		public Welririx.Core.ConfigurationNew.Derived.Dashboard.TodoListConfigElement ToDoListGlobalConfig
        {
            get { return this.GlobalConfig as Welririx.Core.ConfigurationNew.Derived.Dashboard.TodoListConfigElement; }
        }

        public override void ToXml(XmlDocument doc, XmlElement parent)
        {
            XmlElement display = doc.CreateElement("TODOLIST");
            parent.AppendChild(display);
            AddAttributesToXml(display);

            XmlElement paramNode;
            // StringDictionary returns keys lower-cased, so parameter names are written in lower
            // case.
            foreach(DictionaryEntry entry in m_Parameters)
            {
                paramNode = doc.CreateElement("PARAM");
                display.AppendChild(paramNode);
                paramNode.SetAttribute("name", entry.Key as string);
                paramNode.SetAttribute("value", entry.Value as string);
            }
        }
	}
}
