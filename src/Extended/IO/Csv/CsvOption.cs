/*
 * Bit flags for CSV handling; each member is its own power of two, so they combine freely,
 * AllQuote joins both quote styles and Default combines four options.
 */
using System;

namespace Extended.IO.Csv
{
    [Flags]
    public enum CsvOption
    {
        None = 0,
        AddCr = 1,
        Double = 2,
        Equals = 4,
        Escape = 8,
        FreeEscape = 16,
        Formula = 32,
        IgnoreCr = 64,
        Quote = 128,
        SingleQuote = 256,
        Trim = 512,
        WhiteSpace = 1024,
        Comment = 2048,
        CommentLine = 4096,
        CommentQuote = 8192,
        EmptyLine = 16384,
        AllQuote = CsvOption.Quote + CsvOption.SingleQuote,
        Default = CsvOption.Double + CsvOption.IgnoreCr + CsvOption.Quote + CsvOption.WhiteSpace
    };
}
