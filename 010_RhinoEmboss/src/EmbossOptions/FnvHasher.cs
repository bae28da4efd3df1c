/*
 * Computes a 32-bit FNV-1a hash of a string, one UTF-16 char at a time, with multiplication
 * wrapping at 32 bits.
 */
using System;
using System.Security.Cryptography;

namespace EmbossOptions
{
  /// <summary>
  /// Hashing class implementation
  /// </summary>
  internal sealed class FnvHasher
  {
    internal static UInt32 ComputeHash(String value)
    {
      UInt32 hash = 0;
      // A null string gives 0, while an empty string gives the offset basis 0x811c9dc5.
      if (value != null)
      {
        hash = 0x811c9dc5;
        for (Int32 index = 0; index < value.Length; index++)
        {
          hash = ((UInt32)value[index] ^ hash) * 0x01000193;
        }
      }
      return hash;
    }
  }
}
