/*
 * Reads an embedded resource stream and returns its payload, DES-decrypting and then
 * deflate-decompressing it as a flag byte in its header requires. ReadResource is the entry point.
 * It decodes under a static lock, and decodes without the lock if acquiring it throws
 * HostProtectionException. DecodeResource writes into two shared static MemoryStreams, one for
 * decrypted and one for inflated data, and rewinds each to position 0 on every call. The DES key
 * is read from the stream, or taken from the executing assembly's public key token when the stored
 * key bytes are all zero.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Threading;

namespace ClayMeshing
{
	internal class ResourceDecoder
	{
		private static readonly object SyncRoot;

		private static readonly int DecryptCapacity;

		private static readonly int InflateCapacity;

		private static readonly MemoryStream DecryptBuffer = null;

		private static readonly MemoryStream InflateBuffer = null;

		private static readonly byte Marker;

		/// <summary>
		/// Creates both buffers empty and stores MaxValue and MinValue as capacity values, which
		/// DecodeResource compares against.
		/// </summary>
		static ResourceDecoder()
		{
			bool noDecryptBuffer = ResourceDecoder.DecryptBuffer == null;
			if (noDecryptBuffer)
			{
				ResourceDecoder.DecryptBuffer = new MemoryStream(0);
			}
			bool noInflateBuffer = ResourceDecoder.InflateBuffer == null;
			if (noInflateBuffer)
			{
				ResourceDecoder.InflateBuffer = new MemoryStream(0);
			}
			ResourceDecoder.DecryptCapacity = 2147483647;
			ResourceDecoder.InflateCapacity = -2147483648;
			ResourceDecoder.SyncRoot = new object();
		}

		/// <summary>
		/// Returns the simple name, the text before the first comma of FullName: "Foo,
		/// Culture=neutral" gives "Foo".
		/// </summary>
		private static string GetAssemblyName(Assembly assembly)
		{
			string fullName = assembly.FullName;
			int commaIndex = fullName.IndexOf(',');
			bool hasComma = commaIndex >= 0;
			if (hasComma)
			{
				fullName = fullName.Substring(0, commaIndex);
			}
			return fullName;
		}

		/// <summary>
		/// Looks for the token in either casing and returns null when it reads "null". Otherwise it
		/// parses 16 hex digits into a long and reverses BitConverter's bytes, so on a
		/// little-endian machine "0011223344556677" becomes bytes 00, 11, …, 77 in text order. Any
		/// parse or index failure also returns null.
		/// </summary>
		private static byte[] GetPublicKeyToken(Assembly assembly)
		{
			byte[] result;
			try
			{
				string fullName = assembly.FullName;
				int tokenIndex = fullName.IndexOf("PublicKeyToken=");
				bool notFound = tokenIndex < 0;
				if (notFound)
				{
					tokenIndex = fullName.IndexOf("publickeytoken=");
				}
				bool stillNotFound = tokenIndex < 0;
				if (stillNotFound)
				{
					result = null;
					return result;
				}
				// Both casings of the marker have the same length, so one offset serves either
				// match.
				tokenIndex += "PublicKeyToken=".Length;
				bool isNull = fullName[tokenIndex] == 'n' || fullName[tokenIndex] == 'N';
				if (isNull)
				{
					result = null;
					return result;
				}
				string value = fullName.Substring(tokenIndex, 16);
				long token = long.Parse(value, System.Globalization.NumberStyles.HexNumber);
				byte[] bytes = BitConverter.GetBytes(token);
				Array.Reverse(bytes);
				result = bytes;
				return result;
			}
			catch
			{
			}
			result = null;
			return result;
		}

		internal static byte[] ReadResourceLocked(Stream stream)
		{
			bool lockTaken = false;
			byte[] result;
			try
			{
				// The ref overload sets lockTaken only when the lock is actually acquired, so the
				// finally block releases only a lock this call holds.
				Monitor.Enter(ResourceDecoder.SyncRoot, ref lockTaken);
				result = ResourceDecoder.DecodeResource(97L, stream);
			}
			finally
			{
				bool taken = lockTaken;
				if (taken)
				{
					Monitor.Exit(ResourceDecoder.SyncRoot);
				}
			}
			return result;
		}

		internal static byte[] ReadResource(long resourceKey, Stream stream)
		{
			byte[] result;
			try
			{
				result = ResourceDecoder.ReadResourceLocked(stream);
			}
			catch (HostProtectionException)
			{
				// Decodes without synchronization, into the same shared buffers.
				result = ResourceDecoder.DecodeResource(97L, stream);
			}
			return result;
		}

		internal static byte[] DecodeResource(long resourceKey, Stream stream)
		{
			Stream source = stream;
			MemoryStream output = null;
			// The first three header bytes are skipped unread.
			for (int i = 1; i < 4; i++)
			{
				int header = stream.ReadByte();
			}
			// The flag byte is complemented before testing: 0xF5 becomes 0x0A as its low byte,
			// which sets both bit 2 (encrypted) and bit 8 (compressed).
			ushort flags = (ushort)stream.ReadByte();
			flags = (ushort)(~flags);
			bool encrypted = (flags & 2) != 0;
			if (encrypted)
			{
				DESCryptoServiceProvider des = new DESCryptoServiceProvider();
				// The next 16 bytes are the 8-byte IV followed by the 8-byte key.
				byte[] iv = new byte[8];
				int ivRead = stream.Read(iv, 0, 8);
				des.IV = iv;
				byte[] key = new byte[8];
				stream.Read(key, 0, 8);
				bool emptyKey = true;
				byte[] keyBytes = key;
				for (int j = 0; j < keyBytes.Length; j++)
				{
					byte b = keyBytes[j];
					bool nonZero = b > 0;
					if (nonZero)
					{
						emptyKey = false;
						break;
					}
				}
				bool useToken = emptyKey;
				if (useToken)
				{
					key = ResourceDecoder.GetPublicKeyToken(Assembly.GetExecutingAssembly());
				}
				des.Key = key;
				bool noDecryptBuffer = ResourceDecoder.DecryptBuffer == null;
				if (noDecryptBuffer)
				{
					bool defaultCapacity = ResourceDecoder.DecryptCapacity == 2147483647;
					if (defaultCapacity)
					{
						ResourceDecoder.DecryptBuffer.Capacity = (int)stream.Length;
					}
					else
					{
						ResourceDecoder.DecryptBuffer.Capacity = ResourceDecoder.DecryptCapacity;
					}
				}
				// Rewinding makes each call write its decrypted data from the start of the shared
				// buffer.
				ResourceDecoder.DecryptBuffer.Position = 0L;
				using (ICryptoTransform cryptoTransform = des.CreateDecryptor())
				{
					int inputBlockSize = cryptoTransform.InputBlockSize;
					int outputBlockSize;
					byte[] outputBlock = new byte[outputBlockSize = cryptoTransform.OutputBlockSize];
					byte[] inputBlock = new byte[cryptoTransform.InputBlockSize];
					int position = (int)stream.Position;
					// Full blocks are decrypted while more than one block remains, and the
					// remainder goes to TransformFinalBlock, which removes padding. With 8-byte
					// blocks, position 20 and length 44, position advances to 28, then 36, then
					// stops, leaving a final 8-byte block.
					while ((long)(position + inputBlockSize) < stream.Length)
					{
						stream.Read(inputBlock, 0, inputBlockSize);
						int written = cryptoTransform.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
						ResourceDecoder.DecryptBuffer.Write(outputBlock, 0, written);
						position += inputBlockSize;
					}
					stream.Read(inputBlock, 0, (int)(stream.Length - (long)position));
					byte[] finalBlock = cryptoTransform.TransformFinalBlock(inputBlock, 0, (int)(stream.Length - (long)position));
					ResourceDecoder.DecryptBuffer.Write(finalBlock, 0, finalBlock.Length);
					// The decrypted buffer becomes the input for inflation, and the output if
					// there is no compression.
					source = ResourceDecoder.DecryptBuffer;
					source.Position = 0L;
					output = ResourceDecoder.DecryptBuffer;
				}
			}
			bool compressed = (flags & 8) != 0;
			if (compressed)
			{
				bool noInflateBuffer = ResourceDecoder.InflateBuffer == null;
				if (noInflateBuffer)
				{
					bool defaultCapacity = ResourceDecoder.InflateCapacity == -2147483648;
					if (defaultCapacity)
					{
						ResourceDecoder.InflateBuffer.Capacity = (int)source.Length * 2;
					}
					else
					{
						ResourceDecoder.InflateBuffer.Capacity = ResourceDecoder.InflateCapacity;
					}
				}
				ResourceDecoder.InflateBuffer.Position = 0L;
				// Reads 1000-byte chunks and stops after the first read that returns fewer bytes
				// than a full chunk.
				DeflateStream deflateStream = new DeflateStream(source, CompressionMode.Decompress);
				int bufferSize = 1000;
				byte[] buffer = new byte[bufferSize];
				int read;
				do
				{
					read = deflateStream.Read(buffer, 0, bufferSize);
					bool any = read > 0;
					if (any)
					{
						ResourceDecoder.InflateBuffer.Write(buffer, 0, read);
					}
				}
				while (read >= bufferSize);
				output = ResourceDecoder.InflateBuffer;
			}
			bool decoded = output != null;
			byte[] result;
			if (decoded)
			{
				result = output.ToArray();
			}
			else
			{
				// When neither flag is set, the rest of the stream is returned unchanged.
				byte[] rest = new byte[stream.Length - stream.Position];
				int restRead = stream.Read(rest, 0, rest.Length);
				result = rest;
			}
			return result;
		}
	}
}
