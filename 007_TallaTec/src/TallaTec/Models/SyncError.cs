using TallaTec.Clouds;

namespace TallaTec.Models
{
    /// <summary>The values of DatabaseModel.LastSyncError: 0 after a good sync, else the SyncException's error.</summary>
    public static class SyncError
    {
        public const int None = 0;
        public const int Unknown = SyncException.UNKNOWN_ERROR;
        public const int Authentication = SyncException.AUTHENTICATION_ERROR;
        public const int PasswordMismatch = SyncException.PASSWORDS_MISMATCH_ERROR;
    }
}
