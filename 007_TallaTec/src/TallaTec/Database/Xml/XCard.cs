/*
 * Wraps one card element from an XML document and reads its title, fields, images, files, labels
 * and notes through read-only properties. Most derived values (fields, websites, login, expiry and
 * so on) are computed on first access and stored in volatile fields of this instance, and nothing
 * in the class clears them afterwards. Search helpers combine the title, searchable fields, notes
 * and caller-supplied label names to match and preview cards. The nested Builder edits an XElement
 * in place and wraps it in a new XCard, so each built card starts with empty caches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec.Database.Xml
{
    public class XCard : XItem
    {
        public const string TAG = "card";
        /// <summary>
        /// Type falls back to this value when the card element has no type attribute.
        /// </summary>
        public const string CARD_TYPE = "card";
        public const string NOTE_TYPE = "note";

        private const string TITLE_ATTR = "title";
        private const string SYMBOL_ATTR = "symbol";
        private const string COLOR_ATTR = "color";
        private const string STAR_ATTR = "star";
        private const string TYPE_ATTR = "type";
        private const string TEMPLATE_ATTR = "template";
        private const string DELETED_ATTR = "deleted";
        private const string WEBSITE_ICON_ATTR = "website_icon";
        private const string AUTOFILL_ATTR = "autofill";
        private const string ARCHIVED_ATTR = "archived";

        private const string NOTES_TAG = "notes";
        private const string IMAGE_TAG = "image";
        private const string LABEL_ID_TAG = "label_id";
        private const string CUSTOM_ICON_TAG = "custom_icon";

        /// <summary>
        /// Marker stored in the string caches to mean "already looked up, nothing found", so null
        /// can keep meaning "not computed yet". The getters compare against it by reference and
        /// turn it back into null.
        /// </summary>
        private const string NOT_FOUND_VALUE = "not_found";

        private const string ON_AUTOFILL = "on";
        private const string OFF_AUTOFILL = "off";

        /// <summary>
        /// Boxed long so that null can mean "not computed"; Size fills it once.
        /// </summary>
        private volatile object _size;
        private volatile ReadOnlyCollection<XField> _fields;
        private volatile ReadOnlyCollection<XImage> _images;
        private volatile ReadOnlyCollection<XFile> _files;
        private volatile ReadOnlyCollection<int> _labelIds;
        private volatile string _notes;
        /// <summary>
        /// Boxed bool, null until HasWeakPasswords first runs.
        /// </summary>
        public volatile object _hasWeakPasswords;
        private volatile List<string> _domains;

        private volatile string _website;
        private volatile List<string> _websites;
        private volatile string _login;
        private volatile string _password;
        private volatile string _oneTimePassword;
        /// <summary>
        /// Boxed long, null until ExpiryMillis first runs; -1 is stored when no expiry field has a
        /// positive score.
        /// </summary>
        public volatile object _expiryMillis;

        public string Type => _cache.GetStringAttribute(TYPE_ATTR, CARD_TYPE);
        public string Title => _cache.GetStringAttribute(TITLE_ATTR, "");
        /// <summary>
        /// When the symbol or color attribute is missing, these defaults are returned.
        /// </summary>
        public string Symbol => _cache.GetStringAttribute(SYMBOL_ATTR, "default");
        public string Color => _cache.GetStringAttribute(COLOR_ATTR, "gray");

        /// <summary>
        /// Decoded from the custom_icon child element by XUtils; null when the card has no such
        /// element.
        /// </summary>
        public byte[] CustomIcon
        {
            get
            {
                var elem = _element.Element(CUSTOM_ICON_TAG);
                return elem != null ? XUtils.GetByteArrayValue(elem) : null;
            }
        }

        public bool HasStar => _cache.GetBoolAttribute(STAR_ATTR, false);
        /// <summary>
        /// These check for a child element directly and do not build the Images or Files
        /// collections.
        /// </summary>
        public bool HasImages => _element.Element(IMAGE_TAG) != null;
        public bool HasFiles => _element.Element(XFile.TAG) != null;
        public bool IsTemplate => _cache.GetBoolAttribute(TEMPLATE_ATTR, false);
        public bool IsDeleted => _cache.GetBoolAttribute(DELETED_ATTR, false);
        public bool IsArchived => _cache.GetBoolAttribute(ARCHIVED_ATTR, false);

        /// <summary>
        /// True only when the expiry time is still in the future and falls inside the warning
        /// window. A WarnExpiringCards setting of 0 means a 30-day window, which is 30 × 86,400,000
        /// = 2,592,000,000 ms. expiresInDays is a long, so the product is computed in long
        /// arithmetic and does not overflow int.
        /// </summary>
        public bool IsExpiring
        {
            get
            {
                if(ExpiryMillis > 0)
                {
                    long expiresInDays = Settings.Default.WarnExpiringCards;
                    var now = MiscUtils.CurrentTimeMillis(true);
                    return ExpiryMillis > now && ExpiryMillis < now + (expiresInDays != 0 ? expiresInDays : 30) * 24 * 60 * 60 * 1000;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Whole days until expiry, truncated by integer division: an expiry 1.5 days ahead gives
        /// 1, and one a few hours ahead gives 0. A date in the past gives 0 or a negative count.
        /// Cards with no expiry (ExpiryMillis of -1) also return 0.
        /// </summary>
        public long ExpiringInDays
        {
            get
            {
                if(ExpiryMillis > 0)
                {
                    var now = MiscUtils.CurrentTimeMillis(true);
                    return (ExpiryMillis - now) / (24 * 60 * 60 * 1000);
                }
                return 0;
            }
        }

        /// <summary>
        /// Compares the expiry time against the clock value that MiscUtils returns. Cards without a
        /// positive expiry are never reported as expired.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                if(ExpiryMillis > 0)
                {
                    var now = MiscUtils.CurrentTimeMillis(true);
                    return ExpiryMillis > 0 && ExpiryMillis < now;
                }
                else
                {
                    return false;
                }

            }
        }

        /// <summary>
        /// Three states. A missing or empty attribute gives null, the text "true" gives true, and
        /// any other text gives false. ResetUseWebsiteIcon returns the card to null.
        /// </summary>
        public bool? UseWebsiteIcon
        {
            get
            {
                var attrValue = _cache.GetStringAttribute(WEBSITE_ICON_ATTR, "");
                return string.IsNullOrEmpty(attrValue) ? (bool?) null : attrValue == "true" ;
            }
        }

        private static char[] WHITESPACE_CHARS = {' ', '\r', '\n', '\t'};
        private static char[] EOL_CHARS = {'\r', '\n'};

        /// <summary>
        /// Adds the lengths of the title, the notes, every field value and each image and file
        /// Length into one long, then caches the total. Example: a title of 5 characters, notes of
        /// 10 and two field values of 8 and 12 give 35 before images and files are added.
        /// </summary>
        public long Size
        {
            get
            {
                if (_size == null)
                {
                    long size = Title.Length;
                    size += Notes.Length;
                    foreach (var field in Fields)
                    {
                        size += field.Value.Length;
                    }
                    foreach (var image in Images)
                    {
                        size += image.Length;
                    }
                    foreach (var file in Files)
                    {
                        size += file.Length;
                    }
                    _size = size;
                }
                return (long)_size;
            }
        }

        /// <summary>
        /// One XField is created per field child, in document order. The same indices are used by
        /// the Builder's SetField*, DeleteField and MoveField methods.
        /// </summary>
        public ReadOnlyCollection<XField> Fields
        {
            get
            {
                if (_fields == null)
                {
                    var field = new List<XField>();
                    foreach (var elem in _element.Elements(XField.TAG))
                    {
                        field.Add(new XField(elem));
                    }
                    _fields = field.AsReadOnly();
                }
                return _fields;
            }
        }

        public ReadOnlyCollection<XImage> Images
        {
            get
            {
                if (_images == null)
                {
                    var images = new List<XImage>();
                    foreach (var elem in _element.Elements(IMAGE_TAG))
                    {
                        var img = new XImage(elem);
                        images.Add(img);
                    }
                    _images = images.AsReadOnly();
                }
                return _images;
            }
        }

        public ReadOnlyCollection<XFile> Files
        {
            get
            {
                if (_files == null)
                {
                    var files = new List<XFile>();
                    foreach (var elem in _element.Elements(XFile.TAG))
                    {
                        var file = new XFile(elem);
                        files.Add(file);
                    }
                    _files = files.AsReadOnly();
                }
                return _files;
            }
        }

        /// <summary>
        /// Keeps label ids in the order of their first appearance. It skips 0, which is also the
        /// value used when the element cannot be read as an int, and it skips repeated ids.
        /// Builder.SetLabels may write both of these; they are filtered out here on read.
        /// </summary>
        public ReadOnlyCollection<int> LabelIds
        {
            get
            {
                if (_labelIds == null)
                {
                    var labelIds = new List<int>();
                    foreach (var elem in _element.Elements(LABEL_ID_TAG))
                    {
                        var id = XUtils.GetIntValue(elem, 0);
                        if (id != 0 && !labelIds.Contains(id))
                        {
                            labelIds.Add(id);
                        }
                    }
                    _labelIds = labelIds.AsReadOnly();
                }
                return _labelIds;
            }
        }

        public string Notes
        {
            get
            {
                // A missing notes element is cached as the empty string, so Notes never returns
                // null and the search code can index into it directly.
                if (_notes == null)
                {
                    var elem = _element.Element(NOTES_TAG);
                    if (elem != null)
                    {
                        _notes = XUtils.GetStringValue(elem, "");
                    }
                    else
                    {
                        _notes = "";
                    }
                }
                return _notes;
            }
        }

        public bool HasNotes => !string.IsNullOrEmpty(Notes);

        /// <summary>
        /// A password field with a value and a score of 0 or 1 counts as weak. The loop stops at
        /// the first one found.
        /// </summary>
        public bool HasWeakPasswords
        {
            get
            {
                if (_hasWeakPasswords == null)
                {
                    var hasWeak = false;
                    foreach (var field in Fields)
                    {
                        if (field.HasValue && field.IsPassword)
                        {
                            var score = field.Score;
                            if (score == 0 || score == 1) {
                                hasWeak = true;
                                break;
                            }
                        }
                    }
                    _hasWeakPasswords = hasWeak;
                }
                return (bool)_hasWeakPasswords;
            }
        }

        /// <summary>
        /// This is not cached, so it reflects the current field scores each time it is read.
        /// Builder.Score rescoring uses the same per-field NeedsScoring test.
        /// </summary>
        public bool NeedsScoring
        {
            get
            {
                foreach (var field in Fields)
                {
                    if (field.NeedsScoring)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the card-level autofill attribute written by Builder.SetAutofill. "on" gives true,
        /// any other non-empty text gives false, and no attribute gives null.
        /// </summary>
        public bool? Autofill
        {
            get
            {
                var attrValue = _cache.GetStringAttribute(AUTOFILL_ATTR, "");
                return string.IsNullOrEmpty(attrValue) ? (bool?) null : attrValue == ON_AUTOFILL;
            }
        }

        /// <summary>
        /// One domain per website in Websites order. Empty results and repeated domains are
        /// dropped, so two URLs on the same domain add a single entry.
        /// </summary>
        public List<string> Domains
        {
            get
            {
                if (_domains == null)
                {
                    var domains = new List<string>();
                    foreach (var website in Websites)
                    {
                        var domain = MiscUtils.GetDomain(website);
                        if (!string.IsNullOrEmpty(domain) && !domains.Contains(domain))
                        {
                            domains.Add(domain);
                        }
                    }
                    _domains = domains;
                }
                return _domains;
            }
        }

        /// <summary>
        /// Prefers the first entry of Websites. Otherwise it falls back to the first valued field
        /// that is either of website type or plain text shaped like a URL, and that still matches
        /// the URL pattern after normalization. A card with neither is cached as NOT_FOUND_VALUE
        /// and returns null.
        /// </summary>
        public string Website
        {
            get
            {
                if (_website == null)
                {
                    var website = NOT_FOUND_VALUE;
                    if (Websites.Count > 0)
                    {
                        website = Websites[0];
                    }
                    else
                    {
                        foreach (var field in Fields)
                        {
                            if (field.HasValue)
                            {
                                if (field.Type == XTypeUtils.WEBSITE_TYPE
                                    || (field.Type == XTypeUtils.TEXT_TYPE && RegexUtils.URL_REGEX.IsMatch(field.Value)))
                                {
                                    var value = MiscUtils.NormalizeUrl(field.Value);
                                    if (RegexUtils.URL_REGEX.IsMatch(value))
                                    {
                                        website = value;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    _website = website;
                }
                return ReferenceEquals(_website, NOT_FOUND_VALUE) ? null : _website;
            }
        }

        /// <summary>
        /// Collects every valued URL-autofill field that is not an application field, in field
        /// order. Each value is normalized and kept only if it then matches the URL pattern.
        /// Duplicates are kept here; Domains removes them.
        /// </summary>
        public List<string> Websites
        {
            get
            {
                if (_websites == null)
                {
                    var websites = new List<string>();
                    foreach (var field in new List<XField>(Fields.Where(f => f.HasValue && f.Autofill == XTypeUtils.URL_AUTOFILL && !f.IsApplication)))
                    {
                        var value = MiscUtils.NormalizeUrl(field.Value);
                        if (RegexUtils.URL_REGEX.IsMatch(value))
                        {
                            websites.Add(value);
                        }
                    }
                    _websites = websites;
                }
                return _websites;
            }
        }

        /// <summary>
        /// Takes the first valued field whose autofill is the username kind. A miss is cached
        /// through NOT_FOUND_VALUE, so the search is not repeated on every read.
        /// </summary>
        public string Login
        {
            get
            {
                if (_login == null)
                {
                    var value = GetAutofillValue(XTypeUtils.USERNAME_AUTOFILL);
                    _login = value != null ? value : NOT_FOUND_VALUE;
                }
                return ReferenceEquals(_login, NOT_FOUND_VALUE) ? null : _login;
            }
        }

        /// <summary>
        /// Same lookup and caching as Login, using the current-password autofill kind.
        /// </summary>
        public string Password
        {
            get
            {
                if (_password == null)
                {
                    var value = GetAutofillValue(XTypeUtils.CURRENT_PASSWORD_AUTOFILL);
                    _password = value != null ? value : NOT_FOUND_VALUE;
                }
                return ReferenceEquals(_password, NOT_FOUND_VALUE) ? null : _password;
            }
        }

        public bool HasOneTimePassword => OneTimePassword != null;
        /// <summary>
        /// First tries a field with one-time-code autofill. Failing that, it uses the first valued
        /// field of one-time-password type, so a card with autofill off can still expose a code.
        /// </summary>
        public string OneTimePassword
        {
            get
            {
                if (_oneTimePassword == null)
                {
                    var value = GetAutofillValue(XTypeUtils.ONE_TIME_CODE_AUTOFILL);
                    if (value == null)
                    {
                        foreach (var field in Fields)
                        {
                            if (field.Type == XTypeUtils.ONE_TIME_PASSWORD_TYPE && field.HasValue)
                            {
                                value = field.Value;
                                break;
                            }
                        }
                    }
                    _oneTimePassword = value != null ? value : NOT_FOUND_VALUE;
                }
                return ReferenceEquals(_oneTimePassword, NOT_FOUND_VALUE) ? null : _oneTimePassword;
            }
        }

        /// <summary>
        /// For expiry fields the Score value is read as the expiry time in milliseconds. The first
        /// valued expiry field with a positive score wins; otherwise -1 is cached, and the expiry
        /// properties above treat -1 as "no expiry".
        /// </summary>
        public long ExpiryMillis
        {
            get
            {
                if (_expiryMillis == null)
                {
                    var result = -1L;
                    foreach (var field in Fields)
                    {
                        if (field.HasValue && field.IsExpiry)
                        {
                            var score = field.Score;
                            if (score > 0)
                            {
                                result = score;
                                break;
                            }
                        }
                    }
                    _expiryMillis = result;
                }
                return (long)_expiryMillis;
            }
        }

        public XCard(XElement element) : base(element) { }

        /// <summary>
        /// The XElement copy constructor makes a deep copy, so builders working on the clone leave
        /// the source item's element untouched.
        /// </summary>
        public static XCard Clone(XItem item) => new XCard(new XElement(item.Element));

        /// <summary>
        /// Returns the first field that has a value for the given autofill kind, or null when there
        /// is none. Empty fields are skipped even if their autofill matches.
        /// </summary>
        public string GetAutofillValue(string autofill)
        {
            var field = Fields.FirstOrDefault(f => f.HasValue && f.Autofill == autofill);
            return field == null ? null : field.Value;
        }

        /// <summary>
        /// Splits on spaces, tabs and line breaks and drops empty pieces: "  bank  pin\t" gives
        /// ["bank", "pin"]. A blank query gives an empty array.
        /// </summary>
        public static string[] GetSearchWords(string searchQuery) => searchQuery.Split(WHITESPACE_CHARS, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Every word must be found somewhere on the card (AND across words). An empty word array
        /// therefore matches every card.
        /// </summary>
        public bool SatisfiesSearch(string[] searchWords, IEnumerable<string> labelNames)
        {
            for (var i = 0; i < searchWords.Length; i++)
            {
                if (!ContainsWord(searchWords[i], labelNames))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks sources in this order: label names (which may be null), title, searchable fields,
        /// then notes. It returns on the first hit, so non-searchable fields never make a card
        /// match.
        /// </summary>
        private bool ContainsWord(string word, IEnumerable<string> labelNames)
        {
            if (labelNames != null)
            {
                foreach (var label in labelNames)
                {
                    if (StringUtils.EasyIndexOf(label, word) >= 0)
                    {
                        return true;
                    }
                }
            }

            if (StringUtils.EasyIndexOf(Title, word) >= 0)
            {
                return true;
            }

            foreach (var field in Fields)
            {
                if (field.IsSearchable && field.ContainsText(word))
                {
                    return true;
                }
            }

            if (StringUtils.EasyIndexOf(Notes, word) >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Words not in the title are preferred. The first such word that has a field or notes
        /// preview is returned at once. Preview text for a word that is only in the title is kept
        /// as a fallback, taken from the first title word whose preview is not null. Example: for
        /// ["bank", "1234"] with title "Bank card", the preview for "1234" wins if a field contains
        /// it; otherwise the "bank" preview, or null, is returned.
        /// </summary>
        public string GetSearchPreview(string[] searchWords)
        {
            string preview = null;
            for (var i = 0; i < searchWords.Length; i++)
            {
                if (StringUtils.EasyIndexOf(Title, searchWords[i]) >= 0)
                {
                    if (preview == null)
                    {
                        preview = GetWordPreview(searchWords[i]);
                    }
                }
                else
                {
                    var wordPreview = GetWordPreview(searchWords[i]);
                    if (wordPreview != null)
                    {
                        return wordPreview;
                    }
                }
            }
            return preview;
        }

        private const int MAX_NOTES_PREVIEW_LENGTH = 100;

        /// <summary>
        /// Returns the first line of the first searchable field containing the word. Failing that,
        /// it returns the first line of the notes text starting at the match and capped at 100
        /// characters: in notes of 250 characters, a match at 40 takes characters 40 to 139, and a
        /// match at 200 takes the last 50.
        /// </summary>
        public string GetWordPreview(string word)
        {
            foreach (var field in Fields)
            {
                if (field.IsSearchable && field.ContainsText(word))
                {
                    return GetFirstLine(field.Value);
                }
            }

            var notes = Notes;
            var i = StringUtils.EasyIndexOf(notes, word);
            if (i >= 0)
            {
                var length = Math.Min(notes.Length - i, MAX_NOTES_PREVIEW_LENGTH);
                notes = notes.Substring(i, length);
                return GetFirstLine(notes);
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-empty line: "\r\nabc\ndef" gives "abc". Text that is empty or made
        /// only of line breaks is returned unchanged.
        /// </summary>
        private string GetFirstLine(string text)
        {
            var lines = text.Split(EOL_CHARS, StringSplitOptions.RemoveEmptyEntries);
            return lines.Length == 0 ? text : lines[0];
        }

        public override string ToString() => $"XCard '{Title}' #{Id}";

        /// <summary>
        /// Lists only fields with values, one per line indented by two spaces, after a card title
        /// line.
        /// </summary>
        public override string ToNiceString()
        {
            var sb = new StringBuilder();
            sb.Append($"Card: '{Title}'");
            foreach (var field in Fields)
            {
                if (field.HasValue)
                {
                    sb.Append($"\n  {field.Name}: {field.Value}");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Title, then one "name: value" line per valued field, then the notes with no trailing
        /// line break added.
        /// </summary>
        public string AsPlainText()
        {
            var sb = new StringBuilder();
            sb.AppendLine(Title);
            foreach (var field in Fields)
            {
                if (field.HasValue)
                {
                    sb.AppendLine($"{field.Name}: {field.Value}");
                }
            }
            sb.Append(Notes);
            return sb.ToString();
        }

        /// <summary>
        /// Each setter changes _element in place and returns this so calls can be chained. Build,
        /// Build(timeStamp) and ScoreAndBuild stamp the element and wrap it in a new XCard.
        /// Temporary wraps it without stamping.
        /// </summary>
        public class Builder : XItem.Builder
        {
            public Builder(XElement element) : base(element) { }
            public Builder(XCard card) : base(card) { }

            /// <summary>
            /// Starts from an empty card element, which has no type attribute and so reads as
            /// CARD_TYPE.
            /// </summary>
            public Builder() : base(new XElement(TAG)) { }

            public XCard Build()
            {
                SetTimeStamp();
                return new XCard(_element);
            }

            public XCard Build(long timeStamp)
            {
                SetTimeStamp(timeStamp);
                return new XCard(_element);
            }

            /// <summary>
            /// Scoring runs before the time stamp, so the stamp is set after the field scores have
            /// been updated.
            /// </summary>
            public XCard ScoreAndBuild()
            {
                Score();
                SetTimeStamp();
                return new XCard(_element);
            }

            /// <summary>
            /// Returns a card over the same element without touching the time stamp, so later edits
            /// through this builder also change that card's element.
            /// </summary>
            public XCard Temporary() => new XCard(_element);

            /// <summary>
            /// Hides the base SetId so the chained call returns this Builder type rather than the
            /// base builder.
            /// </summary>
            public new Builder SetId(int id)
            {
                base.SetId(id);
                return this;
            }

            public Builder SetType(string type)
            {
                _element.SetAttributeValue(TYPE_ATTR, type);
                return this;
            }

            public Builder SetTitle(string title)
            {
                _element.SetAttributeValue(TITLE_ATTR, XUtils.SanitizeText(title));
                return this;
            }

            /// <summary>
            /// Picking a symbol sets website_icon to "false" and removes any custom icon, so the
            /// card falls back to symbol and color. SetColor does the same.
            /// </summary>
            public Builder SetSymbol(string symbol)
            {
                _element.SetAttributeValue(SYMBOL_ATTR, symbol);
                _element.SetAttributeValue(WEBSITE_ICON_ATTR, "false");
                DeleteCustomIcon();
                return this;
            }

            public Builder SetColor(string color)
            {
                _element.SetAttributeValue(COLOR_ATTR, color);
                _element.SetAttributeValue(WEBSITE_ICON_ATTR, "false");
                DeleteCustomIcon();
                return this;
            }

            /// <summary>
            /// The website icon and a custom icon are mutually exclusive here: turning one on
            /// removes the other.
            /// </summary>
            public Builder SetUseWebsiteIcon()
            {
                _element.SetAttributeValue(WEBSITE_ICON_ATTR, "true");
                DeleteCustomIcon();
                return this;
            }

            public Builder ResetUseWebsiteIcon()
            {
                _element.SetAttributeValue(WEBSITE_ICON_ATTR, null);
                return this;
            }

            /// <summary>
            /// The old icon and the website_icon attribute are removed first. If base64 encoding
            /// throws (for example on a null array), the exception is swallowed and the card is
            /// left with no custom icon at all.
            /// </summary>
            public Builder SetCustomIcon(byte[] icon)
            {
                DeleteCustomIcon();
                _element.SetAttributeValue(WEBSITE_ICON_ATTR, null);

                var elem = new XElement(CUSTOM_ICON_TAG);
                try
                {
                    elem.Value = Convert.ToBase64String(icon);
                    _element.Add(elem);
                }
                catch (Exception){}

                return this;
            }

            /// <summary>
            /// Copies the children into a list before removing them, because Elements() is
            /// enumerated lazily over the live tree and removing nodes during that walk can end it
            /// early.
            /// </summary>
            public void DeleteCustomIcon()
            {
                foreach (var elem in new List<XElement>(_element.Elements(CUSTOM_ICON_TAG)))
                {
                    elem.Remove();
                }
            }

            /// <summary>
            /// False removes the attribute instead of writing "false"; the reader's default of
            /// false then applies. The other flag setters below work the same way.
            /// </summary>
            public Builder SetHasStar(bool hasStar)
            {
                _element.SetAttributeValue(STAR_ATTR, (hasStar ? "true" : null));
                return this;
            }

            public Builder SetIsTemplate(bool isTemplate)
            {
                _element.SetAttributeValue(TEMPLATE_ATTR, (isTemplate ? "true" : null));
                return this;
            }

            public Builder SetIsDeleted(bool isDeleted)
            {
                _element.SetAttributeValue(DELETED_ATTR, (isDeleted ? "true" : null));
                return this;
            }

            public Builder SetIsArchived(bool isArchived)
            {
                _element.SetAttributeValue(ARCHIVED_ATTR, (isArchived ? "true" : null));
                return this;
            }

            /// <summary>
            /// Appends the given field's own element. Passing an element that already has a parent
            /// is left to XContainer.Add.
            /// </summary>
            public Builder AddField(XField field)
            {
                _element.Add(field.Element);
                return this;
            }

            public Builder AddField(string name, string value, string type)
            {
                var field = new XField.Builder().SetName(name).SetValue(value).SetType(type).Build();
                _element.Add(field.Element);
                return this;
            }

            public Builder AddField(string name, string value, string type, string autofill)
            {
                var field = new XField.Builder().SetName(name).SetValue(value).SetType(type)
                    .SetAutofill(autofill).Build();
                _element.Add(field.Element);
                return this;
            }

            /// <summary>
            /// The index counts only field children, matching the order of XCard.Fields. The field
            /// is rebuilt from its element and swapped in at the same position. An out-of-range
            /// index does nothing, as in the other index-based setters.
            /// </summary>
            public Builder SetFieldName(int index, string name)
            {
                var elem = GetChild(index, XField.TAG);
                if (elem != null)
                {
                    var field = new XField.Builder(elem).SetName(name).Build();
                    elem.ReplaceWith(field.Element);
                }
                return this;
            }

            /// <summary>
            /// The modification time is handed to the field builder together with the value.
            /// </summary>
            public Builder SetFieldValue(int index, string value, long modificationTime)
            {
                var elem = GetChild(index, XField.TAG);
                if (elem != null)
                {
                    var field = new XField.Builder(elem).SetValue(value, modificationTime).Build();
                    elem.ReplaceWith(field.Element);
                }
                return this;
            }

            public Builder SetFieldType(int index, string type)
            {
                var elem = GetChild(index, XField.TAG);
                if (elem != null)
                {
                    var field = new XField.Builder(elem).SetType(type).Build();
                    elem.ReplaceWith(field.Element);
                }
                return this;
            }

            public Builder SetFieldAutofill(int index, string autofill)
            {
                var elem = GetChild(index, XField.TAG);
                if (elem != null)
                {
                    var field = new XField.Builder(elem).SetAutofill(autofill).Build();
                    elem.ReplaceWith(field.Element);
                }
                return this;
            }

            public Builder DeleteField(int index)
            {
                var elem = GetChild(index, XField.TAG);
                if (elem != null)
                {
                    elem.Remove();
                }
                return this;
            }

            /// <summary>
            /// Copies the field and inserts the copy before the target when moving up or after it
            /// when moving down, then removes the original. Example: with A,B,C,D, moving 0 to 2
            /// gives B,C,A,D, and moving 3 to 1 gives A,D,B,C. Invalid or equal indices do nothing.
            /// </summary>
            public Builder MoveField(int from, int to)
            {
                var elements = new List<XElement>(_element.Elements(XField.TAG));
                if (from >= 0 && from < elements.Count && to >= 0 && to < elements.Count && from != to)
                {
                    var record1 = elements[from];
                    var record2 = new XElement(record1);
                    if (from > to)
                    {
                        elements[to].AddBeforeSelf(record2);
                    }
                    else
                    {
                        elements[to].AddAfterSelf(record2);
                    }
                    record1.Remove();
                }
                return this;
            }

            /// <summary>
            /// Returns the index-th child with the given tag, or null when index is negative or
            /// past the end.
            /// </summary>
            private XElement GetChild(int index, string tag)
            {
                var elements = _element.Elements(tag);
                var i = 0;
                foreach (var elem in elements)
                {
                    if (i == index)
                    {
                        return elem;
                    }
                    i++;
                }
                return null;
            }

            /// <summary>
            /// Rebuilds the field with its history cleared and keeps its position.
            /// </summary>
            public Builder ClearFieldHistory(int index)
            {
                var elem = GetChild(index, XField.TAG);
                if (elem != null)
                {
                    var field = new XField.Builder(elem).ClearHistory().Build();
                    elem.ReplaceWith(field.Element);
                }
                return this;
            }

            /// <summary>
            /// Images are stored as base64 text. If encoding throws, for example on a null array,
            /// the exception is swallowed and nothing is added.
            /// </summary>
            public Builder AddImage(byte[] image)
            {
                var elem = new XElement(IMAGE_TAG);
                try
                {
                    elem.Value = Convert.ToBase64String(image);
                    _element.Add(elem);
                }
                catch (Exception){}
                return this;
            }

            public Builder DeleteImage(int index)
            {
                var elem = GetChild(index, IMAGE_TAG);
                if (elem != null)
                {
                    elem.Remove();
                }
                return this;
            }

            /// <summary>
            /// Builds an XFile from the name and data, then appends it through the XFile overload.
            /// </summary>
            public Builder AddFile(string name, byte[] data)
            {
                var builder = new XFile.Builder();
                builder.SetName(name).SetData(data);
                var file = builder.Build();
                return AddFile(file);
            }

            public Builder AddFile(XFile file)
            {
                _element.Add(file.Element);
                return this;
            }

            public Builder DeleteFile(int index)
            {
                var elem = GetChild(index, XFile.TAG);
                if (elem != null)
                {
                    elem.Remove();
                }
                return this;
            }

            /// <summary>
            /// Removes only the first element whose id matches. Breaking right after the removal
            /// also stops walking the live Elements() sequence once it has been modified.
            /// </summary>
            public Builder RemoveLabel(int labelId)
            {
                foreach (var elem in _element.Elements(LABEL_ID_TAG))
                {
                    if (XUtils.GetIntValue(elem, 0) == labelId)
                    {
                        elem.Remove();
                        break;
                    }
                }
                return this;
            }

            /// <summary>
            /// Id 0 is ignored, consistent with LabelIds skipping it on read.
            /// </summary>
            public Builder AddLabel(int labelId)
            {
                if (labelId != 0)
                {
                    var elem = new XElement(LABEL_ID_TAG);
                    elem.Value = labelId.ToString();
                    _element.Add(elem);
                }
                return this;
            }

            /// <summary>
            /// Replaces every label element with one element per id in the given order, without
            /// filtering 0 or repeats.
            /// </summary>
            public Builder SetLabels(IEnumerable<int> labelIds)
            {
                foreach (var elem in new List<XElement>(_element.Elements(LABEL_ID_TAG)))
                {
                    elem.Remove();
                }

                foreach (var labelId in labelIds)
                {
                    var elem = new XElement(LABEL_ID_TAG);
                    elem.Value = labelId.ToString();
                    _element.Add(elem);
                }

                return this;
            }

            public Builder RemoveAllLabels()
            {
                foreach (var elem in new List<XElement>(_element.Elements(LABEL_ID_TAG)))
                {
                    elem.Remove();
                }
                return this;
            }

            public Builder SetNotes(string notes)
            {
                // The text passes through XUtils.SanitizeText before being written as the notes
                // element's value.
                _element.SetElementValue(NOTES_TAG, XUtils.SanitizeText(notes));
                return this;
            }

            /// <summary>
            /// Fields needing a score are rebuilt with the score CalcScore gives, together with the
            /// current value. The field list is copied first because ReplaceWith changes the
            /// children being enumerated.
            /// </summary>
            public Builder Score()
            {
                D.Func();
                foreach (var elem in new List<XElement>(_element.Elements(XField.TAG)))
                {
                    var field = new XField(elem);
                    if (field.NeedsScoring)
                    {
                        var builder = new XField.Builder(elem);
                        builder.SetScore(field.CalcScore(), field.Value);
                        field = builder.Build();
                        elem.ReplaceWith(field.Element);
                    }
                }
                return this;
            }

            /// <summary>
            /// First pass: each field keeps its stored autofill kind, or gets a guessed one if it
            /// has none, or if the caller passed a value and the field is marked "off". Second
            /// pass: the caller's choice, or else ShouldUseAutofill over the guesses, decides the
            /// outcome. "On" writes each detected kind into its field and sets the card attribute
            /// to "on"; "off" only sets the card attribute and leaves the fields unchanged.
            /// </summary>
            public Builder SetAutofill(bool? autofill = null)
            {
                D.Func();
                var fields = new List<XElement>(_element.Elements(XField.TAG));
                var autofills = new List<string>();
                for (var i = 0; i < fields.Count; i++)
                {
                    var field = new XField(fields[i]);
                    var detected = string.IsNullOrEmpty(field.Autofill) || (autofill != null && field.Autofill == OFF_AUTOFILL)
                        ? XAutofillUtils.GuessAutofill(field)
                        : field.Autofill;
                    autofills.Add(detected);
                }

                if (autofill ?? XAutofillUtils.ShouldUseAutofill(autofills))
                {
                    for (var i = 0; i < fields.Count; i++)
                    {
                        var builder = new XField.Builder(fields[i]);
                        builder.SetAutofill(autofills[i]);
                        var field = builder.Build();
                        fields[i].ReplaceWith(field.Element);
                    }
                    _element.SetAttributeValue(AUTOFILL_ATTR, ON_AUTOFILL);
                }
                else
                {
                    _element.SetAttributeValue(AUTOFILL_ATTR, OFF_AUTOFILL);
                }

                return this;
            }

            /// <summary>
            /// Touches only the first valued password field. If that field already holds the same
            /// password, nothing changes. Otherwise it gets the new value, with the current time as
            /// its modification time.
            /// </summary>
            public Builder UpdatePassword(string password)
            {
                foreach (var elem in new List<XElement>(_element.Elements(XField.TAG)))
                {
                    var field = new XField(elem);
                    if (field.HasValue && field.IsPassword)
                    {
                        if (field.Value == password)
                        {
                            break;
                        }
                        var builder = new XField.Builder(elem);
                        builder.SetValue(password, MiscUtils.CurrentTimeMillis(true));
                        field = builder.Build();
                        elem.ReplaceWith(field.Element);
                        break;
                    }
                }
                return this;
            }
        }
    }
}
