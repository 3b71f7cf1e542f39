/*
 * Builds a JSON object from an outbound message, stores it on the message inside a postMessage
 * script, then gives the message to listeners made from the messaging configuration. The JSON is
 * written by hand: Member appends name, colon, value and a comma, and Close drops the last comma
 * before closing an object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Interfaces.CoreInterfaces.Messaging;
using Welririx.Core.Messaging.Configuration;

namespace Welririx.Core.Messaging
{
    /// <summary>
    /// Sends a message: exports it (its trigger, verb, noun, plain variables and the columns of its component, as JSON,
    /// in a script that posts them to the window hosting the page) and hands it to each registered listener.
    /// </summary>
    public static class MessagingService
    {
        public static void Send(OutboundMessage message)
        {
            // Read before the export; the configuration is reloaded whenever the configured file
            // name changes.
            MessagingConfig config = MessagingConfigurationFactory.Config;
            message.Data = "window.parent.postMessage(" + Export(message) + ", '*');";
            IMessagingContext context = new MessagingContext(message);
            // Listeners are created anew on every send, in file order, and each sees Data already
            // filled.
            foreach (var listener in config.CreateListeners())
                listener.AfterMessageExported(context);
        }

        private class MessagingContext : IMessagingContext
        {
            public MessagingContext(OutboundMessage message) { Message = message; }
            public OutboundMessage Message { get; private set; }
        }

        private static string Export(OutboundMessage message)
        {
            var json = new StringBuilder("{");
            Member(json, "trigger", message.Trigger.ToString());
            Member(json, "verb", message.Verb.ToString());
            Member(json, "noun", message.Noun);
            json.Append("\"variables\":{");
            int start = json.Length;
            // Only null, text, booleans, dates, primitives and decimals are exported; any other
            // variable is left out.
            foreach (KeyValuePair<string, object> variable in message.Variables)
                if (IsPlain(variable.Value)) Member(json, variable.Key, variable.Value);
            Close(json, start);
            json.Append(",\"data\":{");
            start = json.Length;
            IComponent component = message.Component;
            if (component != null)
                foreach (SchemaColumn column in component.GetTheSchemaTable().Columns)
                {
                    object value = component.GetProperty(column.Name);
                    // A value that is itself a component is sent as its primary key.
                    Member(json, column.Name, value is IReadOnlyComponent ? ((IReadOnlyComponent)value).PrimaryKey : value);
                }
            Close(json, start);
            return json.Append('}').ToString();
        }

        private static bool IsPlain(object value)
        {
            return value == null || value is string || value is bool || value is DateTime || value.GetType().IsPrimitive || value is decimal;
        }

        private static void Member(StringBuilder json, string name, object value)
        {
            Value(json, name);
            json.Append(':');
            Value(json, value);
            json.Append(',');
        }

        private static void Close(StringBuilder json, int start)
        {
            // Drops the trailing comma; when nothing was added since start, the result is {}.
            if (json.Length > start) json.Length--;
            json.Append('}');
        }

        private static void Value(StringBuilder json, object value)
        {
            // Null and DBNull give null, a DateTime gives quoted yyyy-MM-ddTHH:mm:ss, numbers use
            // the invariant culture so 1.5 never becomes 1,5, and anything else, chars included,
            // is quoted text.
            if (value == null || value == DBNull.Value) json.Append("null");
            else if (value is bool) json.Append((bool)value ? "true" : "false");
            else if (value is DateTime) Value(json, ((DateTime)value).ToString("s", CultureInfo.InvariantCulture));
            else if (!(value is string) && !(value is char) && (value.GetType().IsPrimitive || value is decimal))
                json.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else
            {
                json.Append('"');
                foreach (char c in value.ToString())
                {
                    if (c == '"' || c == '\\' || c == '/') json.Append('\\').Append(c);
                    else if (c < ' ' || c == '\u2028' || c == '\u2029') json.Append("\\u").Append(((int)c).ToString("x4"));
                    else json.Append(c);
                }
                json.Append('"');
            }
        }
    }
}
