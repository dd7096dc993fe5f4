/*
 * Runs the AssetSplit tool on the sources in source_xml and checks the editor files it writes
 * under EditorFiles/_tAll. Each test works in its own Layout, sometimes edits a source file first,
 * runs the tool with a source folder, an output folder, a language and switches, then compares the
 * sorted names that Files finds or the text of one asset read with layout.Asset. Asset files are
 * named by GUID followed by the asset's name in brackets, such as 1500001 [Bakery].xml. The last
 * test builds game archives instead and lets the tool extract its sources from them with -m.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ModTool.Tests
{
    public class AssetSplitTests
    {
        /// <summary>
        /// The output folder as the tool sees it; the tests read it back as EditorFiles/_tAll from
        /// the layout root.
        /// </summary>
        private const string Out = @"..\EditorFiles\_tAll";

        /// <summary>
        /// Lists only the files lying directly in a folder, by bare name and sorted, so that
        /// assertions do not hang on the order the file system returns; subfolders are left out.
        /// </summary>
        private static string[] Files(Layout layout, string folder) =>
            Directory.GetFiles(layout.At(folder)).Select(Path.GetFileName).OrderBy(n => n).ToArray();

        [Fact]
        public void HelpSwitchPrintsTheLongHelp()
        {
            using (Layout layout = new Layout())
            {
                var run = layout.Run("AssetSplit", "-h");
                Assert.Equal(1, run.Code);
                Assert.Contains("[-u]        used_templates.txt is a list of templates to extract", run.Output);
            }
        }

        [Fact]
        public void FewerThanThreeArgumentsPrintTheShortHelp()
        {
            using (Layout layout = new Layout())
            {
                // With only two arguments the tool points to -h, exits with 1 and writes no file.
                var run = layout.Run("AssetSplit", @"..\source_xml", Out);
                Assert.Equal(1, run.Code);
                Assert.Contains("AssetSplit -h for help", run.Output);
                Assert.Empty(Files(layout, "EditorFiles/_tAll"));
            }
        }

        [Fact]
        public void SplitsEachUsedAssetIntoItsOwnFileAndRebuildsFixlistTemplates()
        {
            using (Layout layout = new Layout())
            {
                string source = layout.At("source_xml/assets.xml");
                // The Regex replace count of 1 inserts the two Tag elements after the first
                // </ProductCategory> only, so just one asset gains them; the test expects that to
                // be 1010017.
                File.WriteAllText(source, new Regex("</ProductCategory>").Replace(File.ReadAllText(source), "</ProductCategory><Tag>oily</Tag><Tag>small</Tag>", 1));
                Assert.Equal(0, layout.Run("AssetSplit", @"..\source_xml", Out, "english").Code);

                // Eight assets go straight into the output folder, while 1500002, which has a
                // BaseAssetGUID, goes into a BaseAssetGUID subfolder.
                Assert.Equal(new[] { "1010017 [Grain].xml", "1010196 [Flour].xml", "1010205 [Bread].xml", "1500001 [Bakery].xml", "1500010 [All Bakeries].xml", "1500020 [Master Baker].xml", "1500021 [Stone Oven].xml", "1500030 [Bakery Menu].xml" }, Files(layout, "EditorFiles/_tAll"));
                Assert.Equal(new[] { "1500002 [Large Bakery].xml" }, Files(layout, "EditorFiles/_tAll/BaseAssetGUID"));
                string bakery = layout.Asset("EditorFiles/_tAll", "1500001");
                // The bakery file holds its values in full, with no VectorElement wrapper and,
                // without -c, no comments at all.
                Assert.Contains("<BuildModeRandomRotation>90</BuildModeRandomRotation>", bakery);
                Assert.Contains("<CycleTime>60</CycleTime>", bakery);
                Assert.Contains("<Amount>5000</Amount>\n              <Ingredient>1010017</Ingredient>", bakery.Replace("\r", ""));
                Assert.Contains("<Amount>20</Amount>\n              <Ingredient>1010196</Ingredient>", bakery.Replace("\r", ""));
                Assert.DoesNotContain("VectorElement", bakery);
                Assert.DoesNotContain("<!--", bakery);
                Assert.Contains("<Tag>oily</Tag>\n          <Tag>small</Tag>", layout.Asset("EditorFiles/_tAll", "1010017").Replace("\r", ""));
                // BuildModeRandomRotation must not be written into the file of 1500030.
                Assert.DoesNotContain("BuildModeRandomRotation", layout.Asset("EditorFiles/_tAll", "1500030"));
                // A plain run leaves used_templates.txt in bin but no fixer.txt.
                Assert.True(File.Exists(layout.At("bin/used_templates.txt")));
                Assert.False(File.Exists(layout.At("bin/fixer.txt")));
            }
        }

        [Fact]
        public void CommentSwitchNamesEachGuidLeaf()
        {
            using (Layout layout = new Layout())
            {
                // --- in a text is expected to come out as a single - in the comment.
                File.WriteAllText(layout.At("source_xml/texts_english.xml"), layout.Read("source_xml/texts_english.xml").Replace("<Text>Bread</Text>", "<Text>Bread---fresh</Text>"));
                layout.Run("AssetSplit", @"..\source_xml", Out, "english", "-c");
                string bakery = layout.Asset("EditorFiles/_tAll", "1500001").Replace("\r", "");
                // The comment stands on the line after each GUID leaf, the asset's own GUID
                // included.
                Assert.Contains("<GUID>1500001</GUID>\n          <!-- Bakery -->", bakery);
                Assert.Contains("<Product>1010205</Product>\n              <!-- Bread-fresh -->", bakery);
            }
        }

        [Fact]
        public void FixSwitchMergesEachChildOntoItsParent()
        {
            using (Layout layout = new Layout())
            {
                // -f writes 1500002 with its parent 1500001 merged in: its own CycleTime 30 wins
                // over the parent's 60, Product and Template come from the parent, and
                // BaseAssetGUID is gone.
                layout.Run("AssetSplit", @"..\source_xml", Out, "english", "-f");
                string large = layout.Asset("EditorFiles/_tAll", "1500002");
                Assert.Contains("<ModOp GUID=\"1500002\"", large);
                Assert.Contains("<CycleTime>30</CycleTime>", large);
                Assert.Contains("<Product>1010205</Product>", large);
                Assert.Contains("<Template>FactoryBuilding7</Template>", large);
                Assert.DoesNotContain("BaseAssetGUID", large);
            }
        }

        [Fact]
        public void TemplateSwitchMovesEachFileIntoItsTemplateFolder()
        {
            using (Layout layout = new Layout())
            {
                // -t moves each file into a subfolder named after its template and leaves none at
                // the top.
                layout.Run("AssetSplit", @"..\source_xml", Out, "english", "-t");
                Assert.Equal(new[] { "1010017 [Grain].xml", "1010196 [Flour].xml", "1010205 [Bread].xml" }, Files(layout, "EditorFiles/_tAll/Product"));
                Assert.Equal(new[] { "1500001 [Bakery].xml" }, Files(layout, "EditorFiles/_tAll/FactoryBuilding7"));
                Assert.Empty(Files(layout, "EditorFiles/_tAll"));
            }
        }

        [Fact]
        public void GuidSwitchExtractsOneAssetAndWithFixItsParents()
        {
            using (Layout layout = new Layout())
            {
                // -g: picks one GUID, and only that asset is written.
                layout.Run("AssetSplit", @"..\source_xml", Out, "english", "-g:1010196");
                Assert.Equal(new[] { "1010196 [Flour].xml" }, Files(layout, "EditorFiles/_tAll"));

                // With -f the parent 1500001 is written as well; -y is needed because the first
                // run left the Flour file in the folder, and a filled folder stops a run without
                // -y, as the next test shows.
                layout.Run("AssetSplit", @"..\source_xml", Out, "english", "-g:1500002", "-f", "-y");
                Assert.Equal(new[] { "1500001 [Bakery].xml", "1500002 [Large Bakery].xml" }, Files(layout, "EditorFiles/_tAll"));
            }
        }

        [Fact]
        public void AFilledOutputFolderIsEmptiedOnlyWithYes()
        {
            using (Layout layout = new Layout())
            {
                // Any file in the output folder makes a run without -y stop and leaves the folder
                // as it was; -y empties it before the split.
                File.WriteAllText(layout.At("EditorFiles/_tAll/old.xml"), "<old />");

                var run = layout.Run("AssetSplit", @"..\source_xml", Out, "english");
                Assert.Contains("Output folder is not empty. Exiting...", run.Output);
                Assert.Equal(new[] { "old.xml" }, Files(layout, "EditorFiles/_tAll"));

                layout.Run("AssetSplit", @"..\source_xml", Out, "english", "-y");
                Assert.DoesNotContain("old.xml", Files(layout, "EditorFiles/_tAll"));
                Assert.Contains("1500001 [Bakery].xml", Files(layout, "EditorFiles/_tAll"));
            }
        }

        [Fact]
        public void UsedTemplatesSwitchNamesTheListToExtract()
        {
            using (Layout layout = new Layout())
            {
                // The list holds one template name per line; naming only Product limits the output
                // to the three products.
                File.WriteAllText(layout.At("products.txt"), "Product\n");
                layout.Run("AssetSplit", @"..\source_xml", Out, "english", @"-u:..\products.txt");
                Assert.Equal(new[] { "1010017 [Grain].xml", "1010196 [Flour].xml", "1010205 [Bread].xml" }, Files(layout, "EditorFiles/_tAll"));
            }
        }

        [Fact]
        public void AMissingSourceStops()
        {
            using (Layout layout = new Layout())
            {
                // The source folder must hold assets.xml; without it the tool reports so and
                // writes nothing.
                var run = layout.Run("AssetSplit", @"..\nowhere", Out, "english");
                Assert.Contains("XML file 'assets.xml' not found.", run.Output);
                Assert.Empty(Files(layout, "EditorFiles/_tAll"));
            }
        }

        [Fact]
        public void ModToolModeExtractsAGameFolderAndFillsTheEditorFolders()
        {
            using (Layout layout = new Layout())
            {
                (string, byte[]) Packed(string archivePath) =>
                    (archivePath, File.ReadAllBytes(layout.At("source_xml/" + Path.GetFileName(archivePath))));
                byte[] assets = File.ReadAllBytes(layout.At("source_xml/assets.xml"));
                // Packed pairs an archive path with the bytes of the file of the same bare name in
                // source_xml. data1.rda holds the real assets.xml and data0.rda a stub under the
                // same path; the assertion below expects the data1 copy, which is what ExtractAll
                // gives when data1 is read before data0, since it keeps a file already written.
                RdaArchive.Write(layout.At("game/maindata/data1.rda"), (1u, new[] { Packed("data/config/export/main/asset/assets.xml") }));
                // 1u and 5u equal the reader's Compressed flag and Compressed with MemoryResident,
                // so the text files come out of a memory-resident block.
                RdaArchive.Write(layout.At("game/maindata/data0.rda"),
                    (1u, new[] { ("data/config/export/main/asset/assets.xml", Encoding.UTF8.GetBytes("<AssetList />")), Packed("data/config/export/main/asset/properties.xml"), Packed("data/config/export/main/asset/templates.xml") }),
                    (5u, new[] { Packed("data/config/gui/texts_english.xml"), Packed("data/config/gui/texts_german.xml") }));
                // Empties source_xml so that every source the tool uses must come out of the
                // archives.
                foreach (string file in Directory.GetFiles(layout.At("source_xml")))
                {
                    File.Delete(file);
                }

                // -m takes the game folder in place of a source folder.
                layout.Run("AssetSplit", @"..\game", Out, "english", "-m");

                Assert.Equal(new[] { "assets.xml", "properties.xml", "templates.xml", "texts_english.xml", "texts_german.xml" }, Files(layout, "source_xml"));
                Assert.Equal(assets, File.ReadAllBytes(layout.At("source_xml/assets.xml")));
                // Of the XML files in bin, only collection.xml remains.
                Assert.Equal(new[] { "collection.xml" }, Directory.GetFiles(layout.Bin, "*.xml").Select(Path.GetFileName));
                Assert.Contains("1500001 [Bakery].xml", Files(layout, "EditorFiles/_tAll"));
                Assert.Equal(new[] { "1500010 [All Bakeries].xml" }, Files(layout, "EditorFiles/_lEffects"));
                // collection.xml holds eight ModOp elements, as many as the top-level files of a
                // plain split.
                Assert.Equal(8, layout.Count("bin/collection.xml", "<ModOp "));
            }
        }
    }
}
