using System;
using System.Drawing;
using System.IO;
using Aspose.Slides;
using Aspose.Slides.Export;

namespace AnalyzerExportFramework {
    public class PPTExporter : PDFExporter {

        public PPTExporter()
            : base() {
            Exporter.SetPPTLicence();
        }
        /// <summary>
        /// Renders the tasks to page images as JPGExporter does and puts each page, in order, on a
        /// slide of its own, scaled to fit the slide and centred on it.
        /// </summary>
        public override byte[] Save(ExportTask[] tasks) {
            using (MemoryStream pdf = this.SaveToStream(tasks, false, false, false, true)) {
                int dpi = 95;
                if (tasks.Length > 0) {
                    dpi = tasks[0].ImageDPI;
                }
                MemoryStream[] jpgs = JPGExporter.ConvertPdfToJpg(pdf, dpi);

                Presentation presentation = new Presentation();
                SizeF size = presentation.SlideSize.Size;
                for (int i = 0; i < jpgs.Length; ++i) {
                    // A new presentation already holds the first slide.
                    if (i > 0) {
                        presentation.Slides.AddEmptySlide(presentation.LayoutSlides[0]);
                    }
                    IPPImage image = presentation.Images.AddImage(jpgs[i]);
                    float scale = Math.Min(size.Width / image.Width, size.Height / image.Height);
                    float width = image.Width * scale;
                    float height = image.Height * scale;
                    presentation.Slides[i].Shapes.AddPictureFrame(ShapeType.Rectangle, (size.Width - width) / 2, (size.Height - height) / 2, width, height, image);
                }
                using (MemoryStream pptx = new MemoryStream()) {
                    presentation.Save(pptx, SaveFormat.Pptx);
                    return pptx.ToArray();
                }
            }
        }
    }
}
