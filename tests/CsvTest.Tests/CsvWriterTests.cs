/*
 * Writes rows to a StringWriter through CsvWriter and compares the exact text produced. The checks
 * cover quoting, escaping, comments, empty rows, tables and line endings.
 */
using System.Data;
using System.IO;
using Extended.IO.Csv;
using Xunit;

namespace CsvTest.Tests
{
    public class CsvWriterTests
    {
        /// <summary>
        /// Writes one row holding one value and returns the text produced.
        /// </summary>
        private static string Write(CsvOption options, string value)
        {
            StringWriter text = new StringWriter();
            CsvWriter writer = new CsvWriter(text);
            writer.Options = options;
            writer.WriteRowStart();
            writer.Write(value);
            writer.WriteRowEnd();
            return text.ToString();
        }

        [Fact]
        public void WritesValuesRowsTablesCommentsAndEmptyRows()
        {
            StringWriter text = new StringWriter();
            CsvWriter writer = new CsvWriter(text);
            writer.Options = CsvOption.Default | CsvOption.Comment | CsvOption.EmptyLine;
            int rows = 0;
            writer.RowEnd += delegate { rows++; };
            writer.WriteComment("note");
            writer.WriteRowStart();
            writer.Write("a,b");
            writer.Write(5);
            writer.Write("say \"hi\"");
            writer.WriteRowEnd();
            writer.WriteRowEmpty();
            DataTable table = new DataTable();
            table.Columns.Add("X");
            table.Columns.Add("Y");
            table.Rows.Add("1", null);
            writer.WriteTable(table);

            // Trace: the comment gets #, "a,b" is quoted for its comma, the quotes in say "hi" are
            // doubled, the empty row is a bare row end, and the table writes its header, then null
            // as an empty field.
            Assert.Equal("#note\n\"a,b\",5,\"say \"\"hi\"\"\"\n\nX,Y\n1,\n", text.ToString());
            // Five RowEnd events, one per output line.
            Assert.Equal(5, rows);
        }

        [Fact]
        public void WhiteSpaceQuotesEdgeBlanksWithoutAddCr()
        {
            Assert.Equal("\" a \"\n", Write(CsvOption.Default, " a "));
        }

        [Fact]
        public void FreeEscapeEscapesEveryTrailingBlank()
        {
            // Each of the two trailing blanks gets its own backslash, and AddCr ends the row with
            // a carriage return before the newline.
            Assert.Equal("ab\\ \\ \r\n", Write(CsvOption.FreeEscape | CsvOption.WhiteSpace | CsvOption.AddCr, "ab  "));
        }
    }
}
