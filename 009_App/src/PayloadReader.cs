using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

namespace App
{
    internal class PayloadReader
    {
        internal static byte[] ReadPayload(Stream stm)
        {
            // The first byte holds flags: bit 1 means decrypt, bit 2 means inflate. Decryption
            // always runs before inflation.
            byte builderArgs = (byte)stm.ReadByte();
            byte[] data = new byte[stm.Length - 1];
            int read = stm.Read(data, 0, data.Length);

            if ((builderArgs & 1) != 0)
            {
                DESCryptoServiceProvider simple = new DESCryptoServiceProvider();

                // Encrypted layout: 8-byte IV, then 8-byte key, then ciphertext from offset 16.
                byte[] IV = new byte[8];
                Buffer.BlockCopy(data, 0, IV, 0, 8);
                simple.IV = IV;

                byte[] Key = new byte[8];
                Buffer.BlockCopy(data, 8, Key, 0, 8);
                bool allZero = true;
                foreach (byte b in Key)
                    if (b != 0x0)
                    {
                        allZero = false;
                        break;
                    }
                // An all-zero key field means the assembly's public key token is used as the key.
                if (allZero == true)
                    Key = System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
                simple.Key = Key;
                data = simple.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
            }

            if ((builderArgs & 2) != 0)
            {
                // If inflation throws, data keeps the bytes it had before this step.
                try
                {
                    MemoryStream ms = new MemoryStream(data);
                    DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress);
                    // The capacity is only a starting size; the stream grows as needed.
                    MemoryStream ms_ = new MemoryStream((int)ms.Length * 2);

                    int blk = 1000;
                    byte[] buf = new byte[blk];
                    int count;
                    do
                    {
                        count = ds.Read(buf, 0, blk);
                        if (count > 0)
                            ms_.Write(buf, 0, count);
                    } while (count > 0);

                    data = ms_.ToArray();
                }
                catch (Exception)
                {
                }
            }

            return data;
        }
    }
}
