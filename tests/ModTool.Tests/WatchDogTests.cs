/*
 * Drives a running WatchDog through its file protocol. The WatchDogSession fixture builds one
 * Layout, splits the source assets into _tAll, adds test assets, starts the program and waits for
 * bin/WD.ready. Command then writes WD.cmd, creates WD.go and waits for WD.finish, and results are
 * read back from WD.result files in bin/. All WatchDogTests share that one session, so files added
 * or changed by one test, such as the Yeast asset or the new_mods palettes, remain for the tests
 * run after it. Two tests start their own Layout and WatchDog instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace ModTool.Tests
{
    /// <summary>
    /// One WatchDog started as the README starts it, on _tAll as AssetSplit writes it, the effect
    /// pool in _lEffects, and one asset more for each template group that the stand-ins lack.
    /// </summary>
    public sealed class WatchDogSession : IDisposable
    {
        public readonly Layout Layout = new Layout();
        public readonly StringBuilder Output = new StringBuilder();
        private readonly Process process;

        public WatchDogSession()
        {
            Layout.Run("AssetSplit", @"..\source_xml", @"..\EditorFiles\_tAll", "english");
            // The 1500010 asset is copied, not moved, so it stays in _tAll as well as appearing in
            // _lEffects.
            File.Copy(Layout.At("EditorFiles/_tAll/1500010 [All Bakeries].xml"), Layout.At("EditorFiles/_lEffects/1500010 [All Bakeries].xml"));
            // These four assets give the ;Farm, ;Vehicle, ;Public and ;Skin search rows something
            // to match. Flag is 1 for the farm and public building and 0 for the ship and skin,
            // which the "is true" and "is false" rows rely on.
            foreach (var (guid, template, flag) in new[] { ("1600001", "FarmBuilding", 1), ("1600002", "TradeShip", 0), ("1600003", "PublicServiceBuilding", 1), ("1600004", "Skin", 0) })
            {
                File.WriteAllText(Layout.At("EditorFiles/_tAll/" + guid + " [x].xml"), "<ModOps><ModOp><Asset><Template>" + template + "</Template><Values><Standard><GUID>" + guid + "</GUID><Name>n" + guid + "</Name></Standard><Building><Flag>" + flag + "</Flag></Building></Values></Asset></ModOp></ModOps>");
            }
            process = Layout.Start("WatchDog", "english");
            // The handler runs on another thread, so both the append and Printed lock Output. At
            // end of stream line.Data is null and only a newline is added.
            process.OutputDataReceived += (sender, line) => { lock (Output) { Output.AppendLine(line.Data); } };
            process.BeginOutputReadLine();
            Wait(() => File.Exists(Layout.At("bin/WD.ready")));
        }

        /// <summary>Writes WD.cmd, then WD.go, and waits for WD.finish.</summary>
        public void Command(params string[] lines)
        {
            // Deleting the old WD.* files, except the ready marker, removes the last WD.finish so
            // the wait below cannot end at once. It also removes old result files, so a missing
            // answer cannot pass as the previous one.
            foreach (string file in Directory.GetFiles(Layout.Bin, "WD.*").Where(f => !f.EndsWith("WD.ready")))
            {
                File.Delete(file);
            }
            // Output printed before this offset is ignored when looking for the unknown-command
            // message.
            int printed = Output.Length;
            File.WriteAllLines(Layout.At("bin/WD.cmd"), lines);
            // WD.go is created only after WD.cmd has been fully written, and it is closed at once
            // because File.Create returns an open stream.
            File.Create(Layout.At("bin/WD.go")).Close();
            // An unknown command writes no WD.finish, so its console message also ends the wait.
            Wait(() => File.Exists(Layout.At("bin/WD.finish")) || Printed("unknown command", printed));
        }

        public string[] Result(string name = "WD.result") => File.ReadAllLines(Layout.At("bin/" + name));

        public bool Printed(string text, int from = 0)
        {
            lock (Output)
            {
                return Output.ToString(from, Output.Length - from).Contains(text);
            }
        }

        public static void Wait(Func<bool> done)
        {
            // Polls every 100 ms up to 300 times, about 30 seconds, then checks once more so that
            // a late answer still passes.
            for (int i = 0; i < 300 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done(), "WatchDog did not answer");
        }

        public void Dispose()
        {
            // WD.exit asks WatchDog to end; if it is still running after 10 seconds it is killed
            // so the layout can be deleted.
            File.Create(Layout.At("bin/WD.exit")).Close();
            if (!process.WaitForExit(10000))
            {
                process.Kill();
            }
            Layout.Dispose();
        }
    }

    public class WatchDogTests : IClassFixture<WatchDogSession>
    {
        private const string Mods = @"..\game\mods";
        private const string Map = "game/mods/[Map] 000/data/graphics/ui/3d_objects/world_map/world_map_01.xml";
        private readonly WatchDogSession session;

        public WatchDogTests(WatchDogSession session)
        {
            this.session = session;
        }

        [Fact]
        public void HelpSwitchAndMissingLanguage()
        {
            // Uses its own layout because no session state is needed; without a language argument
            // the program exits with code 1 and prints its syntax.
            using (Layout layout = new Layout())
            {
                Assert.Contains("WatchDog is part of the ModTool Collection", layout.Run("WatchDog", "-h").Output);
                var run = layout.Run("WatchDog");
                Assert.Equal(1, run.Code);
                Assert.Contains("Syntax: watchdog <LANGUAGE>", run.Output);
            }
        }

        [Fact]
        public void StartsWithACollectionSignalsReadyAndEndsOnExit()
        {
            using (Layout layout = new Layout())
            {
                layout.Run("AssetSplit", @"..\source_xml", @"..\EditorFiles\_tAll", "english");
                using (Process process = layout.Start("WatchDog", "english"))
                {
                    WatchDogSession.Wait(() => File.Exists(layout.At("bin/WD.ready")));
                    Assert.Equal(8, layout.Count("bin/collection.xml", "<ModOp "));

                    File.Create(layout.At("bin/WD.exit")).Close();
                    Assert.True(process.WaitForExit(10000));
                    Assert.Equal(1, process.ExitCode);
                    // The test expects WatchDog to delete WD.exit itself as it ends.
                    Assert.False(File.Exists(layout.At("bin/WD.exit")));
                }
            }
        }

        /// <summary>
        /// Each row gives the group, an XPath below the asset, a value, a comparison and the
        /// expected WD.result lines joined by '|'. For example, GUID greater than 1010100 yields
        /// Flour 1010196 and Bread 1010205. The last four rows match only the session's extra
        /// assets, whose result lines read "[name]" though their files are named "[x]".
        /// </summary>
        [Theory]
        [InlineData("*", "Values/Standard/Name", "BAK", "contains", "1500001 [Bakery].xml|1500020 [Master Baker].xml")]
        [InlineData(";Product", "Values/Standard/GUID", "1010100", "greater than", "1010196 [Flour].xml|1010205 [Bread].xml")]
        [InlineData(";Factory", "Values/FactoryBase/FactoryInputs/Item/Product", "1010196", "is equal to", "1500001 [Bakery].xml")]
        [InlineData(";Item", "Values/Item/Rarity", "rare", "is not equal to", "1500021 [Stone Oven].xml")]
        [InlineData(";Farm", "Values/Building/Flag", "-", "is true", "1600001 [name].xml")]
        [InlineData(";Vehicle", "Values/Building/Flag", "-", "is false", "1600002 [name].xml")]
        [InlineData(";Public", "Values/Standard/Name", "n1600001", "does not contain", "1600003 [name].xml")]
        [InlineData(";Skin", "Values/Standard/GUID", "1600005", "lesser than", "1600004 [name].xml")]
        public void SearchListsEachMatchingAssetOfTheGroupOnce(string group, string xpath, string value, string comparison, string expected)
        {
            session.Command(group, xpath, value, comparison);
            // Sorting makes the order of WatchDog's lines irrelevant, while Equal still fails on a
            // repeated line.
            Assert.Equal(expected.Split('|'), session.Result().OrderBy(n => n));
        }

        [Fact]
        public void ShowAllListsTheDistinctValuesAndAMalformedXPathAnswersEmpty()
        {
            session.Command("show_all", "//Asset[Template='Product']/Values/Product/ProductCategory");
            Assert.Equal(new[] { "0", "1500200" }, session.Result().OrderBy(v => v));
            session.Command("show_all", "//Asset[");
            // Command deleted the old result and File.ReadAllLines throws on a missing file, so a
            // malformed XPath must still produce an empty WD.result.
            Assert.Empty(session.Result());
            session.Command("*", "Values/Standard[", "x", "contains");
            Assert.Empty(session.Result());
        }

        [Fact]
        public void AddAssetReplacesTheAssetWithTheSameGuid()
        {
            // After add_asset exactly one asset with GUID 1500030 may remain, carrying the new
            // name; a second node would mean the asset was appended beside the old one.
            File.WriteAllText(session.Layout.At("added.xml"), "<ModOps><ModOp GUID='1500030'><Asset><Template>ConstructionCategory</Template><Values><Standard><GUID>1500030</GUID><Name>new menu</Name></Standard></Values></Asset></ModOp></ModOps>");
            // Paths are relative to bin/, WatchDog's working directory.
            session.Command("add_asset", @"..\added.xml");
            XmlDocument collection = new XmlDocument();
            collection.Load(session.Layout.At("bin/collection.xml"));
            Assert.Equal(new[] { "new menu" }, collection.SelectNodes("//Asset[Values/Standard/GUID='1500030']/Values/Standard/Name").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void CreateCollectionRebuildsCollectionXml()
        {
            File.WriteAllText(session.Layout.At("EditorFiles/_tAll/1000001 [Yeast].xml"), "<ModOps><ModOp><Asset><Template>Product</Template><Values><Standard><GUID>1000001</GUID></Standard></Values></Asset></ModOp></ModOps>");
            // Deleting collection.xml first means the counted tags can only come from the rebuild.
            File.Delete(session.Layout.At("bin/collection.xml"));
            session.Command("create_collection");
            Assert.Equal(13, session.Layout.Count("bin/collection.xml", "<Template>"));
            session.Command(";Product", "Values/Standard/GUID", "1000001", "is equal to");
            // The Yeast asset, written only to _tAll, must be found by a search once the
            // collection is rebuilt.
            Assert.Equal(new[] { "1000001 [name].xml" }, session.Result());
        }

        [Fact]
        public void FindItemsByTargetSplitsDirectTargetsFromEffectPools()
        {
            session.Command("find_items_by_target", "1500001");
            // Direct targets arrive in WD.result1 and items reaching the target through an effect
            // pool arrive in WD.result2.
            Assert.Equal(new[] { "1500020 [Master Baker].xml" }, session.Result("WD.result1"));
            Assert.Equal(new[] { "1500021 [Stone Oven].xml" }, session.Result("WD.result2"));
        }

        [Fact]
        public void ComposeMergesTheListedModsIntoOnePackage()
        {
            foreach (var (mod, palette) in new[] { ("[Factory] Stub Works", "works"), ("[Product] Stub Goods", "goods") })
            {
                Directory.CreateDirectory(session.Layout.At("new_mods/" + mod + "/data/graphics/shared"));
                // Both mods get a palette.cfg with different text, so the package's copy shows
                // which mod wins a clash: the first one listed.
                File.WriteAllText(session.Layout.At("new_mods/" + mod + "/data/graphics/shared/palette.cfg"), palette);
            }
            // Each mod is given as folder*label, and package_info.txt later shows it as "folder
            // (label)".
            session.Command("compose", @"..\package", "[Factory] Stub Works*Works", "[Product] Stub Goods*Goods");
            Assert.Equal(new[] { "[Factory] Stub Works*Works", "[Product] Stub Goods*Goods" }, session.Result());
            string assets = session.Layout.Read("package/data/config/export/main/asset/assets.xml");
            // The Works asset 1900001 must come before the Goods asset 1900100, matching the order
            // in which the mods are listed.
            Assert.True(assets.IndexOf("<GUID>1900001</GUID>") < assets.IndexOf("<GUID>1900100</GUID>"));
            string texts = session.Layout.Read("package/data/config/gui/texts_english.xml");
            Assert.Contains("Stub Mill", texts);
            Assert.Contains("Malt", texts);
            Assert.DoesNotContain("<ModOp ", session.Layout.Read("package/data/config/gui/texts_german.xml"));
            Assert.True(File.Exists(session.Layout.At("package/data/graphics/buildings/mill/mill.cfg")));
            Assert.Equal("works", session.Layout.Read("package/data/graphics/shared/palette.cfg"));
            Assert.Equal(new[] { "[Factory] Stub Works (Works)", "[Product] Stub Goods (Goods)" }, File.ReadAllLines(session.Layout.At("package/package_info.txt")));
            Assert.True(File.Exists(session.Layout.At("package/modtool.tag")));
        }

        [Fact]
        public void AddModToPckCopiesTheNodeOrReportsWhatFailed()
        {
            string source = @"..\EditorFiles\_tAll\1500001 [Bakery].xml";
            session.Command("AddModToPck", source, @"..\pck.xml", "//ModOp");
            Assert.Equal(new[] { "OK" }, session.Result());
            // Repeating the same call must still leave a single ModOp in pck.xml.
            session.Command("AddModToPck", source, @"..\pck.xml", "//ModOp");
            Assert.Equal(1, session.Layout.Count("pck.xml", "<ModOp "));

            // ERR2 answers an XPath that selects nothing; ERR1 answers a source file that does not
            // exist.
            session.Command("AddModToPck", source, @"..\pck.xml", "//Nothing");
            Assert.Equal(new[] { "ERR2" }, session.Result());
            session.Command("AddModToPck", @"..\missing.xml", @"..\pck.xml", "//ModOp");
            Assert.Equal(new[] { "ERR1" }, session.Result());
        }

        [Fact]
        public void ReadSplinesWritesTheSelectedPoints()
        {
            // Selects the approximation points of route 180025_180023, and splines.txt receives
            // one "a|b" line per point, in the order shown.
            session.Command("ReadSplines", Mods, "//SplineData/v[Name='180025_180023']/ApproximationPoints/i");
            Assert.Equal(new[] { "OK" }, session.Result());
            Assert.Equal(new[] { "30|40", "10|20" }, File.ReadAllLines(session.Layout.At("bin/splines.txt")));
        }

        [Fact]
        public void ReplaceSplinesReplacesTheRoutesPoints()
        {
            // The first line names route 180023_180025 and the second gives one point 1;2;3. Both
            // ControlPoints and ApproximationPoints of that route become that single point.
            File.WriteAllText(session.Layout.At("bin/splines.txt"), "180023;180025;0\n1;2;3\n");
            session.Command("ReplaceSplines", Mods);
            Assert.Equal(new[] { "OK" }, session.Result());
            XmlDocument map = new XmlDocument();
            map.Load(session.Layout.At(Map));
            Assert.Equal("<i><x>1</x><y>2</y><z>3</z></i>", map.SelectSingleNode("//SplineData/v[Name='180023_180025']/ControlPoints").InnerXml);
            Assert.Equal("<i><x>1</x><y>2</y><z>3</z></i>", map.SelectSingleNode("//SplineData/v[Name='180023_180025']/ApproximationPoints").InnerXml);
            // The reverse route 180025_180023 must keep its two control points.
            Assert.Equal(2, map.SelectNodes("//SplineData/v[Name='180025_180023']/ControlPoints/i").Count);
        }

        [Fact]
        public void AnUnknownCommandIsNamed()
        {
            // Command returns here only because the message was printed, since no WD.finish is
            // written.
            session.Command("nonsense");
            Assert.True(session.Printed("unknown command: nonsense"));
            Assert.False(File.Exists(session.Layout.At("bin/WD.finish")));
        }
    }
}
