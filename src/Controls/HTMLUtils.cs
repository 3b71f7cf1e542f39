using System;
using System.Text;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// The HtmlUtils class provides utilities for escaping and unescaping
    /// xml entities and for extracting the plain text from html.
    /// </summary>
    public class HtmlUtils
    {
      
        #region Methods
        /// <summary>
        /// The states are single bits, so several states can be tested at once with a mask such as
        /// (leftAngle | inTag).
        /// </summary>
        private const int leftAngle = 1;
        private const int inQuote = 2;
        private const int inApos = 4;
        private const int angleBang = 8;
        private const int angleBangDash = 16;
        private const int inComment = 32;
        private const int commentDash = 64;
        private const int commentDashDash = 128;
        private const int inTag = 256;
        private const int normalText = 512;
        
        /// <summary>
        /// Only these characters change state. Text between them is copied in bulk rather than char
        /// by char.
        /// </summary>
        private const char leftAngleChar = '<';
        private const char rightAngleChar = '>';
        private const char dashChar = '-';
        private const char bangChar = '!';
        private const char quoteChar = '"';
        private const char aposChar = '\'';
        
        //array of all interesting chars for html parsing
        private static readonly char[] interestingCharacters = new char[] 
        {
            quoteChar, aposChar, leftAngleChar, rightAngleChar, bangChar, 
                dashChar
        };
        
        //array of 5 rows and 2 cols that represent the xml entities that 
        //should be replaced for escaped
        private static string[,] xmlEntities = new string[5,2]
        {
            {"&apos;","'"},
            {"&quot;","\""},
            {"&gt;", ">"},
            {"&lt;", "<"},
            {"&amp;","&"}
        };
                
        /// <summary>
        /// This method unescapes the xml entities in the input string.
        /// &amp;nbsp; is replaced with a space, and &amp;apos;, &amp;quot;, &amp;gt;,
        /// &amp;lt; and &amp;amp; are replaced with ', ", &gt;, &lt; and &amp;.
        /// </summary>
        /// <param name="escapedText">The text to unescape</param>
        /// <returns>a string in which all xml entities are unescaped</returns>
        public static string UnescapeText (string escapedText) 
        {
            //find any instances of &nbsp; and replace with ' '
            escapedText = escapedText.Replace("&nbsp;"," ");
            
            //search through our xmlEntities array and do string replacements
            //for any instances of these entities
            for(int i = 0; i < xmlEntities.GetLength(0); i++) 
            {
                // "&amp;" is last in the table, so "&amp;lt;" becomes "&lt;" rather than "<". A
                // null input throws.
                escapedText = escapedText.Replace(xmlEntities[i,0],xmlEntities[i,1]);
            }
            return escapedText;
        }
        
        /// <summary>
        /// This method converts all xml entities to their escaped values in the 
        /// input string.  All ", ', >, <, and & are replaced w/ their escaped 
        /// values, and spaces are replaced with &amp;nbsp; or &amp;ensp;.
        /// </summary>
        /// <param name="plainText">The text to escape</param>
        /// <param name="useNonBreakingSpaces">true to replace spaces with &amp;nbsp;, false for &amp;ensp;</param>
        /// <returns>a string in which all xml entities are escaped</returns>
        public static string EscapeText (string plainText, bool useNonBreakingSpaces) 
        {
            // Unlike UnescapeText, a null input gives "".
            if (plainText == null)
            {
                plainText = "";
            }
            else
            {
                //start at the last xmlEntity, the & character, because there
                //are plenty of instances of & before the 'real' instance we
                //would like to keep.
                for(int i = xmlEntities.GetLength(0)-1; i >= 0; i--) 
                {
                  // Walking the table backwards replaces "&" first, so the ampersands of the
                  // entities added afterwards are not escaped again. For example, < becomes &lt;,
                  // not &amp;lt;.
                  plainText = plainText.Replace(xmlEntities[i,1],xmlEntities[i,0]);
                }
                // Spaces are replaced after the entities so the "&" of "&nbsp;" or "&ensp;" is not
                // escaped.
                if (useNonBreakingSpaces)
                {
                    plainText = plainText.Replace(" ", "&nbsp;");
                }
                else
                {
                    plainText = plainText.Replace(" ", "&ensp;");
                }
            }
            return plainText;
        }

        /// <summary>
        /// Escapes the xml entities in the input string, replacing spaces with &amp;nbsp;.
        /// </summary>
        /// <param name="plainText">The text to escape</param>
        /// <returns>a string in which all xml entities are escaped</returns>
        public static string EscapeText (string plainText) 
        {
            return EscapeText(plainText, true);
        }

        /// <summary>
        /// ExtractHtmlText takes an html string, and strips the text from it. The
        /// size of the resulting string depends entirely on the htmltext it is
        /// given as an argument.
        /// 
        /// ExtractHtmlText uses the input grammar from the HTML standard, which
        /// states what characters CAN be allowed in a given context, but also
        /// defines a set of characters that, if allowed, will 'exit' a given 
        /// context.
        /// </summary>
        /// <param name="html">the html to strip</param>
        /// <returns>the string extracted</returns>
        public static string ExtractHtmlText (string html) 
        {
            // A null html throws. Text is copied only while the state is normalText, so quotes,
            // tags and comments are dropped.
            StringBuilder text = new StringBuilder();
            int state = normalText;
            int i, j;
            char c;
            string returnString; 
            
            // Each pass resumes just after the interesting character j. The text between i and j
            // is appended only in states that keep it.
            for (i = 0; i < html.Length; i = j + 1)
            {
                j = html.IndexOfAny(interestingCharacters, i);
                if (j < 0) //'interesting' char not found
                {
                    text.Append(html, i, html.Length - i);
                    // A space ends the trailing text, as it does before each tag, so words on
                    // either side of markup do not run together.
                    text.Append(" ");
                    break;
                }
                c = html[j];
                switch(c)
                {
                    case quoteChar: //opening " inside a tag
                        // Quotes inside a tag switch to inQuote or inApos, so a '>' inside an
                        // attribute value is ignored until the matching quote returns to inTag.
                        if (((state & (leftAngle | angleBang | angleBangDash | inTag)) != 0))
                        {
                            state = inQuote;
                        }
                        else if (state == inQuote)
                        {
                            state = inTag;
                        }
                        else if ((state == normalText))
                        {
                            text.Append(html, i, (j - i) + 1);
                        }
                        break;
                    case aposChar: //opening ' inside a tag
                        if (((state & (leftAngle | angleBang | angleBangDash | inTag)) != 0))
                        {
                            state = inApos;
                        }
                        else if ((state == inApos))
                        {
                            state = inTag;
                        }
                        else if ((state == normalText))
                        {
                            text.Append(html, i, (j - i) + 1);
                        }
                        break;
                    case leftAngleChar: // start of a tag or processing instruction
                        if ((state == normalText))
                        {
                            // The text before '<' is kept and the '<' itself is dropped.
                            text.Append(html, i, (j - i));
                            text.Append(" ");
                            state = leftAngle;
                        }
                        else if ((state & (leftAngle | angleBang | angleBangDash)) != 0)//get rid of data within a tag
                        {
                            state = inTag;
                        }
                        break;
                    case rightAngleChar: // end of a tag or processing instruction
                        // A comment only closes on '>' after two dashes (commentDashDash). A '>'
                        // elsewhere in a comment stays inside it.
                        if(((state & (leftAngle | angleBang | angleBangDash | commentDashDash | inTag)) != 0)) //if browser tag, don't append the text
                        {
                            state = normalText;
                        }
                        else if (state == normalText) // append the text
                        {
                            text.Append(html, i, ((j - i) + 1));
                        }
                        break;
                    case dashChar: // special characters, while in comment
                        if ((state == angleBang))
                        {
                            state = angleBangDash;
                        }
                        else if ((state == angleBangDash))
                        {
                            state = inComment;
                        }
                        else if ((state == inComment))
                        {
                            state = commentDash;
                        }
                        else if ((state & (commentDash | commentDashDash)) != 0) 
                        {
                            state = commentDashDash;
                        }
                        else if ((state == normalText)) 
                        {
                            text.Append(html, i, ((j - i) + 1));
                        }
                        break;
                    case bangChar:
                        // j == i requires the '!' to come immediately after '<', as in "<!--".
                        // Otherwise the tag is handled as an ordinary one.
                        if (((state == leftAngle) && (j == i)))
                        {
                            state = angleBang;
                        }
                        else if ((state == normalText)) 
                        {
                            text.Append(html, i, ((j - i) + 1));
                        }
                        break;
                }
            }
          
            //massage the string
            returnString = text.ToString();
            // "\r\n" is reduced first so a Windows line break becomes one space, not two.
            returnString = returnString.Replace("\r\n","\n");
            returnString = returnString.Replace("\n"," ");
            returnString = returnString.Replace("\t"," ");
            returnString = returnString.Replace("\r"," ");

            // Entities are decoded only after markup is stripped, so an escaped "&lt;" in the text
            // is not mistaken for a tag.
            returnString = UnescapeText(returnString);
            return returnString;
        }
        #endregion
    }
}
