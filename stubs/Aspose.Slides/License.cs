// Stand-in for Aspose.Slides, which needs a paid licence key.
using System;
using System.IO;

namespace Aspose.Slides
{
    public class License
    {
        /// <summary>
        /// This stand-in holds no key that it could accept: every licence is refused.
        /// </summary>
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("The Aspose.Slides license is invalid: this stand-in refuses every key.");
        }
    }
}
