/*
 * Loads one embedded manifest resource, named with the assembly name written twice, removes an
 * optional DES layer and an optional Deflate layer, and keeps the resulting bytes for string
 * lookups by offset. The static constructor runs the decoding once, before the first DecodeString
 * call, so every lookup reads the same buffer.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;

using System.Security.Cryptography;

using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;

namespace ActivationClient
{
	internal class StringResources
	{
		internal static readonly byte[] ResourceData;

		static StringResources()
		{
			//Load the specified embeded resource, read the compression flag, the decrypt and/or decompress the contents.
			if (ResourceData == null)
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				Stream reader = assembly.GetManifestResourceStream(assembly.GetName().Name + assembly.GetName().Name);

				ResourceData = ResourceDecryptor.DecryptAndDecompress(reader);
			}
		}

		internal static string DecodeString(int offset)
		{
			int length = 0;

			// Lengths use a variable-size prefix. High bit clear means one byte, so 0x05 gives 5.
			// Top bits 10 mean two bytes with the top bit masked off, so 0x81 0x02 gives 258. Top
			// bits 11 mean four bytes with the top two bits masked off.
			if ((ResourceData[offset] & 0x80) == 0)
			{
				length = ResourceData[offset];
				offset++;
			}
			else if ((ResourceData[offset] & 0x40) == 0)
			{
				length = (ResourceData[offset] & ~0x80) << 8;
				length |= ResourceData[offset + 1];
				offset += 2;
			}
			else
			{
				length = (ResourceData[offset] & ~0xC0) << 24;
				length |= ResourceData[offset + 1] << 16;
				length |= ResourceData[offset + 2] << 8;
				length |= ResourceData[offset + 3];
				offset += 4;
			}

			if (length < 1)
				return string.Empty;

			// The length counts bytes, not characters, because UTF-16 takes two bytes per
			// character.
			string result = Encoding.Unicode.GetString(ResourceData, offset, length);

			// Interning makes repeated lookups of equal text return one shared string instance.
			return string.Intern(result);
		}
	}

	internal class ResourceDecryptor
	{
		internal static byte[] DecryptAndDecompress(Stream embeddedCacheStream)
		{
			// The first byte is a flag: bit 0 marks encryption and bit 1 marks compression. The
			// remaining bytes are the payload.
			byte flag = (byte)embeddedCacheStream.ReadByte();
			byte[] encryptedBytes = new byte[embeddedCacheStream.Length - 1];
			int count = embeddedCacheStream.Read(encryptedBytes, 0, encryptedBytes.Length);
			byte[] decryptedBytes = encryptedBytes;

			// When encrypted, payload bytes 0–7 are the IV and bytes 8–15 the key, and decryption
			// covers everything from byte 16 on. A key of all zero bytes is replaced with the
			// assembly's public key token.
			if ((flag & 0x01) != 0)
			{
				DESCryptoServiceProvider serviceProvider = new DESCryptoServiceProvider();
				byte[] eightBytes = new byte[8];
				System.Buffer.BlockCopy(encryptedBytes, 0, eightBytes, 0, 8);
				
				serviceProvider.IV = eightBytes;

				byte[] cryptKey = new byte[8];
				System.Buffer.BlockCopy(encryptedBytes, 8, cryptKey, 0, 8);

				bool allZeros = true;
				foreach (byte b in cryptKey)
				{
					if (b != 0)
					{
						allZeros = false;
						break;
					}
				}

				if (allZeros)
					cryptKey = System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();

				serviceProvider.Key = cryptKey;

				ICryptoTransform decryptor = serviceProvider.CreateDecryptor();
				decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 16, encryptedBytes.Length - 16);
			}

			if ((flag & 0x02) != 0)
			{
				try
				{
					MemoryStream stream = new MemoryStream(decryptedBytes);
					DeflateStream zip = new DeflateStream(stream, CompressionMode.Decompress);
					MemoryStream memory = new MemoryStream((int)stream.Length * 2);

					int size = 1000;
					byte[] bytes = new byte[size];
					int read;
					// Copies in 1000-byte chunks and stops as soon as a read returns fewer bytes
					// than requested.
					while (true)
					{
						read = zip.Read(bytes, 0, size);
						if (read > 0)
							memory.Write(bytes, 0, read);
						if (read < size)
							break;
					}

					// A decompression exception is swallowed, and the bytes from the previous step
					// are returned as they are.
					decryptedBytes = memory.ToArray();
				}
				catch (Exception)
				{
				}

			}
			return decryptedBytes;
		}

	}
}
