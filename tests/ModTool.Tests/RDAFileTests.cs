/*
 * Builds a four-block archive with RdaArchive in a fresh Layout, extracts it with a
 * semicolon-separated filter, and checks which files land in the output folder and that their
 * bytes are unchanged.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ModTool.Tests
{
    public class RDAFileTests
    {
        private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        [Fact]
        public void ExtractAllWritesTheFilteredFilesOfEveryLiveBlockUnderTheirBareNames()
        {
            using (Layout layout = new Layout())
            {
                string archive = layout.At("data0.rda");
                // The blocks are compressed (1), plain (0), flagged deleted (8), and compressed
                // plus memory-resident (5). skip.xml lies outside the filter and texts_french.xml
                // sits in the deleted block, so neither may come out.
                RdaArchive.Write(archive,
                    (1u, new[] { ("data/config/export/main/asset/assets.xml", Bytes("<assets />")), ("data/graphics/skip.xml", Bytes("no")) }),
                    (0u, new[] { ("data/config/gui/texts_english.xml", Bytes("<english />")) }),
                    (8u, new[] { ("data/config/gui/texts_french.xml", Bytes("<deleted />")) }),
                    (5u, new[] { ("data/config/export/main/asset/properties.xml", Bytes("<properties />")), ("data/config/gui/texts_german.xml", Bytes("<german>\u00e4</german>")) }));
                string output = layout.At("out");
                Directory.CreateDirectory(output);

                // The last filter part is only a prefix, yet the expected names show that it has
                // to keep both texts_english.xml and texts_german.xml.
                RDAFileExtension.ExtractAll(archive, output, "data/config/export/main/asset/properties.xml;data/config/export/main/asset/assets.xml;data/config/gui/texts_", true);

                Assert.Equal(new[] { "assets.xml", "properties.xml", "texts_english.xml", "texts_german.xml" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(Bytes("<assets />"), File.ReadAllBytes(Path.Combine(output, "assets.xml")));
                Assert.Equal(Bytes("<english />"), File.ReadAllBytes(Path.Combine(output, "texts_english.xml")));
                Assert.Equal(Bytes("<properties />"), File.ReadAllBytes(Path.Combine(output, "properties.xml")));
                // The non-ASCII character checks that the extracted bytes match the UTF-8 bytes
                // written, not a re-encoded text.
                Assert.Equal(Bytes("<german>\u00e4</german>"), File.ReadAllBytes(Path.Combine(output, "texts_german.xml")));
            }
        }
    }
}
