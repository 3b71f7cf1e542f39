using System.Collections.Generic;

namespace Welririx.ServerControls.Ajax
{
    /// <summary>
    /// Defines an object whose data is to be serialized into a dictionary.
    /// </summary>
    public interface IJavascriptSerializable
    {
        /// <summary>
        /// Serializes an object's data into a dictionary.
        /// </summary>
        /// <param name="data">The generic dictionary that the data is to be loaded into.</param>
        void Serialize(IDictionary<string, object> data);
    }
}
