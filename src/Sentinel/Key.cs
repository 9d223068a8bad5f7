/*
 * Identifies a key by number and type; NewSoftwareKey gives number zero, which IsNewKey reports as
 * new.
 */
namespace Caldato.Sentinel
{
    public class Key
    {
        public ulong Number { get; set; }

        public KeyType Type { get; set; }

        public static Key NewSoftwareKey() => new Key() { Number = 0, Type = KeyType.Software };

        public bool IsNewKey() => Number == 0;
    }
}
