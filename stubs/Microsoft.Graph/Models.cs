/*
 * Stand-in for the resource types of the Microsoft Graph .NET SDK v4 (package Microsoft.Graph), with only the
 * properties the OneDrive driver reads or sets. They are read from Graph's JSON by Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class User
    {
        public string DisplayName { get; set; }
        public string UserPrincipalName { get; set; }
    }

    public class DriveItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
        public File File { get; set; }
    }

    public class File
    {
        public Hashes Hashes { get; set; }
    }

    public class Hashes
    {
        public string Sha1Hash { get; set; }
    }

    public class UploadSession
    {
        public string UploadUrl { get; set; }
    }

    public class DriveItemUploadableProperties
    {
        public string ODataType { get; set; }
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class UploadResult<T>
    {
        public T ItemResponse { get; set; }
        public bool UploadSucceeded => ItemResponse != null;
    }
}
