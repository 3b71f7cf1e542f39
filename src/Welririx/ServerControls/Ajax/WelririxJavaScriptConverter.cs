/*
 * Maps every public type in this assembly that implements IJavascriptSerializable to and from JSON
 * dictionaries for JavaScriptSerializer. The supported-type list is built once, on first
 * construction, and shared by all instances. Deserializing calls the type's (IDictionary<string,
 * object>, JavaScriptSerializer) constructor, public or not. Serializing calls a public
 * Serialize(IDictionary<string, object>) method on a fresh dictionary and returns that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;

namespace Welririx.ServerControls.Ajax
{
    public class WelririxJavaScriptConverter : JavaScriptConverter
    {
        #region Private Data

        /// <summary>
        /// Built once and then never replaced. Every converter instance shares the same list.
        /// </summary>
        private static IList<Type> _supportedTypes = null;

        private static object _sync = new object();

        private static readonly Type[] _RequiredConstructorTypes = new[] { typeof(IDictionary<string, object>), typeof(JavaScriptSerializer) };

        #endregion

        private static readonly BindingFlags _BindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public WelririxJavaScriptConverter()
        {
            Assembly asm = GetType().Assembly;
            // Double-checked locking: the outer check skips the lock once the list exists, and the
            // inner check stops a thread that waited on the lock from scanning again. Filling temp
            // first and assigning it at the end means no thread ever sees a half-built list.
            if (_supportedTypes == null)
            {
                lock (_sync)
                {
                    if (_supportedTypes == null)
                    {
                        var temp = new List<Type>();
                        // GetExportedTypes yields only types visible outside the assembly, so a
                        // non-public type that implements the interface is not registered.
                        foreach (Type type in asm.GetExportedTypes())
                        {
                            if (typeof(IJavascriptSerializable).IsAssignableFrom(type))
                                temp.Add(type);
                        }
                        _supportedTypes = temp;
                    }
                }
            }
        }


        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                foreach (Type type in _supportedTypes)
                    yield return type;
            }
        }


        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer deserializer)
        {
            ConstructorInfo ctor = GetConstructor(type);
            // The constructor receives exactly these two arguments. For example, AppletEnvelope's
            // private constructor is found because the binding flags include NonPublic.
            return ctor.Invoke(new object[] { dictionary, deserializer });

        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            MethodInfo method = GetSerializeMethod(obj.GetType());
            IDictionary<string, object> dic = new Dictionary<string, object>();
            method.Invoke(obj, new object[] { dic });
            return dic;
        }

        private MethodInfo GetSerializeMethod(Type type)
        {
            // Matches only a public method named Serialize with exactly one IDictionary<string,
            // object> parameter.
            return type.GetMethod("Serialize", new[] { typeof(System.Collections.Generic.IDictionary<string, object>) });
        }



        private ConstructorInfo GetConstructor(Type type)
        {
            // Parameter types must match the required pair exactly and in order.
            var ctor = type.GetConstructor(_BindingFlags, null, _RequiredConstructorTypes, null);
            if (ctor == null)
            {
                throw new InvalidOperationException(string.Format("Type {0} did not have a constructor new( IDictionary<string, object>, JavaScriptSerializer )", type.FullName));
            }
            return ctor;
        }
    }
}
