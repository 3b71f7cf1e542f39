/*
 * Typed list of ScriptArrayReference items on CollectionBase; the indexer getter uses as, so an
 * item of another type reads back as null.
 */
using System.Collections;

namespace Welririx.UI.Web.Controls
{
	public class ScriptArrayCollection : CollectionBase
	{

		public void Add (ScriptArrayReference item)
		{
			this.List.Add(item);
		}

		public void Remove (ScriptArrayReference item)
		{
			this.List.Remove(item);
		}

		public ScriptArrayReference this [int i]
		{
			get { return this.List[i] as ScriptArrayReference; }
			set { this.List[i] = value; }
		}
}
}
