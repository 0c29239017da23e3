/*
 * Entry key/value pair; the value also carries a protection flag.
 */
namespace TallaTec.Imports
{
    public sealed class KeePassString
    {
        public string Key { get; set; }
        
        public KeePassValue Value { get; set; }
    }
}
