/*
 * Metadata mapping; only the UUID of the entry-templates group is read.
 */
namespace TallaTec.Imports
{
    public sealed class KeePassMeta
    {
        public string EntryTemplatesGroup { get; set; }
    }
}
