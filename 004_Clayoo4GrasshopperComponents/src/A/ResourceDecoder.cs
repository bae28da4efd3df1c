/*
 * Turns a stream with a short header into a plain byte array, first DES-decrypting and then
 * Deflate-inflating the payload as a flags byte in that header selects. DecodeCore writes into two
 * static MemoryStreams that every call shares, so Decode holds SyncRoot for the whole decode. The
 * result is copied out with ToArray, so callers never keep a reference to those shared buffers.
 * When neither step is selected, the bytes after the header are returned as they are.
 */
namespace A {
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Globalization;
    internal class ResourceDecoder {
        /// <summary>
        /// Guards DecryptedBuffer and InflatedBuffer, which are emptied and refilled on every
        /// decode and so must not be used by two calls at once.
        /// </summary>
        private static readonly object SyncRoot;
        private static readonly MemoryStream DecryptedBuffer;
        private static readonly MemoryStream InflatedBuffer;
        static ResourceDecoder() {
            DecryptedBuffer = new MemoryStream(0);
            InflatedBuffer = new MemoryStream(0);
            SyncRoot = new object();
        }
        public ResourceDecoder() {
        }
        /// <summary>
        /// Parses the 16 hex digits after the token marker in the assembly's full name into 8
        /// bytes. On a little-endian machine, Array.Reverse puts them in the order they appear in
        /// the string, so "0123456789abcdef" gives 0x01, 0x23 … 0xef. It returns null when there is
        /// no marker or the token reads "null", and the empty catch also turns a short or non-hex
        /// token into null.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly) {
            try {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0) {
                    index = fullName.IndexOf("publickeytoken=");
                }
                if (index < 0) {
                    return null;
                }
                // 15 is the length of "PublicKeyToken=", so index now points at the first token
                // character.
                index += 15;
                if (fullName[index] == 'n' || fullName[index] == 'N') {
                    return null;
                }
                string token = fullName.Substring(index, 16);
                long value = long.Parse(token, NumberStyles.HexNumber);
                byte[] bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                return bytes;
            } catch {
            }
            return null;
        }
        internal static byte[] Decode(Stream stream) {
            byte[] result;
            object syncRoot;
            // The lock spans all of DecodeCore because both static buffers are reset and rewritten
            // inside it.
            Monitor.Enter(syncRoot = SyncRoot);
            try {
                result = DecodeCore(97L, stream);
            } finally {
                Monitor.Exit(syncRoot);
            }
            return result;
        }
        internal static byte[] DecodeSafe(long key, Stream stream) {
            try {
                return Decode(stream);
            } catch (System.Security.HostProtectionException) {
                return DecodeCore(97L, stream);
            }
        }
        /// <summary>
        /// The header is three ignored bytes and then one flags byte. The inverted flags select DES
        /// decryption (value 2) and inflation (value 8). Decryption runs first, so the inflater
        /// reads decrypted bytes.
        /// </summary>
        internal static byte[] DecodeCore(long key, Stream stream) {
            Stream source = stream;
            MemoryStream result = null;
            for (int i = 1; i < 4; i++) {
                stream.ReadByte();
            }
            ushort flags = (ushort)stream.ReadByte();
            // The byte is bit-inverted before testing: a raw 0xF5 becomes 0x0A, which selects both
            // steps. At end of stream, ReadByte's -1 casts to 0xFFFF and inverts to 0, so neither
            // step runs.
            flags = (ushort)~flags;
            if ((flags & 2) != 0) {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                // The 8-byte IV and then the 8-byte key follow the flags byte directly.
                stream.Read(iv, 0, 8);
                des.IV = iv;
                byte[] desKey = new byte[8];
                stream.Read(desKey, 0, 8);
                bool keyIsEmpty = true;
                foreach (byte value in desKey) {
                    if (value != 0) {
                        keyIsEmpty = false;
                        break;
                    }
                }
                // When all 8 stored key bytes are zero, the key comes from the executing
                // assembly's public key token instead.
                if (keyIsEmpty) {
                    desKey = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                des.Key = desKey;
                DecryptedBuffer.SetLength(0L);
                DecryptedBuffer.Position = 0L;
                ICryptoTransform transform = des.CreateDecryptor();
                int blockSize = transform.InputBlockSize;
                byte[] output = new byte[transform.OutputBlockSize];
                byte[] input = new byte[transform.InputBlockSize];
                // Full blocks are decrypted while more than one block remains. The last 1 to 8
                // bytes go to TransformFinalBlock, which removes the padding. Example: position
                // 20, length 60, block 8: the loop handles 20, 28, 36 and 44, and the final call
                // gets bytes 52 to 59.
                int position = (int)stream.Position;
                while (position + blockSize < stream.Length) {
                    stream.Read(input, 0, blockSize);
                    int written = transform.TransformBlock(input, 0, blockSize, output, 0);
                    DecryptedBuffer.Write(output, 0, written);
                    position += blockSize;
                }
                stream.Read(input, 0, (int)(stream.Length - position));
                byte[] lastBlock = transform.TransformFinalBlock(input, 0, (int)(stream.Length - position));
                DecryptedBuffer.Write(lastBlock, 0, lastBlock.Length);
                // The stream is rewound so that the inflate step, or the raw copy, starts at the
                // first decrypted byte.
                source = DecryptedBuffer;
                source.Position = 0L;
                result = DecryptedBuffer;
            }
            if ((flags & 8) != 0) {
                InflatedBuffer.SetLength(0L);
                InflatedBuffer.Position = 0L;
                // The inflater reads the original stream after the header, or the decrypted
                // buffer, in 1000-byte chunks, and stops after the first read shorter than a full
                // chunk.
                DeflateStream inflater = new DeflateStream(source, CompressionMode.Decompress);
                int bufferSize = 1000;
                byte[] buffer = new byte[bufferSize];
                int read;
                do {
                    read = inflater.Read(buffer, 0, bufferSize);
                    if (read > 0) {
                        InflatedBuffer.Write(buffer, 0, read);
                    }
                } while (read >= bufferSize);
                result = InflatedBuffer;
            }
            if (result != null) {
                return result.ToArray();
            }
            // With no step selected, everything after the four header bytes is copied unchanged.
            byte[] raw = new byte[stream.Length - stream.Position];
            stream.Read(raw, 0, raw.Length);
            return raw;
        }
    }
}
