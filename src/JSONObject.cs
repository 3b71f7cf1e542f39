/*
 * Holds members as prerendered text, one per name, joined inside braces; empty gives {}.
 */
using System.Collections.Generic;

namespace Welririx.UI.Web
{
	public class JSONObject
	{
        private IDictionary<string, string> _attributes = new Dictionary<string, string>();

        public bool IsEmpty
        {
            get {
                return _attributes.Count == 0;
            }
        }

		public JSONObject Add(string name, object value, bool wrapIfNeeded = true, string formatter = "")
		{
            // Indexer assignment means a repeated name replaces the earlier member; the name goes
            // in single quotes unescaped, e.g. Add("a", 1) stores 'a': 1.
            _attributes[name] = string.Format("'{0}': {1}", name, new JSONValue(value, wrapIfNeeded, formatter));
            return this;
		}

		public override string ToString()
		{
			var temp = new List<string>();

            foreach(var kvp in _attributes)
			{
				temp.Add(kvp.Value);
			}

            return "{" + string.Join(",", temp.ToArray()) + "}";
		}
	}
}
