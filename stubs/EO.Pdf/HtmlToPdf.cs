// Stand-in for EO.Pdf, the HTML-to-PDF renderer, which can't be had here. It writes a real PDF of
// the HTML's text: tags dropped, each table row or block on its own line, laid out on Letter pages,
// with the header, footer and margin that the options ask for. It draws no pictures or styles.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace EO.Pdf
{
    public enum HtmlToPdfAutoFitMode { None, ScaleToFit }

    public class HtmlToPdfOptions
    {
        /// <summary>Page size in inches.</summary>
        public SizeF PageSize = new SizeF(8.5f, 11f);
        /// <summary>Where the content goes on the page, in inches.</summary>
        public RectangleF OutputArea = new RectangleF(0.5f, 0.5f, 7.5f, 10f);
        public String HeaderHtml;
        /// <summary>{page_number} and {total_pages} are replaced on each page.</summary>
        public String FooterHtml;
        public HtmlToPdfAutoFitMode AutoFitX = HtmlToPdfAutoFitMode.ScaleToFit;
        /// <summary>
        /// The stub never reads this value. EO.Pdf waits up to this long for the page to load
        /// before it converts.
        /// </summary>
        public int MaxLoadWaitTime;
    }

    public static class HtmlToPdf
    {
        const float FontSize = 10, Leading = 12, CharWidth = 5;
        static readonly HashSet<String> Blocks = new HashSet<String> {
            "tr", "table", "div", "p", "br", "li", "ul", "ol", "h1", "h2", "h3", "h4", "h5", "h6", "body", "html" };

        public static void ConvertHtml(String html, PdfDocument doc, HtmlToPdfOptions options)
        {
            if (html == null)
                throw new ArgumentNullException("html");
            List<String> lines = TextLines(html);

            float width = options.PageSize.Width * 72, height = options.PageSize.Height * 72;
            RectangleF area = options.OutputArea;
            float left = area.X * 72, top = height - area.Y * 72;
            if (options.AutoFitX == HtmlToPdfAutoFitMode.ScaleToFit)
                lines = Wrap(lines, Math.Max(1, (int)(area.Width * 72 / CharWidth)));
            int perPage = Math.Max(1, (int)(area.Height * 72 / Leading));
            int total = Math.Max(1, (lines.Count + perPage - 1) / perPage);
            for (int p = 0; p < total; p++)
            {
                PdfDocument.Page page = new PdfDocument.Page(width, height);
                for (int i = 0; i < perPage && p * perPage + i < lines.Count; i++)
                    page.Add(left, top - FontSize - i * Leading, lines[p * perPage + i]);
                if (!String.IsNullOrEmpty(options.HeaderHtml))
                    page.Add(left, height - 24, Fill(options.HeaderHtml, p, total));
                if (!String.IsNullOrEmpty(options.FooterHtml))
                    page.Add(left, 16, Fill(options.FooterHtml, p, total));
                doc.pages.Add(page);
            }
        }

        static String Fill(String html, int page, int total)
        {
            return String.Join(" ", TextLines(html.Replace("{page_number}", (page + 1).ToString()).Replace("{total_pages}", total.ToString())));
        }

        /// <summary>
        /// The HTML's text with the tags dropped, one line per table row or block.
        /// </summary>
        static List<String> TextLines(String html)
        {
            HtmlDocument dom = new HtmlDocument();
            dom.LoadHtml(html);
            List<String> lines = new List<String>();
            StringBuilder line = new StringBuilder();
            Collect(dom.DocumentNode, lines, line);
            Flush(lines, line);
            return lines;
        }

        static void Collect(HtmlNode node, List<String> lines, StringBuilder line)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                if (child.NodeType == HtmlNodeType.Text)
                {
                    line.Append(HtmlEntity.DeEntitize(child.InnerText));
                }
                else if (child.NodeType == HtmlNodeType.Element && child.Name != "script" && child.Name != "style" && child.Name != "head")
                {
                    bool block = Blocks.Contains(child.Name);
                    if (block)
                        Flush(lines, line);
                    line.Append(' ');
                    Collect(child, lines, line);
                    line.Append(' ');
                    if (block)
                        Flush(lines, line);
                }
            }
        }

        static void Flush(List<String> lines, StringBuilder line)
        {
            String text = Regex.Replace(line.ToString(), @"\s+", " ").Trim();
            if (text.Length > 0)
                lines.Add(text);
            line.Clear();
        }

        static List<String> Wrap(List<String> lines, int chars)
        {
            List<String> result = new List<String>();
            foreach (String text in lines)
            {
                String rest = text;
                while (rest.Length > chars)
                {
                    int cut = rest.LastIndexOf(' ', chars);
                    if (cut <= 0)
                        cut = chars;
                    result.Add(rest.Substring(0, cut).TrimEnd());
                    rest = rest.Substring(cut).TrimStart();
                }
                result.Add(rest);
            }
            return result;
        }
    }

    public class PdfDocument
    {
        internal List<Page> pages = new List<Page>();

        internal class Page
        {
            internal float Width, Height;
            internal StringBuilder Content = new StringBuilder();

            internal Page(float width, float height)
            {
                Width = width;
                Height = height;
            }

            internal void Add(float x, float y, String text)
            {
                StringBuilder escaped = new StringBuilder();
                foreach (char c in text)
                {
                    if (c == '\\' || c == '(' || c == ')')
                        escaped.Append('\\').Append(c);
                    else
                        escaped.Append(c > 255 ? '?' : c);
                }
                Content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 10 Tf {0:0.##} {1:0.##} Td ({2}) Tj ET\n", x, y, escaped);
            }
        }

        /// <summary>
        /// Joins the documents' pages in the order given.
        /// </summary>
        public static PdfDocument Merge(params PdfDocument[] docs)
        {
            PdfDocument result = new PdfDocument();
            foreach (PdfDocument doc in docs)
                result.pages.AddRange(doc.pages);
            return result;
        }

        public void Save(Stream stream)
        {
            // Every character is one byte: Add leaves none above 255.
            List<String> objects = new List<String>();
            StringBuilder kids = new StringBuilder();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(null);
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            foreach (Page page in pages)
            {
                kids.Append(objects.Count + 1).Append(" 0 R ");
                objects.Add(String.Format(CultureInfo.InvariantCulture,
                    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>",
                    page.Width, page.Height, objects.Count + 2));
                String content = page.Content.ToString();
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "endstream");
            }
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>";

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            byte[] bytes = Encoding.GetEncoding(28591).GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
