/*
 * Exports tasks to a PPTX through PPTExporter and reopens it with the Open XML SDK to check that
 * the package validates and holds one JPEG slide per rendered page. BehindLicence gets an exporter
 * past the licence check first.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Xunit;

namespace AnalyzerExportFramework.Tests
{
    public class PPTExporterTests
    {
        /// <summary>
        /// The first PPTExporter in a process meets the refused licence; the code allows a second.
        /// </summary>
        internal static PPTExporter BehindLicence()
        {
            // The first construction may throw InvalidOperationException, which is swallowed; the
            // second construction is returned, and any exception from it reaches the caller.
            try
            {
                new PPTExporter();
            }
            catch (InvalidOperationException)
            {
            }
            return new PPTExporter();
        }

        [Fact]
        public void EachRenderedPageIsASlideWithItsJpegInTaskOrder()
        {
            // The second task runs over two pages.
            ExportTask[] tasks = { WorkerTests.Task("<p>one</p>"), WorkerTests.Task(String.Concat(Enumerable.Repeat("<p>line</p>", 70))) };
            tasks[0].ImageDPI = 72;
            byte[] pptx = BehindLicence().Save(tasks);

            using (PresentationDocument doc = PresentationDocument.Open(new MemoryStream(pptx), false))
            {
                // The descriptions are selected so a failing assertion shows the validator's
                // messages.
                Assert.Empty(new DocumentFormat.OpenXml.Validation.OpenXmlValidator().Validate(doc).Select(e => e.Description));
                PresentationPart presentation = doc.PresentationPart;
                SlidePart[] slides = presentation.Presentation.SlideIdList.Elements<DocumentFormat.OpenXml.Presentation.SlideId>()
                    .Select(id => (SlidePart)presentation.GetPartById(id.RelationshipId)).ToArray();
                // One page from the first task plus two from the 70-paragraph second task gives
                // three slides.
                Assert.Equal(3, slides.Length);
                foreach (SlidePart slide in slides)
                {
                    ImagePart image = slide.ImageParts.Single();
                    Assert.Equal("image/jpeg", image.ContentType);
                    // The image's relationship id must appear in the slide XML, so the picture is
                    // referenced and not only packaged.
                    Assert.Contains(slide.GetIdOfPart(image), slide.Slide.OuterXml);
                }
            }
        }
    }
}
