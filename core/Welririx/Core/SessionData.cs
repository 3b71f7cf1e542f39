using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Welririx.Core.Business;

namespace Welririx.Core
{
    /// <summary>A value kept for a session in the database.</summary>
    public interface ISessionData : IComponent
    {
        string SessionId { get; set; }
        string AppletId { get; set; }
        string DataKey { get; set; }
        object DataValue { get; set; }
    }

    public interface ISessionDataCollection : IComponentCollection
    {
        Result Load(string sessionId);
        Result Load(string sessionId, string appletId);
        Result Load(string sessionId, string appletId, string dataKey);
    }

    /// <summary>A row of Core.SESSIONDATA (SESSIONDATAKEY, SESSIONID, APPLETID, DATAKEY, DATAVALUE); the value is kept serialized.</summary>
    public class SessionData : Component, ISessionData
    {
        public string SessionId { get { return (string)GetProperty("SESSIONID"); } set { SetProperty("SESSIONID", value).Assert(); } }
        public string AppletId { get { return (string)GetProperty("APPLETID"); } set { SetProperty("APPLETID", value).Assert(); } }
        public string DataKey { get { return (string)GetProperty("DATAKEY"); } set { SetProperty("DATAKEY", value).Assert(); } }

        public object DataValue
        {
            get
            {
                var bytes = GetProperty("DATAVALUE") as byte[];
                if (bytes == null) return null;
                using (var stream = new MemoryStream(bytes)) return new BinaryFormatter().Deserialize(stream);
            }
            set
            {
                byte[] bytes = null;
                if (value != null)
                    using (var stream = new MemoryStream())
                    {
                        new BinaryFormatter().Serialize(stream, value);
                        bytes = stream.ToArray();
                    }
                SetProperty("DATAVALUE", bytes).Assert();
            }
        }
    }

    /// <summary>The session's values, of one applet instance and key when they are given.</summary>
    public class SessionDataCollection : ComponentCollection, ISessionDataCollection
    {
        public Result Load(string sessionId) { return Load(sessionId, null, null); }
        public Result Load(string sessionId, string appletId) { return Load(sessionId, appletId, null); }

        public Result Load(string sessionId, string appletId, string dataKey)
        {
            SetProperty("SESSIONID", sessionId);
            // A key without an applet is a session-wide value: the applets' values under that key are left out.
            if (appletId != null || dataKey != null) SetProperty("APPLETID", appletId);
            if (dataKey != null) SetProperty("DATAKEY", dataKey);
            return Load();
        }
    }
}
