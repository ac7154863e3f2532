namespace LobbyReactions.UI
{
    /// <summary>
    /// The PNG reader's checks: the signature, the IHDR chunk and the image size.
    /// </summary>
    internal static class PngHeader
    {
        /// <summary>Past this the reader refuses the entry before touching the bytes.</summary>
        internal const int MaxBytes = 1 << 20;

        /// <summary>PNG signature (8) + IHDR length/type/width/height (16).</summary>
        internal const int Length = 24;

        private static readonly byte[] Signature = {137, 80, 78, 71, 13, 10, 26, 10};

        /// <summary>The IHDR's own width/height (bytes 16-23, big-endian); false when the bytes are not a PNG.</summary>
        internal static bool TryReadSize(byte[] png, out int width, out int height)
        {
            width = height = 0;
            // Shorter input is refused before indexing, so the reads below stay within bytes 0-23.
            if (png == null || png.Length < Length) return false;
            for (int i = 0; i < Signature.Length; i++) if (png[i] != Signature[i]) return false;
            // The first chunk must be IHDR with its length field at 13.
            if (BigEndian(png, 8) != 13 || png[12] != 'I' || png[13] != 'H'
                || png[14] != 'D' || png[15] != 'R') return false;
            int w = BigEndian(png, 16), h = BigEndian(png, 20);
            // A width or height with the top bit set comes out of BigEndian negative and is
            // refused like zero.
            if (w <= 0 || h <= 0) return false;
            width = w;
            height = h;
            return true;
        }

        /// <summary>Why the bytes are not a usable reaction image at this size, or null when they are.</summary>
        internal static string Refusal(byte[] png, int size)
        {
            if (!TryReadSize(png, out int width, out int height))
                return "does not start with a PNG signature and an IHDR chunk";
            // E.g. a 64x32 image at size 64 gives "is 64x32 px, not 64x64".
            if (width != size || height != size)
                return "is " + width + "x" + height + " px, not " + size + "x" + size;
            return null;
        }

        /// <summary>
        /// Four bytes, most significant first: 00 00 01 00 gives 256; a first byte of 0x80 or more
        /// gives a negative int.
        /// </summary>
        private static int BigEndian(byte[] b, int at)
            => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
    }
}
