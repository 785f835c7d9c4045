/*
 * Event data carrying an OCR regular expression string, set only through the constructor.
 */
using System;

namespace MobiHybrid.Shared
{
    public class ScannerEventArgs : EventArgs
    {
        public string OCRRegEx { get; private set; }

        public ScannerEventArgs(string ocr_regex)
        {
            OCRRegEx = ocr_regex;
        }
    }
}
