/*
 * Validates a single computer name typed by the user against a fixed set of forbidden punctuation
 * and supplies a hint for fixing it.
 */
namespace sessioninterfaces.ComputerCollectionTypes
{
    public class ComputerNameSource : NameSource
    {
        public ComputerNameSource() { }
        public ComputerNameSource(string name) {
            Name = name;
        }

        /// <summary>
        /// Hyphen, dot and underscore are absent, so a name such as "srv-01.corp" passes.
        /// </summary>
        static char[] invalidChars = new char[] { 
            '`', '~', '!', '@', '#', '$', '^', '&', '*', '(', ')', '=', '+', '[', ']', '{', '}', '\\', '|', ';', ':', '\'', '"', ',', '<', '>', '/', '?' 
        };
        private static string hint = "Invalid character in the string, enter correct";
        public override bool Validate(out string str) {
            str = string.Empty;
            // An empty name fails at once with its own message rather than passing the character
            // scan with nothing to check.
            if (string.IsNullOrEmpty(Name))
            {                
                str = "Empty string";
                return false;
            }

            // Stops at the first forbidden character: "PC#1" fails on '#', leaving str set to the
            // message.
            foreach (char c in Name)
            {
                foreach (char c2 in invalidChars)
                {
                    if (c2 == c)
                    {
                        str = string.Format("Wrong character '{0}' ", c);
                        return false;
                    }
                }
            }
            return true;
        }

        public override object Clone()
        {
            return new ComputerNameSource(Name);
        }
        
        public override string Hint
        {
            get { return hint; }
        }

        public override string SourceTypeName
        {
            get { return string.Empty; }
        }
    }
}
