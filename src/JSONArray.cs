/*
 * Keeps JSONObject and JSONValue items in insertion order and renders them as a bracketed,
 * comma-separated list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welririx.UI.Web
{
	public class JSONArray
	{
		List<object> _list = new List<object>();

        public int Count
        {
            get {
                return _list.Count;
            }
        }

		public void Add(JSONObject attributes)
		{
			_list.Add(attributes);
		}
		public void Add(JSONValue value)
		{
			_list.Add(value);
		}

		/// <summary>
		/// Each item renders through its own ToString; an empty array gives [].
		/// </summary>
		public override string ToString()
		{
			List<string> list = new List<string>();

			foreach (object obj in _list)
			{
				list.Add(obj.ToString());
			}
			return "[" + string.Join(",", list.ToArray()) + "]";
		}
	}
}
