// Stand-in for Apitron.PDF.Rasterizer, the PDF renderer, which can't be had here. It reads a PDF's
// pages and their sizes, and renders each page as a blank white bitmap of the size asked.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Apitron.PDF.Rasterizer.Configuration;

namespace Apitron.PDF.Rasterizer.Configuration
{
    public enum ScaleMode { None, Fit }

    public class RenderingSettings
    {
        public ScaleMode ScaleMode;
    }
}

namespace Apitron.PDF.Rasterizer
{
    public class Document
    {
        public List<Page> Pages = new List<Page>();

        public Document(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            String pdf = Encoding.GetEncoding(28591).GetString(copy.ToArray());
            Regex box = new Regex(@"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");
            // A page without a MediaBox of its own takes the page tree's, else Letter.
            Match tree = new Regex(@"/Type\s*/Pages\b[^>]*").Match(pdf);
            Match inherited = box.Match(tree.Success ? tree.Value : "");
            foreach (Match obj in new Regex(@"\bobj\b(.*?)\bendobj\b", RegexOptions.Singleline).Matches(pdf))
            {
                if (!Regex.IsMatch(obj.Value, @"/Type\s*/Page(?![a-zA-Z])"))
                    continue;
                Match size = box.Match(obj.Value);
                if (!size.Success)
                    size = inherited;
                Pages.Add(size.Success
                    ? new Page(Number(size, 3) - Number(size, 1), Number(size, 4) - Number(size, 2))
                    : new Page(612, 792));
            }
        }

        static double Number(Match m, int group)
        {
            return double.Parse(m.Groups[group].Value, CultureInfo.InvariantCulture);
        }
    }

    public class Page
    {
        public double Width;
        public double Height;

        public Page(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public Bitmap Render(int width, int height, RenderingSettings settings, object errorLogger)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(Color.White);
            return bitmap;
        }
    }
}
