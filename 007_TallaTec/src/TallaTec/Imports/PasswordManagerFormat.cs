/*
 * Reads an XML export whose root element holds repeated MyPassword elements, deserialized straight
 * from the stream with no text clean-up. Each entry becomes a card with the "key" symbol, no
 * website icon and its notes; every non-empty value is added as a field with a fixed name and type
 * in a set order. The entry's PwdType becomes a label, created once per distinct name with a color
 * registered at that time, and the card takes that color. Entries with no type get no label and
 * the color "dark_green".
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Support;

#endregion

namespace TallaTec.Imports
{
    [XmlRoot("ArrayOfMyPassword")]
    public sealed class ArrayOfMyPassword
    {
        [XmlElement("MyPassword")]
        public MyPassword[] Passwords { get; set; }
    }

    /// <summary>
    /// No property carries an XML attribute, so XmlSerializer maps each one to a child element with
    /// the same name; elements that are missing leave strings null and DateTime values at their
    /// default.
    /// </summary>
    public sealed class MyPassword
    {
        public string PwdType { get; set; }

        public string PwdSubject { get; set; }

        public string PwdUserID { get; set; }

        public string PwdPin1 { get; set; }

        public string PwdPin2 { get; set; }

        public string PwdMemWord { get; set; }

        public string PwdEmail { get; set; }

        public string PwdNotes { get; set; }

        public string PwdWebsite { get; set; }

        public string PwdPhone1 { get; set; }

        public string PwdCategory { get; set; }

        public string PwdCardIssuer { get; set; }

        public string PwdCardType { get; set; }

        public string PwdCardNumber { get; set; }

        public string PwdCardOwnerName { get; set; }

        public string PwdCardSecuCode { get; set; }

        public DateTime PwdCardValidFrom { get; set; }

        public DateTime PwdCardValidTo { get; set; }

        public string PwdCardPhone { get; set; }

        public string PwdBankName { get; set; }

        public string PwdBankAccNum { get; set; }

        public string PwdBankSortCode { get; set; }

        public string PwdBankIBAN { get; set; }

        public string PwdBankBIC { get; set; }

        public string PwdBankAddress1 { get; set; }

        public string PwdBankAddress2 { get; set; }

        public string PwdBankPhone { get; set; }
    }

    public class PasswordManagerFormat : ImportFormat
    {
        private const string NAME = "Password Manager (Vbfnet Apps)";

        /// <summary>
        /// No default extension is offered for this format.
        /// </summary>
        private const string DEFAULT_EXT = null;

        private const string EXPORT_INSTRUCTION =
            "- Start Password Manager app\r\n" +
            "- Enter your password and log in\r\n" +
            "- Export an unencrypted plain text to SkyDrive (see the instructions within 'Settings')\r\n" +
            "- Save the exported file to your computer";

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            var serializer = new XmlSerializer(typeof (ArrayOfMyPassword));
            var root = (ArrayOfMyPassword)serializer.Deserialize(stream);
            // Null entries inside the array are passed on and skipped in AddPassword.
            if (root != null && root.Passwords != null)
            {
                foreach (var password in root.Passwords)
                {
                    AddPassword(database, password);
                }
            }
        }

        private void AddPassword(XDatabase database, MyPassword pmPassword)
        {
            D.Func();
            if (pmPassword != null)
            {
                // The label is created before GetCardColor runs, so the color looked up for the
                // card is the one just registered for this type.
                var labelId = AddLabel(database, pmPassword.PwdType);
                var builder = new XCard.Builder()
                    .SetTitle(pmPassword.PwdSubject)
                    .SetSymbol("key")
                    .SetColor(GetCardColor(pmPassword.PwdType))
                    .ResetUseWebsiteIcon()
                    .SetNotes(pmPassword.PwdNotes);
                // The order of these calls sets the field order on the card; up to three fields
                // can share the name "Phone", taken from PwdPhone1, PwdCardPhone and PwdBankPhone.
                AddField(builder, "User ID", pmPassword.PwdUserID, "login");
                AddField(builder, "Password", pmPassword.PwdPin1, "password");
                AddField(builder, "Password 2", pmPassword.PwdPin2, "password");
                AddField(builder, "Mem. Word", pmPassword.PwdMemWord, "password");
                AddField(builder, "Email", pmPassword.PwdEmail, "email");
                AddField(builder, "Website", pmPassword.PwdWebsite, "website");
                AddField(builder, "Phone", pmPassword.PwdPhone1, "phone");
                AddField(builder, "Issued By", pmPassword.PwdCardIssuer, "text");
                AddField(builder, "Card Type", pmPassword.PwdCardType, "text");
                AddField(builder, "Card #", pmPassword.PwdCardNumber, "number");
                AddField(builder, "Owner Name", pmPassword.PwdCardOwnerName, "text");
                AddField(builder, "Secu. Code", pmPassword.PwdCardSecuCode, "password");
                // When both dates are equal, including when both elements are missing and so both
                // hold the default value, no expiry field is added; PwdCardValidFrom serves only
                // in this test and is never stored.
                if (pmPassword.PwdCardValidFrom != pmPassword.PwdCardValidTo)
                {
                    // The "d" format writes the date in the current culture's short date pattern.
                    AddField(builder, "Valid To", pmPassword.PwdCardValidTo.ToString("d"), "expiry");
                }
                AddField(builder, "Phone", pmPassword.PwdCardPhone, "phone");
                AddField(builder, "Bank", pmPassword.PwdBankName, "text");
                AddField(builder, "Account #", pmPassword.PwdBankAccNum, "number");
                AddField(builder, "Sort Code", pmPassword.PwdBankSortCode, "text");
                AddField(builder, "IBAN", pmPassword.PwdBankIBAN, "text");
                AddField(builder, "BIC", pmPassword.PwdBankBIC, "text");
                AddField(builder, "Address", pmPassword.PwdBankAddress1, "text");
                AddField(builder, "Address 2", pmPassword.PwdBankAddress2, "text");
                AddField(builder, "Phone", pmPassword.PwdBankPhone, "phone");
                if (labelId != 0)
                {
                    builder.AddLabel(labelId);
                }
                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Skips null and empty values, so an entry's card only lists the fields it actually has.
        /// </summary>
        private void AddField(XCard.Builder b, string name, string value, string type)
        {
            if (!string.IsNullOrEmpty(value))
            {
                b.AddField(name, value, type);
            }
        }

        /// <summary>
        /// Returns 0 for a null or empty name without creating a label; AddPassword attaches no
        /// label in that case.
        /// </summary>
        private int AddLabel(XDatabase database, string labelName)
        {
            D.Func();
            if (!string.IsNullOrEmpty(labelName))
            {
                int labelId;
                if (!_labelIds.ContainsKey(labelName))
                {
                    var item = new XLabel.Builder().SetName(labelName)
                        .Build();
                    labelId = AddToDatabase(database, item);
                    _labelIds.Add(labelName, labelId);
                    _colors.Add(labelName, GetNextColor());
                }
                else
                {
                    labelId = _labelIds[labelName];
                }
                return labelId;
            }
            return 0;
        }

        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }
            return "dark_green";
        }
    }
}
