/*
 * Strips characters XML 1.0 forbids from a string, keeping valid single characters and well-formed
 * surrogate pairs.
 */
using System.Text;
using System.Xml;

public class GenericXML
{
    // Drops what XML 1.0 does not allow.
    public string RemoveInvalidXMLChar(string text)
    {
        StringBuilder valid = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            if (XmlConvert.IsXmlChar(text[i]))
            {
                valid.Append(text[i]);
            }
            else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
            {
                // IsXmlSurrogatePair takes the low half first, so text[i] is the high half. The
                // i++ skips the low half that was copied with it.
                valid.Append(text, i++, 2);
            }
        }
        return valid.ToString();
    }
}
