/*
 * Wraps a file element whose text is the Base64 of zlib-compressed bytes and whose name is stored
 * as an attribute. Builder edits a deep copy of its source element, so the original is never
 * touched, and Build wraps that copy in a new XFile. Data decodes the text through XUtils and
 * decompresses it on every read.
 */
using Ionic.Zlib;
using System;
using System.Collections;
using System.Xml.Linq;

namespace TallaTec.Models {
    public class XFile {
        public const string TAG = "file";
        private const string NAME_ATTR = "name";

        private XElement _element;
        public XElement Element => _element;
        public string Name => XUtils.GetStringAttribute(_element, NAME_ATTR, "Unknown");

        public byte[] Data {
            get {
                try {
                    byte[] data = XUtils.GetByteArrayValue(_element);
                    // Missing data gives null, and bad input is logged and also gives null.
                    return data != null ? ZlibStream.UncompressBuffer(data) : null;
                } catch (Exception e) {
                    D.Error(e);

                    return null;
                }
            }
        }
        /// <summary>
        /// Counts the characters of the stored encoded text, not the bytes of the file.
        /// </summary>
        public long Length => string.IsNullOrEmpty(_element.Value) ? 0 : _element.Value.Length;

        public XFile(XElement element) {
            _element = element;
        }

        public override bool Equals(object obj) {
            if (obj is XFile xfile) {
                // Two files are equal when their names match and their decompressed contents match
                // element by element. A null on both sides also counts as equal.
                return xfile.Name == Name && StructuralComparisons.StructuralEqualityComparer.Equals(xfile.Data, Data);
            }
            return false;
        }

        public override int GetHashCode() {
            int hash = Name.GetHashCode();

            if (_element.Value != null) {
                hash = hash * 31 + _element.Value.GetHashCode();
            }

            return hash;
        }

        public class Builder {
            private XElement _element;

            public Builder() {
                this._element = new XElement(TAG);
            }

            public Builder(XElement element) {
                _element = new XElement(element);
            }

            public Builder(XFile file) {
                _element = new XElement(file.Element);
            }

            public XFile Build() {
                return new XFile(_element);
            }

            public Builder SetName(string name) {
                _element.SetAttributeValue(NAME_ATTR, XUtils.SanitizeText(name));

                return this;
            }

            public Builder SetData(byte[] data) {
                try {
                    var compressed = ZlibStream.CompressBuffer(data);
                    _element.Value = Convert.ToBase64String(compressed);
                } catch (Exception e) {
                    D.Error(e);
                }
                
                return this;
            }
        }
    }
}
