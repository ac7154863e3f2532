using System;

namespace LobbyReactions.UI
{
    // Parses the little the mod needs from a RIFF container: uncompressed
    // 16-bit mono PCM under an 8 MiB cap. The reader stays small and refuses
    // quietly - a sticker sound is atmosphere, never worth more than a false.
    internal static class WavPcm
    {
        /// <summary>
        /// 8 MiB, that is 8 × 1024 × 1024 bytes.
        /// </summary>
        internal const int MaxBytes = 8_388_608;

        // Samples come out as floats in [-1, 1], as Unity's AudioClip.GetData
        // gives them.
        internal static bool TryRead(byte[] data, out float[] samples, out int sampleRate)
        {
            samples = Array.Empty<float>();
            sampleRate = 0;

            // The 12-byte header is the "RIFF" tag, a 32-bit size and "WAVE".
            if (data == null || data.Length < 12 || data.Length > MaxBytes)
                return false;
            if (!Tag(data, 0, "RIFF") || !Tag(data, 8, "WAVE"))
                return false;

            // The declared size must be the file: one container per message.
            if (I32(data, 4) != data.Length - 8)
                return false;

            int at = 12;
            int rate = 0;
            bool haveFormat = false;
            int dataAt = -1;
            int dataLength = 0;

            // Each chunk header is 8 bytes. Trailing bytes shorter than a header are ignored.
            while (at + 8 <= data.Length)
            {
                // Chunks are padded to an even length, so the next header starts after any pad
                // byte.
                int size = I32(data, at + 4);
                // Comparing against the remaining length avoids overflow in at + 8 + size. A
                // negative size comes from a set top bit.
                if (size < 0 || size > data.Length - at - 8)
                    return false;

                int body = at + 8;
                if (Tag(data, at, "fmt "))
                {
                    // The fields read below reach offset 16: format, channels, rate at +4 and bits
                    // at +14. A second fmt chunk is refused.
                    if (haveFormat || size < 16) return false;
                    if (I16(data, body) != 1) return false;           // plain PCM
                    if (I16(data, body + 2) != 1) return false;       // mono
                    if (I16(data, body + 14) != 16) return false;     // 16 bit
                    rate = I32(data, body + 4);
                    if (rate < 8_000 || rate > 192_000) return false;
                    haveFormat = true;
                }
                else if (Tag(data, at, "data"))
                {
                    // Data must follow fmt and appear once. An odd length cannot hold whole 2-byte
                    // samples.
                    if (!haveFormat || dataAt >= 0 || (size & 1) != 0) return false;
                    dataAt = body;
                    dataLength = size;
                }
                // Unknown chunks (LIST, fact...) are skipped whole.

                at = body + size + (size & 1);
            }

            // A file with only fmt and unknown chunks yields nothing.
            if (dataAt < 0) return false;

            var floats = new float[dataLength / 2];
            for (int i = 0; i < floats.Length; i++)
                floats[i] = I16(data, dataAt + 2 * i) / 32768f;

            samples = floats;
            sampleRate = rate;
            return true;
        }

        private static bool Tag(byte[] d, int at, string tag)
        {
            for (int i = 0; i < 4; i++)
                if (d[at + i] != tag[i]) return false;
            return true;
        }

        /// <summary>
        /// Little-endian. The short cast sign-extends the sample.
        /// </summary>
        private static int I16(byte[] d, int at) { return (short)(d[at] | (d[at + 1] << 8)); }

        private static int I32(byte[] d, int at)
        {
            // Little-endian. The last byte's top bit makes the result negative.
            return d[at] | (d[at + 1] << 8) | (d[at + 2] << 16) | (d[at + 3] << 24);
        }
    }
}
