/*
 * Writes a test archive in one forward pass, patching values in place as positions become known.
 * It starts with an 18-byte version text padded with zeros to 784 bytes. Each block then gets its
 * file data, then its directory of entries, then a block header. Each 8-byte pointer is written as
 * zero first and filled in once the following header's position, or the file's end, is known. Flag
 * bit 1 zlib-compresses data and directory, and bit 4 stores the block's files as one joined
 * piece. Other bits, such as 8, only go into the header.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace ModTool.Tests
{
    /// <summary>
    /// Writes small game archives (Resource File V2.2) for the tests: blocks of files with the
    /// given flags (1 compressed, 4 memory-resident, 8 deleted).
    /// </summary>
    public static class RdaArchive
    {
        public static void Write(string path, params (uint Flags, (string Name, byte[] Data)[] Files)[] blocks)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("Resource File V2.2"));
                writer.Write(new byte[784 - 18]);
                // pointer is where the zero placeholder sits, 784 here; the first block header's
                // position is patched into it.
                long pointer = writer.BaseStream.Position;
                writer.Write(0L);
                foreach (var block in blocks)
                {
                    bool compressed = (block.Flags & 1) != 0;
                    MemoryStream directory = new MemoryStream();
                    BinaryWriter entries = new BinaryWriter(directory);
                    if ((block.Flags & 4) != 0)
                    {
                        // Memory-resident files are joined into one piece, followed by its stored
                        // and unpacked lengths. Entry offsets count from 0 inside the piece, so
                        // files of 3 and 5 bytes get offsets 0 and 3, and both size fields are the
                        // unpacked length.
                        byte[] piece = block.Files.SelectMany(f => f.Data).ToArray();
                        byte[] stored = compressed ? Zlib(piece) : piece;
                        writer.Write(stored);
                        writer.Write((long)stored.Length);
                        writer.Write((long)piece.Length);
                        long offset = 0;
                        foreach (var file in block.Files)
                        {
                            Entry(entries, file.Name, offset, file.Data.Length, file.Data.Length);
                            offset += file.Data.Length;
                        }
                    }
                    else
                    {
                        foreach (var file in block.Files)
                        {
                            byte[] stored = compressed ? Zlib(file.Data) : file.Data;
                            // Here each entry records the file's absolute position in the archive,
                            // its stored (possibly compressed) size and its unpacked size.
                            Entry(entries, file.Name, writer.BaseStream.Position, stored.Length, file.Data.Length);
                            writer.Write(stored);
                        }
                    }
                    byte[] unpacked = directory.ToArray();
                    byte[] packed = compressed ? Zlib(unpacked) : unpacked;
                    writer.Write(packed);
                    // The header follows the directory, so its position is known only now and goes
                    // into the previous block's placeholder.
                    long header = writer.BaseStream.Position;
                    Patch(writer, pointer, header);
                    writer.Write(block.Flags);
                    writer.Write(block.Files.Length);
                    writer.Write((long)packed.Length);
                    writer.Write((long)unpacked.Length);
                    pointer = writer.BaseStream.Position;
                    writer.Write(0L);
                }
                // The last block points at the end of the file.
                Patch(writer, pointer, writer.BaseStream.Length);
            }
        }

        private static void Entry(BinaryWriter entries, string name, long offset, long stored, long unpacked)
        {
            // Each entry is 560 bytes: the name as UTF-16 in a zero-filled 520-byte field, then
            // offset, stored size, unpacked size and two zero longs. A name over 260 characters
            // makes CopyTo throw.
            byte[] path = new byte[520];
            Encoding.Unicode.GetBytes(name).CopyTo(path, 0);
            entries.Write(path);
            entries.Write(offset);
            entries.Write(stored);
            entries.Write(unpacked);
            entries.Write(0L);
            entries.Write(0L);
        }

        private static void Patch(BinaryWriter writer, long at, long value)
        {
            // Seeks back, overwrites 8 bytes and returns to where writing left off, so later
            // writes keep appending.
            long end = writer.BaseStream.Position;
            writer.BaseStream.Position = at;
            writer.Write(value);
            writer.BaseStream.Position = end;
        }

        private static byte[] Zlib(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            output.WriteByte(0x78);
            output.WriteByte(0x9C);
            // leaveOpen keeps output usable after disposal flushes the raw deflate data; the two
            // header bytes before it and the checksum after it make a zlib stream.
            using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
            {
                deflate.Write(data, 0, data.Length);
            }
            // Adler-32 over the uncompressed data, written big-endian. For the bytes 97, 98: a
            // goes 98 then 196, b goes 98 then 294, so check is (294 << 16) | 196.
            uint a = 1, b = 0;
            foreach (byte value in data)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            uint check = (b << 16) | a;
            output.Write(new[] { (byte)(check >> 24), (byte)(check >> 16), (byte)(check >> 8), (byte)check }, 0, 4);
            return output.ToArray();
        }
    }
}
