/*
 * Imports a Personal Passworder XML export: a passworder_database root of record elements, each
 * with a title attribute and field elements that carry their name and value as attributes. Convert
 * first runs the text through GetTextReader, which escapes bare ampersands so the serializer can
 * parse it. AddRecord then turns each record into a card with a fixed symbol and color and no
 * labels.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    [XmlRoot("passworder_database")]
    public sealed class PersonalPassworderRoot
    {
        [XmlElement("record")]
        public PersonalPassworderRecord[] Records { get; set; }
    }

    public sealed class PersonalPassworderRecord
    {
        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlElement("field")]
        public PersonalPassworderField[] Fields { get; set; }
    }

    public sealed class PersonalPassworderField
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }

    public class PersonalPassworderFormat : ImportFormat
    {
        private const string NAME = "Personal Passworder";
        private const string DEFAULT_EXT = null;

        private const string EXPORT_INSTRUCTION = "- Start Personal Passworder app on your computer\r\n" +
                                                  "- Enter your password and log in\r\n" +
                                                  "- Select 'Tools' > 'Export' in the menu\r\n" +
                                                  "- Select 'XML' format\r\n" +
                                                  "- Select 'All groups' scope\r\n" +
                                                  "- Specify a file name\r\n" +
                                                  "- Save the resulting XML file";

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            var serializer = new XmlSerializer(typeof(PersonalPassworderRoot));
            var root = (PersonalPassworderRoot)serializer.Deserialize(GetTextReader(stream));
            if (root.Records != null)
            {
                foreach (var entry in root.Records)
                {
                    AddRecord(database, entry);
                }
            }
        }

        /// <summary>
        /// Reads the whole stream and replaces every '&amp;' that does not start amp;, lt;, gt;,
        /// quot;, apos; or a '#' character reference with "&amp;amp;". For example, "A &amp; B"
        /// becomes "A &amp;amp; B", while "&amp;amp;" and "&amp;#38;" stay as they are. Without
        /// this step, deserialization fails on an unescaped ampersand.
        /// </summary>
        private static TextReader GetTextReader(Stream stream)
        {
            D.Func();

            string contents = null;

            // Disposing the reader also closes the caller's stream, so the stream cannot be read
            // again after this call.
            using (var sr = new StreamReader(stream, Encoding.Default))
            {
                contents = sr.ReadToEnd();
            }

            return new StringReader(Regex.Replace(contents, @"\&(?!(amp;)|(lt;)|(gt;)|(quot;)|(apos;)|(\#))", "&amp;"));
        }

        private void AddRecord(XDatabase database, PersonalPassworderRecord ppRecord)
        {
            D.Func();

            if (ppRecord != null)
            {
                var cardBuilder = new XCard.Builder()
                    .SetTitle(ppRecord.Title)
                    .SetSymbol("web_site")
                    .SetColor("dark_green")
                    .ResetUseWebsiteIcon();

                if (ppRecord.Fields != null)
                {
                    foreach (var field in ppRecord.Fields)
                    {
                        // Only a field named exactly "notes" becomes the notes; other named fields
                        // become custom fields typed by GuessFieldType, and unnamed fields are
                        // dropped.
                        if (field.Name == "notes")
                        {
                            cardBuilder.SetNotes(field.Value);
                        }
                        else if (!string.IsNullOrEmpty(field.Name))
                        {
                            cardBuilder.AddField(field.Name, field.Value, GuessFieldType(field.Name));
                        }
                    }
                }

                AddToDatabase(database, cardBuilder.Build());
            }
        }
    }
}
