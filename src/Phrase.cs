/*
 * Holds a named text phrase. A new phrase gets a placeholder name and empty content, and Copy
 * returns a separate instance with the same two strings.
 */
using System.Xml.Serialization;

namespace SYRIREL
{
    public class Phrase
    {
        public string name;
        public string content;

        public Phrase()
        {
            name = "名称未設定";
            content = string.Empty;
        }

        public Phrase(string n, string c)
        {
            name = n;
            content = c;
        }

        public Phrase Copy()
        {
            return new Phrase(name, content);
        }
    }
}
