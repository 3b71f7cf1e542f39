/*
 * Collects the values of a JSON object into a flat array, in the dictionary's enumeration order,
 * and drops the keys. It can only be built from JSON, not written back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Welririx.ServerControls.Ajax
{
    public class JsonList : IJavascriptSerializable
    {
        private readonly ArrayList _list;

        public JsonList(IDictionary<string, object> data, JavaScriptSerializer deserializer)
        {
            _list = new ArrayList();
            foreach (object item in data.Values)
            {
                _list.Add(item);
            }
          
        }


        public object[] ToArray()
        {
            return _list.ToArray();
        }


        public void Serialize(System.Collections.Generic.IDictionary<string, object> data)
        {
            // A JsonList must never be part of an object graph passed to the serializer, because
            // this always throws.
            throw new NotSupportedException();
        }
    }
}
