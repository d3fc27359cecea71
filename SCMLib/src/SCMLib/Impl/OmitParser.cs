/*
 * Turns one omit-rule line into a list of regular-expression strings, splitting on commas that are
 * not escaped.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EllaVanLib;

namespace SCMLib.Impl
{
    public class OmitParser
    {
        /// <summary>
        /// A backslash marks the next character as escaped. That character must appear in
        /// escapedChars or ArgumentException is thrown, and it is then added as a regex literal.
        /// '?' and '*' become fragments from StringResolver, and every other character is
        /// regex-escaped so it matches literally.
        /// </summary>
        public IList<string> ParseInput(string input)
        {
            List<string> ret = new List<string>();
            StringBuilder currentItem = new StringBuilder();
            string escapedChars = StringResolver.axq(1787391666);
            bool openEscapedChar = false;
            foreach (char ch in input)
            {
                if (openEscapedChar)
                {
                    // allow only escaping of
                    // ,  * \ ? +
                    if (escapedChars.IndexOf(ch) < 0)
                    {
                        throw new ArgumentException(string.Format(StringResolver.axq(1787391655), ch));
                    }
                    currentItem.Append(Regex.Escape(ch.ToString()));
                    openEscapedChar = false;
                }
                else
                {
                    switch (ch)
                    {
                        case ',':
                            ret.Add(currentItem.ToString());
                            currentItem.Length = 0;
                            break;

                        case '\\':
                            openEscapedChar = true;
                            break;

                        case '?':
                            currentItem.Append(StringResolver.axq(1787391680));
                            break;

                        case '*':
                            currentItem.Append(StringResolver.axq(1787406783));
                            break;

                        default:
                            currentItem.Append(Regex.Escape(ch.ToString()));  // pass on all other characters (all other are escaped)
                            break;
                    }
                }
            }
            // The last field is always added, so "a,b," yields three items with an empty last one,
            // and an empty input yields one empty item.
            ret.Add(currentItem.ToString());
            return ret;
        }
    }
}
