/*
 * Distinct integer codes from 1 to 9, one per kind of background job, such as load, save, sync,
 * backup or export.
 */
namespace TallaTec.Models
{
    /// <summary>
    /// Configs for async jobs
    /// </summary>
    public static class TaskConfig
    {
        public const int ERASE_WHAT = 0x01;
        public const int LOAD_WHAT = 0x02;
        public const int SAVE_WHAT = 0x03;

        public const int SYNC_WHAT = 0x04;

        public const int RESTORE_WHAT = 0x05;
        public const int BACKUP_WHAT = 0x06;
        public const int IMPORT_WHAT = 0x07;
        public const int EXPORT_WHAT = 0x08;

        public const int AUTO_BACKUP_WHAT = 0x09;
    }
}
