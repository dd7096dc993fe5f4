using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace ModTool
{
    /// <summary>
    /// One file in a game archive (Resource File V2.2): its path in the archive and where its
    /// data lies.
    /// </summary>
    public class RDAFile
    {
        public string FileName;
        public long Offset;
        public long CompressedSize;
        public long UncompressedSize;
        public bool IsCompressed;
        /// <summary>
        /// The unpacked data of a memory-resident block, which Offset counts into; null for a file
        /// of any other block.
        /// </summary>
        public byte[] MemoryResident;

        public byte[] GetData(BinaryReader reader)
        {
            if (MemoryResident != null)
            {
                byte[] data = new byte[UncompressedSize];
                Array.Copy(MemoryResident, Offset, data, 0, UncompressedSize);
                return data;
            }
            reader.BaseStream.Position = Offset;
            return RDAFileExtension.Unpack(reader.ReadBytes((int)CompressedSize), IsCompressed);
        }
    }

    /// <summary>
    /// Reads the game's archives (maindata\data&lt;N&gt;.rda): a chain of blocks, each with a
    /// directory of 560-byte entries lying just before its 32-byte header.
    /// </summary>
    public static class RDAFileExtension
    {
        private const string Magic = "Resource File V2.2";
        private const int FirstBlockPointer = 784;
        private const int EntrySize = 560;
        private const int PathSize = 520;
        private const uint Compressed = 1, Encrypted = 2, MemoryResident = 4, Deleted = 8;

        /// <summary>
        /// Writes every file whose path in the archive starts with one of the ';'-separated
        /// entries of filter into outputFolder: under its bare file name with flattenPaths, else
        /// under its path in the archive. A file already in outputFolder is kept, so that reading
        /// the archives from the newest down leaves each file's newest copy.
        /// </summary>
        public static void ExtractAll(string archive, string outputFolder, string filter, bool flattenPaths)
        {
            string[] prefixes = filter.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            using (BinaryReader reader = new BinaryReader(File.OpenRead(archive)))
            {
                foreach (RDAFile file in ReadDirectory(reader).Where(f => prefixes.Any(p => f.FileName.StartsWith(p))))
                {
                    string target = Path.Combine(outputFolder, flattenPaths ? Path.GetFileName(file.FileName) : file.FileName);
                    if (File.Exists(target))
                    {
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.WriteAllBytes(target, file.GetData(reader));
                }
            }
        }

        private static List<RDAFile> ReadDirectory(BinaryReader reader)
        {
            Stream stream = reader.BaseStream;
            if (Encoding.ASCII.GetString(reader.ReadBytes(Magic.Length)) != Magic)
            {
                throw new InvalidDataException("not a Resource File V2.2 archive");
            }
            List<RDAFile> files = new List<RDAFile>();
            stream.Position = FirstBlockPointer;
            long block = reader.ReadInt64();
            // The chain ends at the end of the file or at a next offset of 0.
            while (block != 0 && block < stream.Length)
            {
                stream.Position = block;
                uint flags = reader.ReadUInt32();
                int count = reader.ReadInt32();
                long directorySize = reader.ReadInt64();
                reader.ReadInt64();
                long next = reader.ReadInt64();
                if ((flags & (Encrypted | Deleted)) == 0)
                {
                    bool compressed = (flags & Compressed) != 0;
                    stream.Position = block - directorySize;
                    byte[] directory = Unpack(reader.ReadBytes((int)directorySize), compressed);
                    byte[] memory = null;
                    if ((flags & MemoryResident) != 0)
                    {
                        // Stored and unpacked sizes of the packed piece stand before the directory.
                        stream.Position = block - directorySize - 16;
                        long pieceSize = reader.ReadInt64();
                        stream.Position = block - directorySize - 16 - pieceSize;
                        memory = Unpack(reader.ReadBytes((int)pieceSize), compressed);
                    }
                    for (int i = 0; i < count; i++)
                    {
                        int entry = i * EntrySize;
                        files.Add(new RDAFile
                        {
                            FileName = Encoding.Unicode.GetString(directory, entry, PathSize).TrimEnd('\0'),
                            Offset = BitConverter.ToInt64(directory, entry + PathSize),
                            CompressedSize = BitConverter.ToInt64(directory, entry + PathSize + 8),
                            UncompressedSize = BitConverter.ToInt64(directory, entry + PathSize + 16),
                            IsCompressed = compressed,
                            MemoryResident = memory
                        });
                    }
                }
                block = next;
            }
            return files;
        }

        /// <summary>
        /// Unpacks zlib data: a 2-byte header, deflate data and a 4-byte check, which is not read.
        /// </summary>
        internal static byte[] Unpack(byte[] data, bool compressed)
        {
            if (!compressed)
            {
                return data;
            }
            using (DeflateStream deflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                deflate.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
