using System.Collections;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// ScriptFieldCollection class
	/// </summary>
	public class ScriptFieldCollection : CollectionBase
	{
		/// <summary>
		/// Add
		/// </summary>
		/// <param name="item"></param>
		public void Add(FieldReference item) 
		{
			// Only accepts FieldReference, so the list stays typed.
			List.Add(item);
		}

		/// <summary>
		/// Remove
		/// </summary>
		/// <param name="item"></param>
		public void Remove(FieldReference item)
		{
			List.Remove(item);
		}

		/// <summary>
		/// this
		/// </summary>
		public FieldReference this[int i] 
		{
			get { return List[i] as FieldReference; }
			// The setter cast throws when the value is not a FieldReference.
			set { List[i] = (FieldReference) value; }
		}
	}
}
