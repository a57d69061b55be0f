/*
 * Calls each sizzer's run on a sample string to check what it strips and what it keeps, and reads
 * settings through AppKeyReader from a config written by WorkerTests.WriteConfig.
 */
using System;
using Xunit;

namespace AnalyzerExportFramework.Tests
{
    public class SizzerTests
    {
        [Fact]
        public void SizzersReplaceEachPieceAndReadItsValue()
        {
            UrlSizzer url = new UrlSizzer();
            Assert.Equal("<td style=\"background-image:;\">", url.run("<td style=\"background-image:url(a.png);\">"));
            Assert.Equal("a.png", url.url);

            TextIndentSizzer indent = new TextIndentSizzer();
            // The text-indent piece is removed but the spaces around it stay, and 16px reads back
            // as two non-breaking spaces.
            Assert.Equal("a  b", indent.run("a text-indent:16px b"));
            Assert.Equal("&nbsp;&nbsp;", indent.getSpace());

            LegendItemsSizzer legend = new LegendItemsSizzer();
            // Only the closed legend div is cut out and kept in Target; the unclosed one is left
            // in place.
            Assert.Equal("x y <div legendItems=\"true\"> open", legend.run("x <div legendItems=\"true\">1</div>y <div legendItems=\"true\"> open"));
            Assert.Equal("<div legendItems=\"true\">1</div>", legend.Target);
        }

        [Fact]
        public void AppKeyReaderGivesNullForAMissingFileOrKey()
        {
            WorkerTests.WriteConfig("2", "");
            Assert.Equal("2", AppKeyReader.getAppSetting("AnalyzerExportService.exe.config", "EnableMultiCPU"));
            Assert.Null(AppKeyReader.getAppSetting("AnalyzerExportService.exe.config", "Missing"));
            Assert.Null(AppKeyReader.getAppSetting("Missing.exe.config", "TcpPort"));
        }
    }
}
