/*
 * Checks the image and PDF exporters on tasks from WorkerTests.Task: the JPEG size at two DPI
 * settings, that PDF output doesn't depend on the EnableMultiCPU thread count, and that a failing
 * task's ArgumentNullException comes out of Save.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace AnalyzerExportFramework.Tests
{
    public class PDFExporterTests
    {
        [Fact]
        public void JpgIsTheFirstPageScaledAtNinetySixDpiAndAsIsBelow()
        {
            using (Image image = Image.FromStream(new MemoryStream(new JPGExporter().Save(new[] { WorkerTests.Task("<p>a</p>") }))))
            {
                // 2550/612 and 3300/792 both come to about 4.17, so the DPI 96 image is the DPI 72
                // size scaled by one factor on both axes.
                Assert.Equal(new Size(2550, 3300), image.Size);
            }
            ExportTask task = WorkerTests.Task("<p>a</p>");
            task.ImageDPI = 72;
            using (Image image = Image.FromStream(new MemoryStream(new JPGExporter().Save(new[] { task }))))
            {
                Assert.Equal(new Size(612, 792), image.Size);
            }
        }

        [Fact]
        public void MultiCpuGivesTheSamePagesAsOneByOne()
        {
            ExportTask[] tasks = { WorkerTests.Task("<p>one</p>"), WorkerTests.Task("<p>two</p>"), WorkerTests.Task("<p>three</p>") };
            PDFExporter parallel = new PDFExporter();
            parallel.EnableMultiCPU = 2;

            // Comparing whole byte arrays requires the parallel PDF to be byte-for-byte identical
            // to the one-thread PDF.
            Assert.Equal(new PDFExporter().Save(tasks), parallel.Save(tasks));
        }

        [Fact]
        public void MultiCpuRethrowsTheErrorOfAFailingTask()
        {
            foreach (int threads in new[] { 1, 2 })
            {
                // The null task is tried alone and after a good one, so the error must surface
                // whether or not other tasks succeed.
                foreach (ExportTask[] tasks in new[] { new[] { WorkerTests.Task(null) }, new[] { WorkerTests.Task("<p>a</p>"), WorkerTests.Task(null) } })
                {
                    PDFExporter exporter = new PDFExporter();
                    exporter.EnableMultiCPU = threads;
                    Assert.Equal("html", Assert.Throws<ArgumentNullException>(() => exporter.Save(tasks)).ParamName);
                }
            }
        }
    }
}
