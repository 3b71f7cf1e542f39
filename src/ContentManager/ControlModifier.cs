/*
 * Rewrites one tag in page markup. It finds the first tag whose id attribute equals the given id
 * and builds an edited copy with new position, size or label offset values. It then hands the full
 * content, the original tag text and the edited copy to the injected IContainer to save. When no
 * tag matches, either method throws ArgumentException.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace Welririx.UI.Web.ContentManager
{
    public class ControlModifier : IContentModifier
    {
        private readonly IContainer _commit;
        public ControlModifier(IContainer committer)
        {
            _commit = committer;
        }

        public void ModifyPosition(string content, string id, string left, string top, string width, string height)
        {
            // Attribute values that start with > or < are masked first, so the [^<>] class in the
            // tag pattern does not stop inside them. Content is restored right after the match,
            // and the matched text is unmasked separately because it was taken from the masked
            // string.
            content = content.Replace("=\">", "=\"__LEFT__");
            content = content.Replace("=\"<", "=\"__RIGHT__");
            var match = Regex.Match(content, @"\<[^\<\>]*?id=\s*['""]?" + id + @"['""\s].*?\>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            content = content.Replace("=\"__LEFT__", "=\">");
            content = content.Replace("=\"__RIGHT__", "=\"<");
            string version = "";
            if (match.Success)
            {
                var original = match.Value;
                original = original.Replace("=\"__LEFT__", "=\">");
                original = original.Replace("=\"__RIGHT__", "=\"<");
                version = original;
                // Each value is skipped when passed the string "false". Otherwise the value after
                // left: inside the style attribute is replaced: style="left:10px;top:5px" with
                // left "40" becomes style="left: 40px;top:5px".
                if (left != "false") version = Regex.Replace(version, @"(style=['""].*?left:)([^;""']+)", "$1 " + left + "px", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (top != "false") version = Regex.Replace(version, @"(style=['""].*?top:)([^;""']+)", "$1 " + top + "px", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // The lazy group matches nothing, so the value run is replaced whole:
                // width="100px" with width "250" becomes width="250px", and the closing quote is
                // kept.
                if (width != "false") version = Regex.Replace(version, @"(width=['""].*?)([^;""']+)", "width=\"" + width + "px", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (height != "false") version = Regex.Replace(version, @"(height=['""].*?)([^;""']+)", "height=\"" + height + "px", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // Save receives the restored content, so the unmasked original tag text can be
                // found in it and swapped for the edited version.
                _commit.Save(content, original, version);
                return;
            }
            throw new ArgumentException("Could not find the control " + id + " in the actual markup");
        }

        public void ModifyLabelOffset(string content, string id, int offset)
        {
            content = content.Replace("=\">", "=\"__LEFT__");
            content = content.Replace("=\"<", "=\"__RIGHT__");
            var match = Regex.Match(content, @"\<[^\<\>]*?id=\s*['""]?" + id + @"['""\s].*?\>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            content = content.Replace("=\"__LEFT__", "=\">");
            content = content.Replace("=\"__RIGHT__", "=\"<");
            string version = "";
            if (match.Success)
            {
                var original = match.Value;
                original = original.Replace("=\"__LEFT__", "=\">");
                original = original.Replace("=\"__RIGHT__", "=\"<");
                // Same value rewrite as width: LabelOffset="5px" with offset 12 becomes
                // LabelOffset="12px".
                version = Regex.Replace(original, @"(LabelOffset=['""].*?)([^;""']+)", "LabelOffset=\"" + offset + "px", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                _commit.Save(content, original, version);
                return;
            }
            throw new ArgumentException("Could not find the control " + id + " in the actual markup");
        }
    }
}
