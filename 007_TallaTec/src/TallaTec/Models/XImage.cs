/*
 * Wraps an image element that holds the raw bytes as Base64 text, with no compression. Equality
 * compares the decoded bytes, while the hash uses the stored text.
 */
using System;
using System.Collections;
using System.Xml.Linq;

namespace TallaTec.Models {
    public class XImage {
        public const string TAG = "image";

        private XElement _element;
        public XElement Element => _element;
        public byte[] Data {
            get {
                try {
                    // A decode failure is logged and returns null instead of throwing.
                    return XUtils.GetByteArrayValue(_element);
                } catch (Exception e) {
                    D.Error(e);

                    return null;
                }
            }
        }
        /// <summary>
        /// Character count of the Base64 text: 3 image bytes encode to 4 characters, so Length is
        /// 4.
        /// </summary>
        public long Length => string.IsNullOrEmpty(_element.Value) ? 0 : _element.Value.Length;

        public XImage(XElement element) {
            _element = element;
        }

        public override bool Equals(object obj) {
            if (obj is XImage ximage) {
                return StructuralComparisons.StructuralEqualityComparer.Equals(ximage.Data, Data);
            }
            return false;
        }

        public override int GetHashCode() {
            return _element.Value == null ? 0 : _element.Value.GetHashCode();
        }

        public class Builder {
            private XElement _element;

            public Builder() {
                this._element = new XElement(TAG);
            }

            public Builder(XElement element) {
                // The copy constructor deep-copies the element, so the builder never edits its
                // source.
                _element = new XElement(element);
            }

            public Builder(XImage image) {
                _element = new XElement(image.Element);
            }

            public XImage Build() {
                return new XImage(_element);
            }

            public Builder SetData(byte[] data) {
                try {
                    _element.Value = Convert.ToBase64String(data);
                } catch (Exception e) {
                    // Unlike the Data getter, this logs the failure and rethrows it, so callers
                    // see it. SetData(null) throws ArgumentNullException from Convert.
                    D.Error(e);

                    throw;
                }

                return this;
            }
        }
    }
}
