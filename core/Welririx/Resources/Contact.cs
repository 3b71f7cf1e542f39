using System;
using Welririx.Core.Business;

namespace Welririx.Resources
{
    public interface IContact : IComponent
    {
        int ContactKey { get; set; }
    }

    /// <summary>A row of RESOURCES.CONTACT.</summary>
    public class Contact : Component, IContact
    {
        public int ContactKey
        {
            get { return Convert.ToInt32(PrimaryKey ?? 0); }
            set { PrimaryKey = value; }
        }
    }
}
