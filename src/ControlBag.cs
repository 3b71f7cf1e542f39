/*
 * Collects named options for one client-side item and renders them as script text of the form {
 * type: 'id', options: {...} }. Add and AddNotEmpty store into a JSONObject and return the bag so
 * calls can be chained; ToString reads that object at render time.
 */
using System.Text;


namespace Welririx.UI.Web
{
    public class ControlBag : IBag
    {
        private readonly string _id;
        public string Id
        {
            get
            {
                return _id;
            }
        }

        private JSONObject _options = new JSONObject();
        public JSONObject Options
        {
            get
            {
                return _options;
            }
        }

        public ControlBag(string id)
        {
            _id = id;
        }

        public IBag Add(string name, object value, bool wrapIfNeeded = true, string formatter = "")
        {
            _options.Add(name, value, wrapIfNeeded, formatter);
            return this;
        }

        /// <summary>
        /// Null or empty strings are skipped, so the option key is never written.
        /// </summary>
        public IBag AddNotEmpty(string name, string value, bool wrapIfNeeded = true, string formatter = "")
        {
            if(!string.IsNullOrEmpty(value))
            {
                Add(name, value, wrapIfNeeded, formatter);
            }
            return this;
        }

        public override string ToString()
        {
            var script = new StringBuilder();
            
            script.AppendFormat("{{ type: '{0}', options: {1} }}", _id, _options.ToString());

            return script.ToString();
        }
    }
}
