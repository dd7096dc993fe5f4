/*
 * Runs BeautifyXML on small files written into a Layout and checks the two-space indentation it
 * writes, where the result goes, and how -c comments GUID leaves. A run without -d rewrites its
 * source in place, and a run without arguments or with unreadable XML exits with 1.
 */
using System.IO;
using Xunit;

namespace ModTool.Tests
{
    public class BeautifyXmlTests
    {
        [Fact]
        public void WithoutArgumentsPrintsItsSyntax()
        {
            using (Layout layout = new Layout())
            {
                var run = layout.Run("BeautifyXML");
                Assert.Equal(1, run.Code);
                Assert.Contains("BeautifyXML <source> [-d:dest] [-c]", run.Output);
            }
        }

        [Fact]
        public void ReformatsIntoTheDestinationOrElseRewritesTheSource()
        {
            using (Layout layout = new Layout())
            {
                // The run with -d must leave in.xml as written; only the later run without -d
                // rewrites it.
                File.WriteAllText(layout.At("in.xml"), "<a><b>1</b></a>");

                Assert.Equal(0, layout.Run("BeautifyXML", @"..\in.xml", @"-d:..\out.xml").Code);
                Assert.Equal("<a>\n  <b>1</b>\n</a>", layout.Read("out.xml").Replace("\r", ""));
                Assert.Equal("<a><b>1</b></a>", layout.Read("in.xml"));

                Assert.Equal(0, layout.Run("BeautifyXML", @"..\in.xml").Code);
                Assert.Equal("<a>\n  <b>1</b>\n</a>", layout.Read("in.xml").Replace("\r", ""));
            }
        }

        [Fact]
        public void CommentsGuidLeavesWithTheirGermanNamesAndKeepsOnlyAuthorComments()
        {
            using (Layout layout = new Layout())
            {
                // -c takes its names from the German texts here, and --- is expected to come out
                // as a single -.
                File.WriteAllText(layout.At("source_xml/texts_german.xml"), layout.Read("source_xml/texts_german.xml").Replace("<Text>Mehl</Text>", "<Text>Mehl---fein</Text>"));
                // Of the two comments only the one starting with Author: is kept; 42 has no text,
                // and the Name leaf holding a GUID number gets no comment either.
                File.WriteAllText(layout.At("in.xml"), "<ModOps><!-- Author: Me --><!-- old --><Asset><GUID>1500001</GUID><Name>1500001</Name><Product>1010196</Product><Product>42</Product></Asset></ModOps>");

                Assert.Equal(0, layout.Run("BeautifyXML", @"..\in.xml", @"-d:..\out.xml", "-c").Code);

                // Strips line breaks and two-space indents so that the whole result compares as
                // one line.
                string result = layout.Read("out.xml").Replace("\r", "").Replace("\n", "").Replace("  ", "");
                Assert.Equal("<ModOps><!-- Author: Me --><Asset><GUID>1500001</GUID><!-- B\u00e4ckerei --><Name>1500001</Name><Product>1010196</Product><!-- Mehl-fein --><Product>42</Product></Asset></ModOps>", result);
            }
        }

        [Fact]
        public void AnUnreadableSourcePrintsAnError()
        {
            using (Layout layout = new Layout())
            {
                // An unclosed element makes loading fail.
                File.WriteAllText(layout.At("broken.xml"), "<a>");
                var run = layout.Run("BeautifyXML", @"..\broken.xml");
                Assert.Equal(1, run.Code);
                Assert.Contains(@"error opening file: ..\broken.xml", run.Output);
            }
        }
    }
}
