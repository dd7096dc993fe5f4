/*
 * Runs CreateCache against the game folder and its mods after an AssetSplit run, and checks the
 * editor files, the copied model files and the Temp caches it writes. Split returns a Layout
 * already split into EditorFiles/_tAll; the caller owns it and disposes it through using. Cache
 * reads one Temp/<name>.cache file as lines, which the tests search for entries such as
 * GUID->value or a bare GUID.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ModTool.Tests
{
    public class CreateCacheTests
    {
        private static Layout Split()
        {
            Layout layout = new Layout();
            layout.Run("AssetSplit", @"..\source_xml", @"..\EditorFiles\_tAll", "english");
            return layout;
        }

        private static string[] Cache(Layout layout, string name) => File.ReadAllLines(layout.At("Temp/" + name + ".cache"));

        [Fact]
        public void CollectionSwitchesCollectTheFirstModOpOfEachFileAndTheBuildMenus()
        {
            using (Layout layout = Split())
            {
                // -c and -io must give the same result; collection.xml is deleted before each run
                // so the second switch cannot pass on the first one's file.
                foreach (string collectionSwitch in new[] { "-c", "-io" })
                {
                    File.Delete(layout.At("bin/collection.xml"));
                    // These switches end with exit code 1 even when they write their files.
                    Assert.Equal(1, layout.Run("CreateCache", collectionSwitch).Code);
                    Assert.Equal(8, layout.Count("bin/collection.xml", "<ModOp "));
                    // The build menu file holds 1500030 but not 1500001.
                    string menus = layout.Read("EditorFiles/_lGlobalBuildMenu/org/000000 BuildMenus.xml");
                    Assert.Contains("<GUID>1500030</GUID>", menus);
                    Assert.DoesNotContain("<GUID>1500001</GUID>", menus);
                }
            }
        }

        [Fact]
        public void FewerThanTwoArgumentsPrintTheSyntax()
        {
            using (Layout layout = new Layout())
            {
                var run = layout.Run("CreateCache", "english");
                Assert.Equal(1, run.Code);
                Assert.Contains("CreateCache <lang> <Anno-Path> [-c]", run.Output);
            }
        }

        [Fact]
        public void AFullRunTakesEveryModAndWritesTheCaches()
        {
            using (Layout layout = Split())
            {
                foreach (var (mod, guid) in new[] { ("[Factory] Stub Works", "1900003"), ("[Product] Stub Goods", "1900101") })
                {
                    string assets = layout.At("game/mods/" + mod + "/data/config/export/main/asset/assets.xml");
                    // Adds one Product asset after every existing </Asset> in two mods, each with
                    // its own icon file name, so the guids and icons caches must list them.
                    File.WriteAllText(assets, File.ReadAllText(assets).Replace("</Asset>", "</Asset><Asset><Template>Product</Template><Values><Standard><GUID>" + guid + "</GUID><IconFilename>icon_" + guid + ".png</IconFilename></Standard></Values></Asset>"));
                }
                // A full run with -f exits with 0.
                Assert.Equal(0, layout.Run("CreateCache", "english", @"..\game", "-f").Code);

                string mill = layout.Asset("EditorFiles/_tAll", "1900001");
                Assert.Contains("<ModToolAuthor>Stub Author</ModToolAuthor>", mill);
                // A mod's factory goes into _tFactoriesMODs with _MOD after its name; 1900100 is
                // not written as a file in _tAll but still reaches the guids and text caches.
                Assert.Equal("1900001 [Stub Mill_MOD].xml", Path.GetFileName(Directory.GetFiles(layout.At("EditorFiles/_tFactoriesMODs")).Single()));
                Assert.Empty(Directory.GetFiles(layout.At("EditorFiles/_tAll"), "1900100 *"));
                // Graphics of the mods are copied into modgraphics, but not their config folder.
                Assert.True(File.Exists(layout.At("modgraphics/data/graphics/buildings/mill/mill.cfg")));
                Assert.DoesNotContain(Directory.GetDirectories(layout.At("modgraphics/data")), d => d.EndsWith("config"));

                // The inputs cache names a building's inputs joined by "; " in German phrasing,
                // and the outputs cache names the producers of a good.
                Assert.Contains("Bakery braucht Flour; Grain", Cache(layout, "inputs"));
                Assert.Contains("Stub Mill braucht Grain; ", Cache(layout, "inputs"));
                Assert.Contains("Flour wird produziert von  Stub Mill; ", Cache(layout, "outputs"));
                Assert.Contains("1900100->Malt", Cache(layout, "texts_english"));
                Assert.Contains("1500020->Rare", Cache(layout, "rarity"));
                Assert.Contains("1500001->Bakery", Cache(layout, "models"));
                Assert.Contains("1500001->Moderate", Cache(layout, "regions"));
                Assert.Contains("1900100", Cache(layout, "guids"));
                // An icon entry ends with the full path of the icon under modgraphics.
                Assert.Contains(Cache(layout, "icons"), l => l.StartsWith("1900001->") && l.EndsWith(@"\modgraphics\data\graphics\icons\icon_mill.png"));
                foreach (string guid in new[] { "1900003", "1900101" })
                {
                    Assert.Contains(guid, Cache(layout, "guids"));
                    Assert.Contains(Cache(layout, "icons"), l => l.StartsWith(guid + "->") && l.EndsWith(@"\icon_" + guid + ".png"));
                }
                // texts_original has 1500200 but not 1500002.
                Assert.DoesNotContain("1500002->Large Bakery", Cache(layout, "texts_original"));
                Assert.Contains("1500200->Food", Cache(layout, "texts_original"));
                // bin/cc.txt must hold exactly this text after the run.
                Assert.Equal("|Reading text objects...;0;10", layout.Read("bin/cc.txt"));
                Assert.Contains("<GUID>1900001</GUID>", layout.Read("bin/collection.xml"));
            }
        }

        [Fact]
        public void ModelCopyReplacesFilesOnlyWithForce()
        {
            using (Layout layout = Split())
            {
                // copied lies under a model folder that the mods' graphics are copied into; direct
                // has the same relative path as the palette.cfg written into the mod below.
                string copied = layout.At("modgraphics/data/graphics/buildings/mill/mill.cfg");
                string direct = layout.At("modgraphics/data/graphics/palette.cfg");
                Directory.CreateDirectory(Path.GetDirectoryName(copied));
                File.WriteAllText(copied, "old");
                File.WriteAllText(direct, "old");
                File.WriteAllText(layout.At("game/mods/[Factory] Stub Works/data/graphics/palette.cfg"), "new");

                // Without -f files already in modgraphics are kept; with -f both are overwritten
                // from the mods.
                layout.Run("CreateCache", "english", @"..\game");
                Assert.Equal("old", File.ReadAllText(copied));
                Assert.Equal("old", File.ReadAllText(direct));

                layout.Run("CreateCache", "english", @"..\game", "-f");
                Assert.NotEqual("old", File.ReadAllText(copied));
                Assert.Equal("new", File.ReadAllText(direct));
            }
        }

        [Fact]
        public void NewModsSwitchAppendsThatFoldersModsAndRebuildsTheCollection()
        {
            using (Layout layout = Split())
            {
                layout.Run("CreateCache", "english", @"..\game");
                int guids = Cache(layout, "guids").Length;
                // Copies the mod to a folder outside the game and changes its GUID to 1900002, so
                // the copy brings one new asset.
                Layout.CopyTree(layout.At("game/mods/[Factory] Stub Works"), layout.At("extra/[Factory] More Works"));
                string assets = layout.At("extra/[Factory] More Works/data/config/export/main/asset/assets.xml");
                File.WriteAllText(assets, File.ReadAllText(assets).Replace("1900001", "1900002"));

                // -m: exits with 1 and appends only the new mod's GUID after the guids counted
                // before, adding it to the collection and, once, to _tAll.
                Assert.Equal(1, layout.Run("CreateCache", "english", @"..\game", @"-m:..\extra").Code);

                Assert.Equal(new[] { "1900002" }, Cache(layout, "guids").Skip(guids));
                Assert.Contains("<GUID>1900002</GUID>", layout.Read("bin/collection.xml"));
                Assert.Single(Directory.GetFiles(layout.At("EditorFiles/_tAll"), "1900002 *"));
            }
        }
    }
}
