/*
 * Keeps the matched url(...) text, minus its first four and last characters, in url and replaces
 * the match with nothing.
 */
using System;

namespace AnalyzerExportFramework
{
    public class UrlSizzer : Sizzer
    {
        public String url;

        public UrlSizzer() : base("url(", ")") { }

        protected override string onTargetFound(string target)
        {
            url = target.Substring(4,target.Length-5);
            return string.Empty;
        }
    }
}
