/*
 * Describes one client event: the applet method to call, its source, a view ID and the argument
 * list. It is immutable once built. The private dictionary constructor requires MethodName, fills
 * a missing Source or VID with an empty string, and turns a missing or null Parameters entry into
 * an empty array. Parameters are read through JsonList, so they arrive as a flat object array.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Welririx.ServerControls.Ajax
{
    public class EventMessage : IJavascriptSerializable
    {
        #region Constants

        private const string _methodNameKey = "MethodName";

        private const string _parametersKey = "Parameters";

        private const string _vidKey = "VID";

        private const string _sourceKey = "Source";

        #endregion

        #region Private Data

        private readonly string _methodName;

        /// <summary>
        /// Passed directly as the argument array to MethodInfo.Invoke in AppletManager, so its
        /// length and element types must fit the target method.
        /// </summary>
        private readonly object[] _parameters;

        private readonly string _vid;

        private readonly string _source;

        #endregion


        public EventMessage(string methodName, string source, string vid, object[] parameters)
        {
            _methodName = methodName;
            _parameters = parameters;
            _vid = vid;
            _source = source;
        }


        public string MethodName
        {
            get { return _methodName; }
        }

        public string VID
        {
            get { return _vid; }
        }

        public string Source
        {
            get { return _source; }
        }

        public object[] Parameters
        {
            // Returns the stored array itself, so callers can change its elements.
            get { return _parameters; }
        }

        #region IJavascriptSerializable Members

        public void Serialize(IDictionary<string, object> data)
        {
            data[_methodNameKey] = _methodName;
            data[_sourceKey] = _source;
            data[_vidKey] = _vid;
            data[_parametersKey] = _parameters;

        }


        /// <summary>
        /// Example: {"MethodName":"Save"} gives Source "", VID "" and a zero-length Parameters
        /// array, and {"MethodName":"Save","Parameters":null} gives the same result. If the
        /// MethodName key is missing, the indexer fails.
        /// </summary>
        private EventMessage(IDictionary<string, object> data, JavaScriptSerializer deserializer)
            : this(deserializer.ConvertToType<string>(data[_methodNameKey]),
                   data.ContainsKey(_sourceKey) ? deserializer.ConvertToType<string>(data[_sourceKey]) : "",
                   data.ContainsKey(_vidKey)?deserializer.ConvertToType<string>(data[_vidKey]):"",
                   (data.ContainsKey(_parametersKey) && data[_parametersKey] != null)?deserializer.ConvertToType<JsonList>(data[_parametersKey]).ToArray():new object[]{})
        {
        }

        #endregion
    }
}
