/*
 * Resolves a requested id to an id attribute that actually appears in the markup text. It scans
 * every id= attribute and prefers an exact match; failing that, it takes the first attribute value
 * that the requested id ends with. An empty string means nothing matched.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace Welririx.UI.Web.ContentManager
{
    public class ControlIdDescovery : IIdDescovery
    {
        #region Implementation of IIdDescovery

        public string GetControlId(string content, string id)
        {
            var controlId = "";
            var matches = Regex.Matches(content, @"\s+id=[""']?([^""'\s]+)[""']?", RegexOptions.IgnoreCase);
            foreach (Match match in matches)
            {
                if (match.Groups[1].Value == id)
                {
                    controlId = id;
                    break;
                }
            }
            if (string.IsNullOrEmpty(controlId))
            {
                foreach (Match match in matches)
                {
                    // Suffix fallback: a requested "ctl00_Main_txtName" resolves to the markup id
                    // "txtName", and the first such attribute in document order wins.
                    if (id.EndsWith(match.Groups[1].Value))
                    {
                        controlId = match.Groups[1].Value;
                        break;
                    }
                }
            }
            return controlId;
        }

        #endregion
    }
}
