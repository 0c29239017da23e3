/*
 * The base of the CSV exports whose columns are known by their names: the first line of the file
 * names them (or Headers does, for an export without that line; a first line naming none of them
 * fails the import) and Columns tells what each holds:
 * the card's title, notes, login, password, website, one-time password, folder (a label) or star.
 * A column that Columns does not name becomes a field of its own, typed by its name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public abstract class ColumnCsvFormat : ImportFormatEx
    {
        protected const string TITLE = "title";
        protected const string NOTES = "notes";
        protected const string LOGIN = "login";
        protected const string PASSWORD = "password";
        protected const string URL = "url";
        protected const string OTP = "otp";
        protected const string LABEL = "label";
        protected const string STAR = "star";
        protected const string SKIP = "skip";

        // Column names of English and German exports whose vendor documents no column names.
        protected static readonly Dictionary<string, string> COMMON_COLUMNS = new Dictionary<string, string>
        {
            {"title", TITLE}, {"name", TITLE}, {"titel", TITLE}, {"account", TITLE}, {"description", TITLE}, {"beschreibung", TITLE},
            {"username", LOGIN}, {"user name", LOGIN}, {"user", LOGIN}, {"login", LOGIN}, {"login name", LOGIN}, {"benutzername", LOGIN}, {"benutzer", LOGIN},
            {"password", PASSWORD}, {"passwort", PASSWORD}, {"kennwort", PASSWORD},
            {"url", URL}, {"website", URL}, {"web site", URL}, {"webseite", URL}, {"internetadresse", URL},
            {"notes", NOTES}, {"note", NOTES}, {"comment", NOTES}, {"comments", NOTES}, {"notiz", NOTES}, {"notizen", NOTES}, {"kommentar", NOTES}, {"bemerkung", NOTES},
            {"folder", LABEL}, {"group", LABEL}, {"category", LABEL}, {"ordner", LABEL}, {"gruppe", LABEL}, {"kategorie", LABEL},
            {"totp", OTP}, {"otp", OTP},
        };

        public override string DefaultExt => ".csv";

        /// <summary>What each column holds, by its name in lower case.</summary>
        protected abstract Dictionary<string, string> Columns { get; }

        /// <summary>The column names of an export that has no line naming them; null when it has one.</summary>
        protected virtual string[] Headers => null;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            string text;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }

            using (var parser = new TextFieldParser(new StringReader(text)))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.Delimiters = new[] {Headers == null ? GetDelimiter(text) : ","};
                var headers = Headers ?? parser.ReadFields() ?? new string[0];
                // A first line that names none of the columns is not this source's export.
                if (Headers == null && !headers.Any(h => Columns.ContainsKey(h.Trim().ToLowerInvariant())))
                {
                    throw new InvalidDataException(StringModel.GetString("wrong_database_format_error"));
                }

                while (!parser.EndOfData)
                {
                    try
                    {
                        var fields = parser.ReadFields();
                        if (fields != null)
                        {
                            AddLine(database, headers, fields);
                        }
                    }
                    catch (Exception ex)
                    {
                        D.Error(ex);
                    }
                }
            }
        }

        // The delimiter the line naming the columns uses most: comma, semicolon or tab.
        private static string GetDelimiter(string text)
        {
            var end = text.IndexOfAny(new[] {'\r', '\n'});
            var line = end < 0 ? text : text.Substring(0, end);
            return new[] {",", ";", "\t"}.OrderByDescending(d => line.Count(c => c == d[0])).First();
        }

        protected virtual void AddLine(XDatabase database, string[] headers, string[] fields)
        {
            D.Func();

            var builder = new XCard.Builder();
            var length = Math.Min(headers.Length, fields.Length);
            for (var i = 0; i < length; i++)
            {
                if (!string.IsNullOrEmpty(fields[i]))
                {
                    var header = headers[i].Trim();
                    Columns.TryGetValue(header.ToLowerInvariant(), out var column);
                    AddValue(database, builder, column, header, fields[i]);
                }
            }

            AddToDatabase(database, builder.Build());
        }

        protected virtual void AddValue(XDatabase database, XCard.Builder builder, string column, string header, string value)
        {
            switch (column)
            {
                case TITLE:
                    builder.SetTitle(value);
                    break;
                case NOTES:
                    builder.SetNotes(value);
                    break;
                case LOGIN:
                    builder.AddField(StringModel.GetString("login_field"), value, XTypeUtils.LOGIN_TYPE);
                    break;
                case PASSWORD:
                    builder.AddField(StringModel.GetString("password_field"), value, XTypeUtils.PASSWORD_TYPE);
                    break;
                case URL:
                    builder.AddField(StringModel.GetString("url_field"), value, XTypeUtils.WEBSITE_TYPE);
                    break;
                case OTP:
                    builder.AddField(StringModel.GetString("one_time_password_field"), value, XTypeUtils.ONE_TIME_PASSWORD_TYPE);
                    break;
                case LABEL:
                    builder.AddLabel(AddLabel(database, value)).SetColor(GetCardColor(value)).ResetUseWebsiteIcon();
                    break;
                case STAR:
                    builder.SetHasStar(value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
                    break;
                case SKIP:
                    break;
                default:
                    var name = header.Replace('_', ' ');
                    name = name.Length > 0 ? char.ToUpper(name[0]) + name.Substring(1) : name;
                    builder.AddField(name, value, GuessFieldType(name));
                    break;
            }
        }
    }
}
