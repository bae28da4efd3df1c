/*
 * Holds a hotkey as a modifier ("special") key plus a main key. DataContract serialization writes
 * them as specialKey and key, and the value-based Equals and GetHashCode let equal hotkeys match
 * in comparisons and hashed collections.
 */
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace HotKeysDefinition
{
    [DataContract]
    public class Hotkey
    {
        public Hotkey(Keys specialKey, Keys key)
        {
            SpecialKey = specialKey;
            Key = key;
        }

        [DataMember(Name = "specialKey")]
        public Keys SpecialKey { get; private set; }
        [DataMember(Name = "key")]
        public Keys Key;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as Hotkey;

            if (other == null)
            {
                return false;
            }

            // Both fields must match, so (Control, A) and (A, Control) are different hotkeys.
            return other.SpecialKey == SpecialKey && Key == other.Key;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 13;
                // Keys.None hashes as 0, so a (None, None) hotkey hashes to (13*7+0)*7+0 = 637.
                hash = (hash*7) + SpecialKey.GetHashCode();
                hash = (hash*7) + Key.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Returns false only when both keys are None, which is the attribute's default when no
        /// shortcut is given.
        /// </summary>
        public bool IsDefined()
        {
            return (SpecialKey != Keys.None || Key != Keys.None);
        }
    }
}
