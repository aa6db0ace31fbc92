using System.IO;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of uploaded data, written to the log.
    /// The stream overload reads from the current position to the end.
    /// </summary>
    public class Crc32
    {
        private const uint Polynomial = 0xEDB88320;
        private static readonly uint[] Table = CreateTable();

        public uint ComputeChecksum(byte[] bytes)
        {
            // Starting from all ones and inverting at the end is part of standard CRC-32. For
            // "123456789" in ASCII the result is 0xCBF43926.
            var crc = 0xFFFFFFFF;
            foreach (var b in bytes)
            {
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }

            return ~crc;
        }

        public uint ComputeChecksum(Stream stream)
        {
            var crc = 0xFFFFFFFF;
            // 81920 bytes stays under the 85000-byte large object heap threshold.
            var buffer = new byte[81920];
            int read;
            // Reads from the current position and leaves the stream at its end, neither rewound
            // nor disposed.
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (var i = 0; i < read; i++)
                {
                    crc = Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                }
            }

            return ~crc;
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < table.Length; i++)
            {
                var entry = i;
                for (var bit = 0; bit < 8; bit++)
                {
                    // Builds one table entry by shifting the byte through eight bits of the
                    // reflected polynomial.
                    entry = (entry & 1) != 0 ? (entry >> 1) ^ Polynomial : entry >> 1;
                }

                table[i] = entry;
            }

            return table;
        }
    }
}
