/*
 * Reads a Password Saver e-mail export pasted into a text file as a sequence of "key: value"
 * lines. A "Name" line starts a card, and the next "Password" line completes and adds it. Any
 * other key starts a new label, whose id and color apply to every card that follows. The whole
 * stream is read into memory first, and all state is local to Convert, so there is nothing to
 * Reset.
 */
using System;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class PasswordSaverFormat : ImportFormat
    {
        private const string NAME = "Password Saver (GSOnly)";

        private const string DEFAULT_EXT = ".txt";

        private const string EXPORT_INSTRUCTION =
@"- Start PasswordSaver app on your phone
- Enter your password and log in
- Select 'More..' > 'Export to e-mail' in the menu
- Send the exported data to yourself
- Create a new text document on your computer and paste the exported data there
- Save the text document";

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            var reader = new StreamReader(stream, Encoding.Default);
            var content = reader.ReadToEnd();
            reader.Close();

            var lines = SplitLines(content, StringSplitOptions.None);
            var labelId = 0;
            var color = @"dark_green";
            XCard.Builder builder = null;

            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                // Lines beginning with "Password Saver" are skipped, as are lines without a colon.
                if (!line.StartsWith(@"Password Saver"))
                {
                    // Splitting only at the first colon keeps any further colons, such as those in
                    // a URL, inside the value.
                    var parts = line.Split(new[] { ':' }, 2);
                    if (parts.Length == 2)
                    {
                        var category = parts[0];
                        var value = parts[1].Trim();

                        if (category == @"Name")
                        {
                            var title = value;
                            string notes = null;

                            // Text in trailing parentheses becomes the notes. Example: in "Gmail
                            // (personal)" the "(" is at index 6 and the length is 16. The title is
                            // "Gmail", and the notes substring starts at 7 with length 16 - 6 - 2
                            // = 8, giving "personal" without brackets.
                            var line2Start = value.IndexOf('(');
                            if (line2Start != -1 && value.EndsWith(@")"))
                            {
                                title = value.Substring(0, line2Start).Trim();
                                notes = value.Substring(line2Start + 1, value.Length - line2Start - 2);
                            }

                            // A new Name line replaces any builder still waiting for its Password
                            // line, and that earlier card is not added.
                            builder = new XCard.Builder().SetTitle(title).SetNotes(notes);
                        }
                        else if (category == @"Password")
                        {
                            // A Password line with no open card is ignored. Clearing builder after
                            // adding keeps a second Password line from adding the same card again.
                            if (builder != null)
                            {
                                builder.AddField(@"Password", value, @"password");
                                // An id of 0 means no category line has been seen yet, so those
                                // cards get no label and no SetColor call.
                                if (labelId != 0)
                                {
                                    builder.AddLabel(labelId).SetColor(color);
                                }
                                builder.ResetUseWebsiteIcon();
                                AddToDatabase(database, builder.Build());
                                builder = null;
                            }
                        }
                        else if (category != null)
                        {
                            // Each category line adds a new label, even when the same name
                            // appeared before, because no names are looked up here. The value
                            // after the colon is not used.
                            labelId = AddToDatabase(database, new XLabel.Builder().SetName(category).Build());
                            color = GetNextColor();
                        }
                    }
                }
            }
        }
    }
}
