using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Resources
{
    /// <summary>A contact (a person or an organisation): a row of the table of its moniker, keyed by CONTACTKEY.</summary>
    public interface IContact : IComponent
    {
        int ContactKey { get; set; }
    }

    public class Contact : Component, IContact
    {
        public int ContactKey
        {
            get { return Converter.CastToInt(PrimaryKey); }
            set { PrimaryKey = value; }
        }
    }
}
