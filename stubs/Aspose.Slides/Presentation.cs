// Stand-in for Aspose.Slides, which needs a paid licence key: a presentation of slides that hold
// pictures, saved as a .pptx through DocumentFormat.OpenXml. Only what PPTExporter calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using DocumentFormat.OpenXml.Packaging;

namespace Aspose.Slides.Export
{
    public enum SaveFormat { Pptx }
}

namespace Aspose.Slides
{
    public enum ShapeType { Rectangle }

    public interface IPPImage
    {
        /// <summary>In pixels.</summary>
        int Width { get; }
        int Height { get; }
    }

    public class SlideSize
    {
        /// <summary>In points: 10 by 7.5 inches.</summary>
        public SizeF Size = new SizeF(720, 540);
    }

    public class LayoutSlide
    {
    }

    public class ImageCollection
    {
        private class Image : IPPImage
        {
            internal byte[] Data;
            public int Width { get; internal set; }
            public int Height { get; internal set; }
        }

        public IPPImage AddImage(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(copy);
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(copy.ToArray())))
                return new Image { Data = copy.ToArray(), Width = image.Width, Height = image.Height };
        }

        internal static byte[] DataOf(IPPImage image)
        {
            return ((Image)image).Data;
        }
    }

    public class ShapeCollection
    {
        internal List<KeyValuePair<RectangleF, IPPImage>> Pictures = new List<KeyValuePair<RectangleF, IPPImage>>();

        /// <summary>
        /// Places the image in a frame at x, y of width by height points.
        /// </summary>
        public void AddPictureFrame(ShapeType shapeType, float x, float y, float width, float height, IPPImage image)
        {
            // shapeType is ignored and nothing is returned. Aspose.Slides returns the
            // IPictureFrame it adds.
            Pictures.Add(new KeyValuePair<RectangleF, IPPImage>(new RectangleF(x, y, width, height), image));
        }
    }

    public class Slide
    {
        public ShapeCollection Shapes = new ShapeCollection();
    }

    public class SlideCollection : List<Slide>
    {
        public Slide AddEmptySlide(LayoutSlide layout)
        {
            // The layout argument is ignored: every slide is written against the single layout
            // that Save makes. Aspose.Slides bases the new slide on the layout given.
            Add(new Slide());
            return this[Count - 1];
        }
    }

    public class Presentation
    {
        /// <summary>A new presentation holds one empty slide.</summary>
        public SlideCollection Slides = new SlideCollection { new Slide() };
        public List<LayoutSlide> LayoutSlides = new List<LayoutSlide> { new LayoutSlide() };
        public ImageCollection Images = new ImageCollection();
        public SlideSize SlideSize = new SlideSize();

        const String Namespaces = " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";
        const String EmptyTree = "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";
        const String Fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";

        static long Emu(float points)
        {
            return (long)(points * 12700);
        }

        static void Write(OpenXmlPart part, String xml)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
            using (Stream stream = part.GetStream(FileMode.Create))
                stream.Write(bytes, 0, bytes.Length);
        }

        static String Repeat(String xml)
        {
            return xml + xml + xml;
        }

        /// <summary>
        /// format is ignored and the output is a .pptx. Aspose.Slides writes the format that is
        /// asked for.
        /// </summary>
        public void Save(Stream stream, Export.SaveFormat format)
        {
            using (PresentationDocument doc = PresentationDocument.Create(stream, DocumentFormat.OpenXml.PresentationDocumentType.Presentation))
            {
                PresentationPart presentation = doc.AddPresentationPart();
                SlideMasterPart master = presentation.AddNewPart<SlideMasterPart>();
                SlideLayoutPart layout = master.AddNewPart<SlideLayoutPart>();
                layout.AddPart(master);
                ThemePart theme = master.AddNewPart<ThemePart>();
                presentation.AddPart(theme);

                StringBuilder slideIds = new StringBuilder();
                int slideId = 256;
                foreach (Slide slide in Slides)
                {
                    SlidePart part = presentation.AddNewPart<SlidePart>();
                    part.AddPart(layout);
                    StringBuilder tree = new StringBuilder(EmptyTree);
                    int id = 2;
                    foreach (KeyValuePair<RectangleF, IPPImage> picture in slide.Shapes.Pictures)
                    {
                        byte[] data = ImageCollection.DataOf(picture.Value);
                        ImagePart image = part.AddImagePart(data[0] == 0xFF ? "image/jpeg" : "image/png");
                        image.FeedData(new MemoryStream(data));
                        RectangleF frame = picture.Key;
                        tree.AppendFormat("<p:pic><p:nvPicPr><p:cNvPr id=\"{0}\" name=\"Picture {0}\"/><p:cNvPicPr/><p:nvPr/></p:nvPicPr>"
                            + "<p:blipFill><a:blip r:embed=\"{1}\"/><a:stretch><a:fillRect/></a:stretch></p:blipFill>"
                            + "<p:spPr><a:xfrm><a:off x=\"{2}\" y=\"{3}\"/><a:ext cx=\"{4}\" cy=\"{5}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr></p:pic>",
                            id++, part.GetIdOfPart(image), Emu(frame.X), Emu(frame.Y), Emu(frame.Width), Emu(frame.Height));
                    }
                    Write(part, "<p:sld" + Namespaces + "><p:cSld><p:spTree>" + tree + "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>");
                    slideIds.AppendFormat("<p:sldId id=\"{0}\" r:id=\"{1}\"/>", slideId++, presentation.GetIdOfPart(part));
                }

                Write(presentation, "<p:presentation" + Namespaces + "><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"" + presentation.GetIdOfPart(master) + "\"/></p:sldMasterIdLst>"
                    + "<p:sldIdLst>" + slideIds + "</p:sldIdLst>"
                    + "<p:sldSz cx=\"" + Emu(SlideSize.Size.Width) + "\" cy=\"" + Emu(SlideSize.Size.Height) + "\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
                Write(master, "<p:sldMaster" + Namespaces + "><p:cSld><p:spTree>" + EmptyTree + "</p:spTree></p:cSld>"
                    + "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>"
                    + "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"" + master.GetIdOfPart(layout) + "\"/></p:sldLayoutIdLst></p:sldMaster>");
                Write(layout, "<p:sldLayout" + Namespaces + "><p:cSld><p:spTree>" + EmptyTree + "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>");

                StringBuilder colors = new StringBuilder("<a:dk1><a:srgbClr val=\"000000\"/></a:dk1><a:lt1><a:srgbClr val=\"FFFFFF\"/></a:lt1><a:dk2><a:srgbClr val=\"1F497D\"/></a:dk2><a:lt2><a:srgbClr val=\"EEECE1\"/></a:lt2>");
                foreach (String name in new[] { "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink" })
                    colors.Append("<a:" + name + "><a:srgbClr val=\"4F81BD\"/></a:" + name + ">");
                String font = "<a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/>";
                Write(theme, "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Office\"><a:themeElements>"
                    + "<a:clrScheme name=\"Office\">" + colors + "</a:clrScheme>"
                    + "<a:fontScheme name=\"Office\"><a:majorFont>" + font + "</a:majorFont><a:minorFont>" + font + "</a:minorFont></a:fontScheme>"
                    + "<a:fmtScheme name=\"Office\"><a:fillStyleLst>" + Repeat(Fill) + "</a:fillStyleLst>"
                    + "<a:lnStyleLst>" + Repeat("<a:ln w=\"9525\">" + Fill + "</a:ln>") + "</a:lnStyleLst>"
                    + "<a:effectStyleLst>" + Repeat("<a:effectStyle><a:effectLst/></a:effectStyle>") + "</a:effectStyleLst>"
                    + "<a:bgFillStyleLst>" + Repeat(Fill) + "</a:bgFillStyleLst></a:fmtScheme></a:themeElements></a:theme>");
            }
        }
    }
}
