/*
 * Typed list of ScriptFileReference items. The string overloads turn an element key into a file
 * name through ScriptSourceLocator.Path, so an unknown key throws there and nothing is added.
 */
using System.Collections;


namespace Welririx.UI.Web.Controls
{
	public class ScriptFileCollection : CollectionBase
	{
		public void Add (ScriptFileReference item)
		{
			this.List.Add(item);
		}


        public void Add(string ElementName)
        {
            // Uses namespace "h", the same default ScriptFileReference gives itself.
            this.List.Add(new ScriptFileReference(ScriptSourceLocator.Path(ElementName), "h"));
        }

        public void Add(string ElementName, string nspace)
        {
            this.List.Add(new ScriptFileReference(ScriptSourceLocator.Path(ElementName), nspace));
        }

		public void Remove (ScriptFileReference item)
		{
			this.List.Remove(item);
		}

		public ScriptFileReference this [int i]
		{
			get { return this.List[i] as ScriptFileReference; }
			set { this.List[i] = value; }
		}
	}
}
