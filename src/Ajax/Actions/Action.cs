using System;
using System.Collections.Generic;
using Welririx.ServerControls.Ajax;

namespace Welririx.UI.Web.Ajax.Actions
{
    /// <summary>
    /// Represents an event posted to the client.
    /// </summary>
    public abstract class Action : IAction, IJavascriptSerializable
    {

        private EventMessage _source;

        #region IJavascriptSerializable Members

        /// <summary>
        /// Gets or sets the originator of the action.
        /// </summary>
        /// <value>The originator of the action.</value>
        public EventMessage Source
        {
            get
            {
                return _source;
            }

            set
            {
                _source = value;
            }
        }

        /// <summary>
        /// Serializes the event message.
        /// </summary>
        /// <param name="data">The data.</param>
        public void Serialize(IDictionary<string, object> data)
        {
            // Uses Add, so a subclass must not write "Source" or "Name" in OnSerialize before this
            // runs; Add throws on duplicate keys, and these keys go in first.
            data.Add("Source", _source);
            data.Add("Name", Name);
            // Subclass fields are added after the common keys, so subclasses should use the
            // indexer or different key names.
            OnSerialize(data);
        }

        #endregion

        /// <summary>
        /// Gets the name of the event.
        /// </summary>
        /// <value>The name.</value>
        public abstract string Name { get; }

        /// <summary>
        /// Called when the action is being serialized.
        /// </summary>
        /// <param name="data">The data.</param>
        protected abstract void OnSerialize(IDictionary<string, object> data);

    }
}
