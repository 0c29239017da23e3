/*
 * One field of a card: a name, a value, a type (XTypeUtils) and the autofill token it fills. The
 * value is the element's text. Password and expiry fields carry a score: the zxcvbn score (0-4) of a
 * password, the expiry time in milliseconds of an expiry field, stored with the MD5 of the value it
 * was computed for, so a changed value needs scoring again. Earlier values are kept in a history.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Database.Xml
{
    public class XField
    {
        public const string TAG = "field";

        private const string NAME_ATTR = "name";
        private const string TYPE_ATTR = "type";
        private const string AUTOFILL_ATTR = "autofill";
        private const string SCORE_ATTR = "score";
        private const string SCORE_HASH_ATTR = "score_hash";
        private const string HISTORY_ATTR = "history";

        private static readonly HashSet<string> TYPES = new HashSet<string>
        {
            XTypeUtils.TEXT_TYPE, XTypeUtils.LOGIN_TYPE, XTypeUtils.PASSWORD_TYPE, XTypeUtils.ONE_TIME_PASSWORD_TYPE,
            XTypeUtils.EXPIRY_TYPE, XTypeUtils.PIN_TYPE, XTypeUtils.NUMBER_TYPE, XTypeUtils.DATE_TYPE,
            XTypeUtils.WEBSITE_TYPE, XTypeUtils.PHONE_TYPE, XTypeUtils.EMAIL_TYPE, XTypeUtils.SECRET_TYPE,
            XTypeUtils.APPLICATION_TYPE
        };

        private readonly XElement _element;
        private readonly XCache _cache;

        public XElement Element => _element;
        public string Name => _cache.GetStringAttribute(NAME_ATTR, "");
        public string Value => _cache.GetStringValue("");
        public string Type => _cache.GetStringAttribute(TYPE_ATTR, XTypeUtils.TEXT_TYPE);
        public string Autofill => _cache.GetStringAttribute(AUTOFILL_ATTR, "");
        public bool HasValue => !string.IsNullOrEmpty(Value);

        /// <summary>The type, or text for a type this version does not know.</summary>
        public string ActualType => TYPES.Contains(Type) ? Type : XTypeUtils.TEXT_TYPE;

        public bool IsLogin => ActualType == XTypeUtils.LOGIN_TYPE;
        public bool IsPassword => ActualType == XTypeUtils.PASSWORD_TYPE;
        public bool IsOneTimePassword => ActualType == XTypeUtils.ONE_TIME_PASSWORD_TYPE;
        public bool IsExpiry => ActualType == XTypeUtils.EXPIRY_TYPE;
        public bool IsEmail => ActualType == XTypeUtils.EMAIL_TYPE;
        public bool IsNumber => ActualType == XTypeUtils.NUMBER_TYPE;
        public bool IsApplication => ActualType == XTypeUtils.APPLICATION_TYPE;

        /// <summary>Values that are masked on screen.</summary>
        public bool IsHidden => IsPassword || IsOneTimePassword || ActualType == XTypeUtils.PIN_TYPE ||
                                ActualType == XTypeUtils.SECRET_TYPE;

        /// <summary>Hidden values are not searched.</summary>
        public bool IsSearchable => !IsHidden;

        /// <summary>-1 until the field is scored.</summary>
        public long Score => _cache.GetLongAttribute(SCORE_ATTR, -1);

        public bool NeedsScoring => (IsPassword || IsExpiry) && HasValue &&
                                    (_element.Attribute(SCORE_ATTR) == null ||
                                     _cache.GetStringAttribute(SCORE_HASH_ATTR) != XUtils.GetMD5Hash(Value));

        public List<string> History => new XHistory(_cache.GetStringAttribute(HISTORY_ATTR)).Values();
        public bool HasHistory => History.Count != 0;

        public XField(XElement element)
        {
            _element = element;
            _cache = new XCache(element);
        }

        public long CalcScore()
        {
            if (IsPassword)
            {
                return PasswordStrengthModel.Instance.GetPasswordStrength(Value).Score;
            }

            if (IsExpiry)
            {
                var date = ExpiryUtils.GetExpiryDate(Value);
                return date.HasValue ? MiscUtils.ToMillis(date.Value) : 0;
            }

            return -1;
        }

        public bool ContainsText(string text) => StringUtils.EasyIndexOf(Value, text) >= 0;

        public override bool Equals(object obj)
        {
            return obj is XField field && field.Name == Name && field.Value == Value && field.Type == Type;
        }

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => $"XField '{Name}'";

        public class Builder
        {
            private readonly XElement _element;

            public Builder() : this(new XElement(TAG)) { }

            public Builder(XElement element)
            {
                _element = new XElement(element);
            }

            public Builder(XField field) : this(field.Element) { }

            public XField Build() => new XField(_element);

            public Builder SetName(string name)
            {
                _element.SetAttributeValue(NAME_ATTR, XUtils.SanitizeText(name));
                return this;
            }

            public Builder SetValue(string value)
            {
                _element.Value = XUtils.SanitizeText(value) ?? "";
                return this;
            }

            /// <summary>
            /// The value being replaced goes into the history under the time of the change.
            /// </summary>
            public Builder SetValue(string value, long modificationTime)
            {
                var oldValue = _element.Value;
                SetValue(value);
                if (!string.IsNullOrEmpty(oldValue) && oldValue != _element.Value)
                {
                    var history = new XHistory(XUtils.GetStringAttribute(_element, HISTORY_ATTR, null));
                    if (history.Put(oldValue, modificationTime))
                    {
                        _element.SetAttributeValue(HISTORY_ATTR, history.ToJson());
                    }
                }
                return this;
            }

            public Builder SetType(string type)
            {
                _element.SetAttributeValue(TYPE_ATTR, type);
                return this;
            }

            public Builder SetAutofill(string autofill)
            {
                _element.SetAttributeValue(AUTOFILL_ATTR, string.IsNullOrEmpty(autofill) ? null : autofill);
                return this;
            }

            public Builder SetScore(long score, string value)
            {
                _element.SetAttributeValue(SCORE_ATTR, score);
                _element.SetAttributeValue(SCORE_HASH_ATTR, XUtils.GetMD5Hash(value));
                return this;
            }

            public Builder ClearHistory()
            {
                _element.SetAttributeValue(HISTORY_ATTR, null);
                return this;
            }
        }
    }
}
