/*
 * Wraps one parsed JSON object for a SkyDrive item and exposes its fields as string properties.
 * Each property is read on demand from the held dictionary, with no copying or validation at
 * construction.
 */
using System.Collections.Generic;

namespace SkyDrive
{
internal class SkyDriveItem
    {
        /// <summary>
        /// The reference is held, not copied, so later changes to the caller's dictionary show in
        /// property reads.
        /// </summary>
        private readonly IDictionary<string, object> jsonObject;

        public SkyDriveItem(IDictionary<string, object> jsonObject)
        {
            this.jsonObject = jsonObject;
        }

        public string Id
        {
            // The indexer throws KeyNotFoundException when the key is missing. "as string" turns a
            // present non-string value into null, and the other getters follow the same rule.
            get { return jsonObject["id"] as string; }
        }

        public string Name
        {
            get { return jsonObject["name"] as string; }
        }

        public string Description
        {
            get { return jsonObject["description"] as string; }
        }

        public string ParentId
        {
            get { return jsonObject["parent_id"] as string; }
        }

        public string UploadLocation
        {
            get { return jsonObject["upload_location"] as string; }
        }

        public string Type
        {
            get { return jsonObject["type"] as string; }
        }

        public string UpdatedTime
        {
            // Returned as the raw JSON string, not parsed into a date.
            get { return jsonObject["updated_time"] as string; }
        }

        public bool IsFile
        {
            // The comparison is exact and case-sensitive, so "File" or a null Type gives false.
            get { return Type == "file"; }
        }
    }
}
