/*
 * Wraps a "file" element. Its name attribute holds the file name, and its text is the content
 * compressed with zlib and then Base64-encoded. Reading Data reverses both steps. The nested
 * Builder works on a copy of an element, sanitizing names and compressing data before wrapping the
 * result.
 */
using System;
using System.Collections;
using System.Xml.Linq;
using Ionic.Zlib;
using TallaTec.Support;

namespace TallaTec.Database.Xml
{
    public class XFile
    {
        public const string TAG = "file";

        private const string NAME_ATTR = "name";

        private XElement _element;

        public XElement Element => _element;
        /// <summary>
        /// A missing name attribute reads as "Unknown".
        /// </summary>
        public string Name => XUtils.GetStringAttribute(_element, NAME_ATTR, "Unknown");

        public byte[] Data
        {
            get
            {
                // Any decode or decompression exception is passed to D.Error and yields null; a
                // null from XUtils also yields null.
                try
                {
                    var data = XUtils.GetByteArrayValue(_element);
                    return data != null ? ZlibStream.UncompressBuffer(data) : null;
                }
                catch (Exception e)
                {
                    D.Error(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts characters of the stored Base64 text, not bytes of the decompressed content.
        /// </summary>
        public long Length => string.IsNullOrEmpty(_element.Value) ? 0 : _element.Value.Length;

        public XFile(XElement element)
        {
            _element = element;
        }

        public override bool Equals(object obj)
        {
            if (obj is XFile file)
            {
                // Compares decompressed bytes, so both files are decoded and decompressed on every
                // call.
                return file.Name == Name && StructuralComparisons.StructuralEqualityComparer.Equals(file.Data, Data);
            }

            return false;
        }

        public override int GetHashCode()
        {
            var result = Name.GetHashCode();
            if (_element.Value != null)
            {
                result = result * 31 + _element.Value.GetHashCode();
            }

            return result;
        }

        public class Builder
        {
            private XElement _element;

            public Builder()
            {
                _element = new XElement(TAG);
            }

            public Builder(XElement element)
            {
                // Copying the element means edits through the builder never change the source
                // element.
                _element = new XElement(element);
            }

            public Builder(XFile file)
            {
                _element = new XElement(file.Element);
            }

            public XFile Build()
            {
                return new XFile(_element);
            }

            public Builder SetName(string name)
            {
                _element.SetAttributeValue(NAME_ATTR, XUtils.SanitizeText(name));
                return this;
            }

            public Builder SetData(byte[] data)
            {
                try
                {
                    // On failure the exception goes to D.Error and the element keeps its previous
                    // text, while the builder is still returned for chaining.
                    var compressed = ZlibStream.CompressBuffer(data);
                    _element.Value = Convert.ToBase64String(compressed);
                }
                catch (Exception e)
                {
                    D.Error(e);
                }

                return this;
            }
        }
    }
}
