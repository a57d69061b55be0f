using System;
using System.Text;

namespace AnalyzerExportFramework
{
    /// <summary>
    /// Finds each piece of text from the start text to the first end text after it, both included,
    /// and puts what onTargetFound returns in its place.
    /// </summary>
    public abstract class Sizzer
    {
        private String start;
        private String end;

        public Sizzer(String start, String end)
        {
            this.start = start;
            this.end = end;
        }

        public String run(String html)
        {
            StringBuilder txt = new StringBuilder();
            int pos = 0;
            int found;
            while ((found = html.IndexOf(start, pos, StringComparison.Ordinal)) != -1)
            {
                int last = html.IndexOf(end, found + start.Length, StringComparison.Ordinal);
                // A start text with no end text after it is left as it is.
                if (last == -1)
                    break;
                last += end.Length;
                txt.Append(html, pos, found - pos);
                txt.Append(onTargetFound(html.Substring(found, last - found)));
                pos = last;
            }
            txt.Append(html, pos, html.Length - pos);
            return txt.ToString();
        }

        protected abstract String onTargetFound(String target);
    }
}
