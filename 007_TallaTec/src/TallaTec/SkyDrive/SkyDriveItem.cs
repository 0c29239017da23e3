/*
 * Wraps one item's JSON dictionary and exposes its values by key as strings. Each property reads
 * the dictionary on access, so a missing key throws KeyNotFoundException and a non-string value
 * yields null.
 */
using System.Collections.Generic;

namespace TallaTec.SkyDrive
{
    class SkyDriveItem
    {
        private readonly IDictionary<string, object> jsonObject;

        public SkyDriveItem(IDictionary<string, object> jsonObject)
        {
            this.jsonObject = jsonObject;
        }

        public string Id => jsonObject["id"] as string;
        public string Name => jsonObject["name"] as string;
        public string Description => jsonObject["description"] as string;
        public string ParentId => jsonObject["parent_id"] as string;
        public string UploadLocation => jsonObject["upload_location"] as string;
        public string Type => jsonObject["type"] as string;
        public string UpdatedTime => jsonObject["updated_time"] as string;

        /// <summary>
        /// True only when the type value is exactly "file", compared case-sensitively.
        /// </summary>
        public bool IsFile => Type == "file";
    }
}
