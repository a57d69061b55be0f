/*
 * Keeps the last text found between the legend-items div markers in Target and returns an empty
 * replacement for it.
 */
using System;

namespace AnalyzerExportFramework
{
    public class LegendItemsSizzer : Sizzer
    {
        public String Target;
        public LegendItemsSizzer() : base("<div legendItems=\"true\">", "</div>") { }

        protected override string onTargetFound(string target)
        {
            this.Target = target;
            return string.Empty;
        }
    }
}
