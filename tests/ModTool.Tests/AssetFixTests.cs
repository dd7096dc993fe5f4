/*
 * Runs the AssetFix tool end to end inside a Layout and checks the files it writes and the text it
 * prints. Each test opens a fresh Layout in a using block, calls layout.Run with the tool name and
 * its arguments, and reads the results back through layout.At, Load or layout.Read. A path handed
 * to the tool starts with ..\ and names the same file the test reaches from the layout root with
 * At, as ..\partial.xml does partial.xml. The world map tests pass the mods folder in Mods and
 * read back the map file in Map, while -x and the spline list switches write into bin.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace ModTool.Tests
{
    public class AssetFixTests
    {
        /// <summary>
        /// Passed as the first argument of every world map test; Map is the file under it that
        /// those tests read back.
        /// </summary>
        private const string Mods = @"..\game\mods";
        private const string Map = "game/mods/[Sessions] ModTool/data/graphics/ui/3d_objects/world_map/world_map_01.xml";

        private static XmlDocument Load(Layout layout, string relative)
        {
            XmlDocument document = new XmlDocument();
            document.Load(layout.At(relative));
            return document;
        }

        /// <summary>
        /// Joins the points of one route's list as x;y;z, separated by single spaces, in document
        /// order. A list with no i children gives the empty string, so a new route without control
        /// points compares equal to "". The route name and list name are pasted into the XPath as
        /// they stand.
        /// </summary>
        private static string Points(XmlDocument map, string route, string list) =>
            string.Join(" ", map.SelectNodes("//SplineData/v[Name='" + route + "']/" + list + "/i").Cast<XmlNode>().Select(i => i.SelectSingleNode("x").InnerText + ";" + i.SelectSingleNode("y").InnerText + ";" + i.SelectSingleNode("z").InnerText));

        [Fact]
        public void HelpSwitchPrintsTheLongHelp()
        {
            using (Layout layout = new Layout())
            {
                var run = layout.Run("AssetFix", "-h");
                // Printing the long help ends with exit code 1, as the short help does below.
                Assert.Equal(1, run.Code);
                Assert.Contains("AssetFix is part of the ModTool Collection", run.Output);
            }
        }

        [Fact]
        public void FewerThanThreeArgumentsPrintTheShortHelp()
        {
            using (Layout layout = new Layout())
            {
                var run = layout.Run("AssetFix", "a.xml");
                Assert.Equal(1, run.Code);
                Assert.Contains("AssetFix <asset.xml> <result.xml> <lang> [-c] [-y]", run.Output);
            }
        }

        [Fact]
        public void ExtractSwitchWritesTheGroupWithThatGuid()
        {
            using (Layout layout = new Layout())
            {
                // -x takes only a GUID and writes its group to bin/__TEST.xml; that group is
                // expected to hold four Asset elements.
                layout.Run("AssetFix", "-x", "500200");
                XmlDocument test = Load(layout, "bin/__TEST.xml");
                Assert.Equal("500200", test.SelectSingleNode("/ModOps/ModOp/Group/GUID").InnerText);
                Assert.Equal(4, test.SelectNodes("//Asset").Count);
            }
        }

        [Fact]
        public void WorldMapSwitchCopiesTheRoutesAndMarkerOf180023()
        {
            using (Layout layout = new Layout())
            {
                // -w adds the place 9999 at x 100 and z 200 by copying 180023: its two routes to
                // and from 180025 stay, and four new routes join 9999 with both 180023 and 180025.
                layout.Run("AssetFix", Mods, "-w", "9999", "100", "200");
                XmlDocument map = Load(layout, Map);
                Assert.Equal(new[] { "180023_180025", "180025_180023", "180023_9999", "9999_180023", "9999_180025", "180025_9999" }, map.SelectNodes("//SplineData/k").Cast<XmlNode>().Select(k => k.InnerText));
                // The two existing routes keep ids 401 and 402; the four new ones take 501 to 504,
                // though not in key order, and the new marker takes 505, which IdCounter then
                // holds.
                Assert.Equal(new[] { "401", "402", "502", "503", "501", "504" }, map.SelectNodes("//SplineData/v/Id").Cast<XmlNode>().Select(i => i.InnerText));
                // The new route from 9999 to 180025 starts with no control points.
                Assert.Equal("", Points(map, "9999_180025", "ControlPoints"));
                XmlNode marker = map.SelectSingleNode("//DummyRoot/Groups/i[Name='9999']");
                Assert.Equal("505", marker.SelectSingleNode("Id").InnerText);
                Assert.Equal("100", marker.SelectSingleNode("Position/x").InnerText);
                Assert.Equal("200", marker.SelectSingleNode("Position/z").InnerText);
                Assert.Equal("505", map.SelectSingleNode("//IdCounter").InnerText);
            }
        }

        [Fact]
        public void DeleteSwitchRemovesTheGuidsRoutesAndMarkerWhole()
        {
            using (Layout layout = new Layout())
            {
                // Adds 9999 first so that -d has routes and a marker to take out; afterwards keys,
                // route values and markers must all be back to the two places 180023 and 180025.
                layout.Run("AssetFix", Mods, "-w", "9999", "100", "200");
                layout.Run("AssetFix", Mods, "-d", "9999");
                XmlDocument map = Load(layout, Map);
                Assert.Equal(new[] { "180023_180025", "180025_180023" }, map.SelectNodes("//SplineData/k").Cast<XmlNode>().Select(k => k.InnerText));
                Assert.Equal(new[] { "180023_180025", "180025_180023" }, map.SelectNodes("//SplineData/v/Name").Cast<XmlNode>().Select(k => k.InnerText));
                Assert.Equal(2, map.SelectNodes("//SplineData/v").Count);
                Assert.Equal(new[] { "180023", "180025" }, map.SelectNodes("//DummyRoot/Groups/i/Name").Cast<XmlNode>().Select(k => k.InnerText));
            }
        }

        [Fact]
        public void SplineSwitchReplacesARouteAndWithFlagOneItsReverse()
        {
            using (Layout layout = new Layout())
            {
                // splines.txt in bin holds a first line from;to;flag, then one x;y;z point per
                // line. With flag 1 the points replace both lists of the named route and, in
                // reverse order, the ApproximationPoints of the reverse route.
                File.WriteAllText(layout.At("bin/splines.txt"), "180023;180025;1\n1;2;3\n4;5;6\n");
                layout.Run("AssetFix", Mods, "-s");
                XmlDocument map = Load(layout, Map);
                Assert.Equal("1;2;3 4;5;6", Points(map, "180023_180025", "ControlPoints"));
                Assert.Equal("1;2;3 4;5;6", Points(map, "180023_180025", "ApproximationPoints"));
                Assert.Equal("4;5;6 1;2;3", Points(map, "180025_180023", "ApproximationPoints"));

                // With flag 0 only the named route 180025_180023 takes the new point, and the
                // forward route written by the first run stays as it was.
                File.WriteAllText(layout.At("bin/splines.txt"), "180025;180023;0\n7;8;9\n");
                layout.Run("AssetFix", Mods, "-s");
                map = Load(layout, Map);
                Assert.Equal("7;8;9", Points(map, "180025_180023", "ControlPoints"));
                Assert.Equal("1;2;3 4;5;6", Points(map, "180023_180025", "ControlPoints"));
            }
        }

        [Fact]
        public void ListAndCountSwitchesWriteTheSelectedPoints()
        {
            using (Layout layout = new Layout())
            {
                // -l writes each point the XPath selects as one line of two fields separated by |,
                // in document order, to bin/splines.txt.
                layout.Run("AssetFix", Mods, "-l", "//SplineData/v[Name='180025_180023']/ControlPoints/i");
                Assert.Equal(new[] { "30|40", "10|20" }, File.ReadAllLines(layout.At("bin/splines.txt")));
                // -n takes the same XPath but writes bin/splines_count.txt, where the first line's
                // first field is expected as 230 instead of 30 and the second line is unchanged.
                layout.Run("AssetFix", Mods, "-n", "//SplineData/v[Name='180025_180023']/ControlPoints/i");
                Assert.Equal(new[] { "230|40", "10|20" }, File.ReadAllLines(layout.At("bin/splines_count.txt")));
            }
        }

        [Fact]
        public void FixModeLaysAnAssetOverItsCommentedBaseAndRebuildsItFromItsTemplate()
        {
            using (Layout layout = new Layout())
            {
                // Turns the English text of Flour into Flour---fine so the comment check below can
                // see --- come out as a single -.
                File.WriteAllText(layout.At("source_xml/texts_english.xml"), layout.Read("source_xml/texts_english.xml").Replace("<Text>Flour</Text>", "<Text>Flour---fine</Text>"));
                // The merge reads the editor files that AssetSplit writes, so they are built
                // first, with -c comments.
                layout.Run("AssetSplit", @"..\source_xml", @"..\EditorFiles\_tAll", "english", "-c");
                // The partial names only its base 1500001, its own GUID, a name, two tags and a
                // CycleTime of 15; everything else must come from the base and its template.
                File.WriteAllText(layout.At("partial.xml"), "<ModOps><ModOp GUID='1900002' Type='AddNextSibling'><Asset><BaseAssetGUID>1500001</BaseAssetGUID><Values><Standard><GUID>1900002</GUID><!-- mine --><Name>my bakery</Name></Standard><Building><Tag>oily</Tag><Tag>small</Tag></Building><FactoryBase><CycleTime>15</CycleTime></FactoryBase></Values></Asset></ModOp></ModOps>");

                var run = layout.Run("AssetFix", @"..\partial.xml", @"..\result.xml", "english", "-c");

                Assert.Contains("formatting assets...done.", run.Output);
                string result = layout.Read("result.xml").Replace("\r", "");
                XmlDocument document = Load(layout, "result.xml");
                Assert.Equal("1900002", document.SelectSingleNode("/ModOps/ModOp/@GUID").Value);
                // The template, BuildModeRandomRotation 90 and both cost ingredients come from the
                // base asset, while CycleTime 15 and the two tags come from the partial.
                Assert.Equal("FactoryBuilding7", document.SelectSingleNode("//Asset/Template").InnerText);
                Assert.Equal("15", document.SelectSingleNode("//FactoryBase/CycleTime").InnerText);
                Assert.Equal("90", document.SelectSingleNode("//Building/BuildModeRandomRotation").InnerText);
                Assert.Equal(new[] { "oily", "small" }, document.SelectNodes("//Building/Tag").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Equal(new[] { "1010017", "1010196" }, document.SelectNodes("//Cost/Costs/Item/Ingredient").Cast<XmlNode>().Select(n => n.InnerText));
                // Neither VectorElement wrappers nor BaseAssetGUID may remain in the result.
                Assert.Null(document.SelectSingleNode("//VectorElement"));
                Assert.Null(document.SelectSingleNode("//BaseAssetGUID"));
                // With language english a GUID leaf is followed by a comment holding its text.
                Assert.Contains("<Product>1010196</Product>\n              <!-- Flour-fine -->", result);
                // Language none still formats the assets but writes no text comments.
                Assert.Contains("formatting assets...done.", layout.Run("AssetFix", @"..\partial.xml", @"..\plain.xml", "none").Output);
                Assert.DoesNotContain("<!-- Flour", layout.Read("plain.xml"));
            }
        }

        [Fact]
        public void FixModeStopsOnAPartialWithoutTemplate()
        {
            using (Layout layout = new Layout())
            {
                // A partial with neither Template nor BaseAssetGUID cannot be rebuilt, so the run
                // stops with a load error and writes no result file.
                File.WriteAllText(layout.At("partial.xml"), "<ModOps><ModOp><Asset><Values /></Asset></ModOp></ModOps>");
                var run = layout.Run("AssetFix", @"..\partial.xml", @"..\result.xml", "english");
                Assert.Contains(@"Could not load ..\partial.xml", run.Output);
                Assert.False(File.Exists(layout.At("result.xml")));
            }
        }
    }
}
