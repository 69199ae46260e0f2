namespace App
{
    internal class StringResources
    {
        /// <summary>
        /// Packed table read once by the static constructor; every ReadString offset indexes into
        /// this array.
        /// </summary>
        internal static readonly byte[] ResourceBytes;

        static StringResources()
        {
            if (ResourceBytes == null) {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                var str = asm.GetManifestResourceStream(asm.GetName().Name + asm.GetName().Name);
                ResourceBytes = PayloadReader.ReadPayload(str);
            }
        }

        internal static string ReadString(int offset)
        {
            int length;
            // A clear top bit means a 1-byte length of 0 to 127, e.g. 0x05 gives 5.
            if ((ResourceBytes[offset] & 0x80) == 0) {
                // Length encoded in 1 byte
                length = (ResourceBytes[offset]);
                offset++;
            } else if ((ResourceBytes[offset] & 0x40) == 0) {
                // Length encoded in 2 bytes
                length = ((ResourceBytes[offset] & ~0x80) << 8);
                length |= (ResourceBytes[offset + 1]);
                offset += 2;
            } else {
                // Length encoded in 4 bytes
                length = ((ResourceBytes[offset] & ~0xC0) << 24);
                length |= (ResourceBytes[offset + 1] << 16);
                length |= (ResourceBytes[offset + 2] << 8);
                length |= (ResourceBytes[offset + 3]);
                offset += 4;
            }
            // A zero length returns the shared empty string without decoding.
            if (length < 1) return string.Empty;
            // Length counts bytes of UTF-16 text, so 10 bytes yield 5 characters.
            var text = System.Text.Encoding.Unicode.GetString(
                ResourceBytes, offset, length);
            return string.Intern(text);
        }
    }
}
