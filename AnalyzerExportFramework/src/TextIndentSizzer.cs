using System;
using System.Linq;
using System.Text;

namespace AnalyzerExportFramework
{
    public class TextIndentSizzer : Sizzer
    {
        public int pixel = 0;

        public TextIndentSizzer() : base("text-indent:", "px") { }

        public String getSpace()
        {
            if (pixel > 0)
            {
                // Each 8 pixels become one &nbsp; and any remainder is dropped, so 20px gives 2
                // spaces and 7px gives none.
                int space = pixel / 8;
                StringBuilder txt = new StringBuilder();
                for (int i = 0; i < space; i++)
                    txt.Append("&nbsp;");
                return txt.ToString();
            }
            return String.Empty;
        }

        protected override string onTargetFound(string target)
        {
            // Strips the 12-character "text-indent:" and the 2-character "px", so
            // "text-indent:16px" parses as 16. Unparsable text gives 0 and no spaces.
            if (!Int32.TryParse(target.Substring(12, target.Length - 14), out pixel))
                pixel = 0;
            return string.Empty;
        }
    }
}
