using System;
using System.Collections;

namespace Welririx.Core.Business
{
    /// <summary>The kinds of data a moniker may be associated with.</summary>
    public enum Association
    {
        /// <summary>The applet moniker that opens a record of the moniker.</summary>
        ROUTINE,
        /// <summary>The info viewer that shows a record of the moniker.</summary>
        InformationViewer
    }

    /// <summary>
    /// A moniker names a component or applet by its type's full name ("Welririx.&lt;Family&gt;.&lt;Name&gt;"). Its label,
    /// page path and associations come from the monikers file (Config/Monikers.config).
    /// </summary>
    public class Moniker
    {
        public Moniker(string monikerName, string label, string pagePath, Hashtable associations)
        {
            MonikerName = monikerName;
            Label = label;
            PagePath = pagePath;
            Associations = associations;
        }

        public string MonikerName { get; private set; }
        /// <summary>The text that names the moniker to a user.</summary>
        public string Label { get; private set; }
        /// <summary>The folder of the moniker's pages below the application ("" for the application folder).</summary>
        public string PagePath { get; private set; }
        /// <summary>Associated data by name (case ignored), for example "pad", the deep path below the page path.</summary>
        public Hashtable Associations { get; private set; }

        public override string ToString() { return MonikerName; }

        /// <summary>The product family: the names between the first and the last dot ("Welririx.Property.AddressApplet" gives "Property").</summary>
        public static string GetFamilyName(string moniker)
        {
            string[] parts = moniker.Split('.');
            if (parts.Length > 2) return string.Join(".", parts, 1, parts.Length - 2);
            return parts.Length == 2 ? parts[0] : string.Empty;
        }

        /// <summary>The component's own name: the part after the last dot.</summary>
        public static string GetCompName(string moniker)
        {
            return moniker.Substring(moniker.LastIndexOf('.') + 1);
        }

        public static string GetMonikerName(Type type)
        {
            return type.FullName;
        }
    }
}
