/*
 * Produces JPEG images by exporting a PDF through the inherited PDF export and rasterizing its
 * pages with Apitron, one stream per page; Save returns only the first page's image.
 */
using System.Linq;
using Apitron.PDF.Rasterizer;
using System.IO;
using System.Drawing;
using Apitron.PDF.Rasterizer.Configuration;
using System.Drawing.Imaging;

namespace AnalyzerExportFramework {
    public class JPGExporter : PDFExporter {

        public JPGExporter()
            : base() {
        }
        public static MemoryStream[] ConvertPdfToJpg(MemoryStream pdfStream, int dpi) {
            Document document = new Document(pdfStream);
            MemoryStream[] results = new MemoryStream[document.Pages.Count];
            for (int i = 0; i < document.Pages.Count; ++i) {
                Page p = document.Pages[i];
                MemoryStream imgStream = new MemoryStream();

                double ratio = 1;
                // At 96 dpi or more, pages are scaled by 4.167 (about 300/72) and the bitmap is
                // tagged 300 dpi; below 96 they render at 1:1 with the default resolution.
                if (dpi >= 96) {
                    ratio = 4.167;
                }

                double w = p.Width * ratio;
                double h = p.Height * ratio;
                RenderingSettings rendererSettings = new RenderingSettings();
                rendererSettings.ScaleMode = ScaleMode.Fit;

                using (Bitmap img = p.Render((int)w, (int)h, rendererSettings, null)) {
                    if (dpi >= 96) {
                        img.SetResolution(300, 300);
                    }
                    img.Save(imgStream, ImageFormat.Jpeg);
                    results[i] = imgStream;
                }
            }
            return results;
        }
        public override byte[] Save(ExportTask[] tasks) {
            using (MemoryStream pdf = this.SaveToStream(tasks, false, false, false, true)) {
                // 95 lies below the 96 threshold, so with no tasks the pages render unscaled.
                int dpi = 95;
                if (tasks.Length > 0) {
                    dpi = tasks[0].ImageDPI;
                }
                MemoryStream[] jpgs = JPGExporter.ConvertPdfToJpg(pdf, dpi);

                // Only page one's bytes are returned, and a PDF with no pages yields null.
                if (jpgs.Length > 0) {
                    return jpgs[0].ToArray();
                }
            }
            return null;
        }
    }
}
