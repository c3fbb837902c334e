using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Extended.IO.Csv
{
    /// <summary>
    /// Provides fast, non-cached forward access to CSV comma-delimited data.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001")]
    public class CsvReader : CsvBase
    {
        private TextReader baseReader;
        /// <summary>
        /// One buffer is reused for every field to avoid an allocation per column. Its contents are
        /// valid only until the next read.
        /// </summary>
        private StringBuilder builder = new StringBuilder(1024);
        private int capacity;
        private bool isEquals;
        /// <summary>
        /// This flag is set by ReadRowStart and lets the first field detect an empty line.
        /// </summary>
        private bool isFirstCharInLine;
        private bool isIgnoreCr;
        private bool isLocalReader;
        private Data.INameSpace nameSpace;
        private bool isTrim;
        /// <summary>
        /// Once this is set, only the rewind in GenerateColumns clears it. Until then HasRow stays
        /// false and ReadRowStart always returns false.
        /// </summary>
        private bool isEndOfStream = false;

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="reader">The specified <see cref="System.IO.TextReader"/> object to read data from.</param>
        public CsvReader(TextReader reader)
            : this(reader, false)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="reader">The specified <see cref="System.IO.TextReader"/> object to read data from.</param>
        /// <param name="isLocal">Determines if the reader should be disposed after <see cref="Dispose"/> was called.</param>
        protected CsvReader(TextReader reader, bool isLocal)
        {
            this.isLocalReader = isLocal;
            // With isLocal false, the caller keeps ownership and Dispose does nothing.
            this.BaseReader = reader;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="stream">The stream to be read from.</param>
        public CsvReader(Stream stream)
            : this(new StreamReader(stream), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="path">The complete file path to read from.</param>
        public CsvReader(string path)
            : this(new StreamReader(path), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="stream">The stream to be read from.</param>
        /// <param name="detectEncodingFromByteOrderMarks">Specifies whether to look for byte order marks at the beginning of the file. Set to false if a specific encoding should be used, or true to attempt to detect the encoding.</param>
        public CsvReader(Stream stream, bool detectEncodingFromByteOrderMarks)
            : this(new StreamReader(stream, detectEncodingFromByteOrderMarks), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="stream">The stream to be read from.</param>
        /// <param name="encoding">The character encoding to use.</param>
        public CsvReader(Stream stream, Encoding encoding)
            : this(new StreamReader(stream, encoding), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="path">The complete file path to read from.</param>
        /// <param name="detectEncodingFromByteOrderMarks">Specifies whether to look for byte order marks at the beginning of the file. Set to false if a specific encoding should be used, or true to attempt to detect the encoding.</param>
        public CsvReader(string path, bool detectEncodingFromByteOrderMarks)
            : this(new StreamReader(path, detectEncodingFromByteOrderMarks), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="path">The complete file path to read from.</param>
        /// <param name="encoding">The character encoding to use.</param>
        public CsvReader(string path, Encoding encoding)
            : this(new StreamReader(path, encoding), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="stream">The stream to be read from.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="detectEncodingFromByteOrderMarks">Specifies whether to look for byte order marks at the beginning of the file. Set to false if a specific encoding should be used, or true to attempt to detect the encoding.</param>
        public CsvReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks)
            : this(new StreamReader(stream, encoding, detectEncodingFromByteOrderMarks), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="path">The complete file path to read from.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="detectEncodingFromByteOrderMarks">Specifies whether to look for byte order marks at the beginning of the file. Set to false if a specific encoding should be used, or true to attempt to detect the encoding.</param>
        public CsvReader(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks)
            : this(new StreamReader(path, encoding, detectEncodingFromByteOrderMarks), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="stream">The stream to be read from.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="detectEncodingFromByteOrderMarks">Specifies whether to look for byte order marks at the beginning of the file. Set to false if a specific encoding should be used, or true to attempt to detect the encoding.</param>
        /// <param name="bufferSize">The minimum buffer size.</param>
        public CsvReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
            : this(new StreamReader(stream, encoding, detectEncodingFromByteOrderMarks, bufferSize), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="path">The complete file path to read from.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="detectEncodingFromByteOrderMarks">Specifies whether to look for byte order marks at the beginning of the file. Set to false if a specific encoding should be used, or true to attempt to detect the encoding.</param>
        /// <param name="bufferSize">The minimum buffer size.</param>
        public CsvReader(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
            : this(new StreamReader(path, encoding, detectEncodingFromByteOrderMarks, bufferSize), true)
        {
        }

        #endregion
        #region Properties
        /// <summary>
        /// Gets the base <see cref="System.IO.TextReader"/> object for this Csv reader.
        /// </summary>
        public TextReader BaseReader
        {
            get
            {
                return this.baseReader;
            }
            private set
            {
                this.baseReader = value;
            }
        }
        /// <summary>
        /// Gets or sets the default column capacity.
        /// </summary>
        /// <value>The capacity.</value>
        public int Capacity
        {
            get
            {
                return this.capacity;
            }
            set
            {
                this.capacity = value;
            }
        }

        /// <summary>
        /// Gets whether or not the reader is reading a single row.
        /// </summary>
        /// <value><c>true</c> if the current position is a column (not necessarily in a row); otherwise <c>false</c>.</value>
        public bool HasColumn
        {
            get
            {
                // This is true between ReadRowStart and the end of the row's last field.
                return this.isInRow;
            }
        }
        /// <summary>
        /// Gets whether or not the reader has finished reading.
        /// </summary>
        /// <value><c>true</c> if the rest of the file contains any rows; otherwise <c>false</c>.</value>
        public bool HasRow
        {
            get
            {
                return !this.isEndOfStream;
            }
        }
        /// <summary>
        /// Gets or sets the <see cref="INameSpace"/> used for generating column names.
        /// </summary>
        /// <value>The namespace.</value>
        public Data.INameSpace NameSpace
        {
            get
            {
                // A default namespace is created lazily on first use when none was assigned.
                if (this.nameSpace == null)
                    this.nameSpace = new Data.SimpleNameSpace();
                return this.nameSpace;
            }
            set
            {
                this.nameSpace = value;
            }
        }

        #endregion
        #region ReadColumn
        /// <summary>
        /// Reads the next column as the type <c>T</c>.
        /// </summary>
        /// <exception cref="System.ArgumentException">Not a supported <c>T</c> type.</exception>
        /// <exception cref="System.InvalidOperationException">The reader is not in a row.</exception>
        public T ReadColumn<T>()
        {
            return (T)this.ReadColumn(typeof(T));
        }
        /// <summary>
        /// Reads the next column as the specified type.
        /// </summary>
        /// <exception cref="System.ArgumentException">Not a supported <paramref name="type"/>.</exception>
        /// <exception cref="System.InvalidOperationException">The reader is not in a row.</exception>
        public object ReadColumn(Type type)
        {
            // Each typed read consumes one field. A parse failure leaves the reader positioned
            // after that field.
            if (type == typeof(string))
                return this.ReadString();
            if (type == typeof(int))
                return this.ReadInt32();
            if (type == typeof(uint))
                return this.ReadUInt32();
            if (type == typeof(long))
                return this.ReadInt64();
            if (type == typeof(ulong))
                return this.ReadUInt64();
            if (type == typeof(decimal))
                return this.ReadDecimal();
            if (type == typeof(double))
                return this.ReadDouble();
            if (type == typeof(float))
                return this.ReadSingle();
            if (type == typeof(short))
                return this.ReadInt16();
            if (type == typeof(ushort))
                return this.ReadUInt16();
            if (type == typeof(DateTime))
                return this.ReadDateTime();
            if (type == typeof(byte))
                return this.ReadByte();
            if (type == typeof(sbyte))
                return this.ReadSByte();
            if (type == typeof(bool))
                return this.ReadBoolean();
            if (type == typeof(char))
                return this.ReadChar();
            throw new ArgumentException("type is not supported.");
        }

        #endregion
        #region ReadBoolean, ReadByte, ReadChar, ReadDateTime, ReadDecimal, ReadDouble, ReadInt16, ReadInt32, ReadInt64, ReadSByte, ReadSingle, ReadString, ReadUInt16, ReadUInt32, ReadUInt64
        /// <summary>
        /// Reads the next column as a Boolean.
        /// </summary>
        public Boolean ReadBoolean()
        {
            return Boolean.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as a Byte.
        /// </summary>
        public Byte ReadByte()
        {
            return Byte.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as a Character.
        /// </summary>
        public Char ReadChar()
        {
            return Char.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as a DateTime.
        /// </summary>
        public DateTime ReadDateTime()
        {
            // Parsing uses the current culture, so the text must match the pattern that culture
            // expects.
            return DateTime.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as a Decimal.
        /// </summary>
        public Decimal ReadDecimal()
        {
            return Decimal.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as a Double.
        /// </summary>
        public Double ReadDouble()
        {
            return Double.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as an Integer16.
        /// </summary>
        public Int16 ReadInt16()
        {
            return Int16.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as an Integer32.
        /// </summary>
        public Int32 ReadInt32()
        {
            return Int32.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as an Integer64.
        /// </summary>
        public Int64 ReadInt64()
        {
            return Int64.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as a signed Byte.
        /// </summary>
        public SByte ReadSByte()
        {
            return SByte.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as a Float.
        /// </summary>
        public Single ReadSingle()
        {
            return Single.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as a string.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The reader is not in a row.</exception>
        public string ReadString()
        {
            return this.ReadString(false);
        }
        /// <summary>
        /// Reads the next column as a string.
        /// </summary>
        /// <param name="skip">Determines if this should be skipped, and return value will be <c>null</c>.</param>
        /// <returns><c>null</c> if the column was skipped.</returns>
        /// <exception cref="System.InvalidOperationException">The reader is not in a row.</exception>
        public string ReadString(bool skip)
        {
            // Check if in a row
            if (!this.isInRow) {
                // Every field must be read inside a row opened by ReadRowStart.
                throw new InvalidOperationException("CSV reader is not in a row.");
            }

            // internal states
            bool isStart = true; // this is a flag set when searching for the first valid character

            bool isComment = false; // is this a comment?
            // The opening quote character is stored here; -1 means the reader is not inside
            // quotes.
            int isQuote = -1; // the opening quote character

            // internal states only used if `isTrim`
            int index = 0;

            // internal states only used in building return string
            this.builder.Length = 0;

            int number = 0;
            while (number >= 0) {
                // Read char
                number = this.BaseReader.Read();
                // End of stream ends the field as well, and the code after the loop then marks the
                // row and the stream as finished.
                if (number < 0) {
                    break; // end of stream
                }

                char currentChar = (char)number;

                // Search for first char or last quote in a quoted string
                if (isComment) {
                    // If in a comment, discard all chars till end of line
                    if (this.isEndRow(currentChar)) {
                        break; // exit from method
                    }
                }
                else {
                    // Skip to first non-whitespace char
                    if (isStart) {
                        // first char only?
                        if (this.isFirstCharInLine) {
                            // With EmptyLine on, a row end seen as the very first character is
                            // skipped: the row is kept open and reading carries on into the next
                            // line, so blank lines vanish.
                            if (this.isEmptyLine) { // end of line
                                if (this.isEndRow(currentChar)) {
                                    // This can happen when there's a empty line at the start of the file
                                    this.isInRow = true; // force the next char to be a isEndRow
                                    continue;
                                }
                            }
                            // other first chars
                            this.isFirstCharInLine = false;
                        }

                        // Check end of line
                        if (this.isEndRow(currentChar)) { // EndColumn might not exist
                            // A row end before any content yields an empty field and closes the
                            // row.
                            break; // exit from method
                        }

                        // Check comment. Comment chars will be treated as quotes so they won't be checked in second part.
                        if (this.isComment && currentChar == this.CommentChar) {
                            isComment = true;
                            continue; // next char
                        }

                        // Check white spaces
                        if (this.isTrim && currentChar != this.EndColumnChar && char.IsWhiteSpace(currentChar)) {
                            // skip whitespaces at the front, don't count whitespace if not in front of any other char
                            continue; // next char
                        }

                        // Check `Equals` before the first char is taken, so that a quote after it still
                        // opens the field
                        if (this.isEquals && currentChar == '=') {
                            continue; // next char
                        }

                        // As soon as first char is found
                        isStart = false;

                        // Check quotes
                        if (this.isQuote && currentChar == '"') {
                            isQuote = currentChar;
                            continue; // next char
                        }
                        if (this.isSingleQuote && currentChar == '\'') {
                            isQuote = currentChar;
                            continue; // next char
                        }
                    }
                    else {
                        // Are we inside a quote?
                        if (isQuote >= 0) {
                            // Check comment inside quotes
                            if (this.isCommentQuote && currentChar == this.CommentChar) {
                                isComment = true;
                                continue; // next char
                            }

                            // Check quote pairs
                            if (currentChar == isQuote) {
                                // check for double quote (for literal quote)
                                number = this.BaseReader.Peek();
                                // A closing quote at the very end of the stream ends the field
                                // there.
                                if (number < 0) {
                                    break; // get out of loop
                                }
                                if (!this.isDouble || number != isQuote) {
                                    // no - end of double quote
                                    isQuote = -1;
                                    // After the closing quote, reading goes on unquoted, so text
                                    // up to the next separator is appended. For example, "ab"c
                                    // reads as abc.
                                    continue; // next char
                                }
                                // yes - consume the peeked (second) double quote
                                this.BaseReader.Read();
                            }
                            else {
                                // Escape
                                if (this.isEscape && currentChar == this.EscapeChar) {
                                    // Inside quotes, the escape character takes the next character
                                    // literally. An escape at the end of the stream keeps the
                                    // escape character itself.
                                    number = this.BaseReader.Read();
                                    if (number >= 0) {
                                        currentChar = (char)number;
                                    }
                                }
                            }

                            // Quoted content is never trimmed: it moves the trim mark, so
                            // blanks inside quotes survive Trim.
                            if (!skip) {
                                this.builder.Append(currentChar);
                                index = this.builder.Length;
                            }

                            continue; // next char
                        }
                    }

                    // Check FreeEscape
                    if (this.isFreeEscape && currentChar == this.EscapeChar) {
                        // FreeEscape works outside quotes as well. An escaped comment character
                        // starts a comment unless CommentQuote is on.
                        number = this.BaseReader.Read();
                        if (!this.isCommentQuote && number == this.CommentChar) { // CommentInLine can have escaped comment chars
                            isComment = true;
                            continue; // next char
                        }

                        if (number >= 0) {
                            currentChar = (char)number;
                        }
                    }
                    else {
                        // In-line comments must be checked before the separator, so that a comment
                        // character ends the field even in mid-value.
                        if (this.isCommentInLine && currentChar == this.CommentChar) { // CommentInLine should check comment char before end column
                            isComment = true;
                            continue; // next char
                        }

                        // Check end of row and end of column first
                        if (currentChar == this.EndColumnChar) {
                            break; // end of column
                        }
                        if (this.isEndRow(currentChar)) { // EndColumn might not exist
                            break; // end of column
                        }
                    }

                    // Skipped fields are still parsed in full, to find where they end, but nothing
                    // is stored.
                    if (skip) {
                        continue;
                    }

                    // Normal reading
                    this.builder.Append(currentChar);

                    // Calculate length after trim of end spaces and tabs
                    if (this.isTrim && !char.IsWhiteSpace(currentChar)) {
                        index = this.builder.Length;
                    }
                }
            }// end of while loop

            if (number < 0) { // EndOfStream
                // End of stream also closes the row. HasRow turns false, and ReadRowStart fails
                // from then on.
                this.isEndOfStream = true;
                this.isInRow = false;
            }

            if (skip) {
                return null;
            }

            // Trim end spaces
            if (this.isTrim) {
                // With Trim on, a field with no non-blank characters shrinks to an empty string.
                this.builder.Length = index;
            }

            return this.builder.ToString();
        }
        /// <summary>
        /// Reads the next column as an unsigned Integer16.
        /// </summary>
        public UInt16 ReadUInt16()
        {
            return UInt16.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as an unsigned Integer32.
        /// </summary>
        public UInt32 ReadUInt32()
        {
            return UInt32.Parse(this.ReadString());
        }
        /// <summary>
        /// Reads the next column as an unsigned Integer64.
        /// </summary>
        public UInt64 ReadUInt64()
        {
            return UInt64.Parse(this.ReadString());
        }

        #endregion
        #region ReadRow
        /// <summary>
        /// Reads the rest of the current line (or what left of it), and moves reader to the next row.
        /// </summary>
        /// <returns><c>null</c> indicates end of line (or file).</returns>
        /// <exception cref="System.ArgumentException">Not a supported <c>T</c> type.</exception>
        /// <exception cref="System.InvalidOperationException">This reader is already in a row.</exception>
        public List<T> ReadRow<T>()
        {
            // Start new row
            if (!this.ReadRowStart())
                return null;

            // Read row
            List<T> row = new List<T>(this.Capacity);
            // Fields are read until the row end clears isInRow, so rows may have any number of
            // fields.
            while (this.isInRow)
                row.Add(this.ReadColumn<T>());

            // Update row count
            if (row.Count > this.Capacity)
                this.Capacity = row.Count;

            return row;
        }
        /// <summary>
        /// Reads the rest of the current line (or what left of it), and moves reader to the next row.
        /// </summary>
        /// <returns><c>null</c> indicates end of line (or file).</returns>
        /// <exception cref="System.InvalidOperationException">This reader is already in a row.</exception>
        public List<string> ReadRow()
        {
            // Start new row
            if (!this.ReadRowStart())
                return null;

            // Read row
            List<string> row = new List<string>(this.Capacity);
            while (this.isInRow)
                row.Add(this.ReadString());

            // Update row count
            if (row.Count > this.Capacity)
                this.Capacity = row.Count;

            return row;
        }
        /// <summary>
        /// Reads the rest of the current line (or what left of it), and moves reader to the next row.
        /// </summary>
        /// <param name="table">The table for getting column types.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="table"/> is a <c>null</c> reference (<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="System.InvalidOperationException">This reader is already in a row.</exception>
        /// <returns><c>null</c> indicates end of line (or file).</returns>
        public DataRow ReadRow(DataTable table, bool addToTable)
        {
            // Start new row
            if (!this.ReadRowStart())
                return null;

            // Create row
            DataRow row = table.NewRow();

            // Read row
            DataColumnCollection collection = table.Columns;
            // Only as many fields as the table has columns are read. Extra fields are discarded by
            // ReadRowEnd, and missing fields keep the column defaults.
            for (int columnCount = collection.Count, columnIndex = 0; this.isInRow && columnIndex < columnCount; columnIndex++) {
                DataColumn column = collection[columnIndex];
                // The field is parsed to the column's DataType. An unsupported type, or text that
                // does not parse, throws.
                row[columnIndex] = this.ReadColumn(column.DataType);
            }
            // Ending the row discards any extra fields and raises RowEnd, which drives progress.
            this.ReadRowEnd(); // silently end rest of row

            // Add to collection
            if (addToTable)
                table.Rows.Add(row);

            return row;
        }

        /// <summary>
        /// Starts reading a row.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">This reader is already in a row.</exception>
        public bool ReadRowStart()
        {
            // Check if in a row
            if (this.isInRow) {
                // The previous row must be finished, through ReadRowEnd or by reading past its
                // last field, before a new one starts.
                throw new InvalidOperationException("CSV reader is already in a row.");
            }

            // A row exists only when at least one more character can be read. A file ending in a
            // row end therefore yields no empty final row.
            this.isInRow = !this.isEndOfStream && this.BaseReader.Peek() >= 0;
            this.isFirstCharInLine = true;
            return this.isInRow;
        }
        /// <summary>
        /// Ends reading a row.
        /// </summary>
        public void ReadRowEnd()
        {
            while (this.isInRow) {
                // The remaining fields are consumed without being stored.
                this.ReadString(true);
            }
            this.OnRowEnd(EventArgs.Empty);
        }
        /// <summary>
        /// Ends reading a row.
        /// </summary>
        /// <param name="disableEvent">Specifies whether or not to raise the <see crf="CsvBase.RowEnd"/> event.</param>
        public void ReadRowEnd(bool disableEvent)
        {
            while (this.isInRow) {
                this.ReadString(true);
            }
            if (!disableEvent) {
                this.OnRowEnd(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Skips a row.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">This reader is already in a row.</exception>
        /// <returns><c>false</c> means end of file</returns>
        public bool SkipRow()
        {
            // This returns false at end of file, and in that case RowEnd is not raised.
            bool exist = this.ReadRowStart();
            if (exist) {
                this.ReadRowEnd();
            }
            return exist;
        }

        #endregion
        #region ReadTable, CreateTable
        /// <summary>
        /// Creates an appropriate table with its columns.
        /// </summary>
        /// <param name="hasHeader">If set to <c>true</c> use the first row as header.</param>
        public DataTable CreateTable(bool hasHeader)
        {
            return this.CreateTable(hasHeader, null, null);
        }
        /// <summary>
        /// Creates an appropriate table with its columns.
        /// </summary>
        /// <param name="hasHeader">If set to <c>true</c> use the first row as header.</param>
        /// <param name="tableName">Name of the new table.</param>
        public DataTable CreateTable(bool hasHeader, string tableName)
        {
            return this.CreateTable(hasHeader, tableName, null);
        }
        /// <summary>
        /// Creates an appropriate table with its columns.
        /// </summary>
        /// <param name="hasHeader">If set to <c>true</c> use the first row as header.</param>
        /// <param name="tableName">Name of the new table.</param>
        /// <param name="tableNamespace">Namespace of the new table.</param>
        public DataTable CreateTable(bool hasHeader, string tableName, string tableNamespace)
        {
            DataTable table = null;
            // A table whose column generation fails is disposed before rethrowing, so the caller
            // never receives a half-built table.
            try {
                table = new DataTable(tableName, tableNamespace);
                this.GenerateColumns(table, hasHeader);
                return table;
            }
            catch {
                if (table != null) {
                    table.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Reads all remaining rows into a supplied table.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"><paramref name="table"/> is a <c>null</c> reference (<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="System.InvalidOperationException">This reader is already in a row.</exception>
        public void ReadTable(DataTable table)
        {
            // A cancel request left over from an earlier run is cleared. Cancelling then stops
            // reading between rows, keeping the rows already added.
            this.CancellationPending = false;
            do {
                if (this.CancellationPending) {
                    break;
                }
            } while (this.ReadRow(table, true) != null);
        }
        /// <summary>
        /// Creates an appropriate table first, and reads all remaining rows.
        /// </summary>
        /// <param name="hasHeader">If set to <c>true</c> use the first row as header.</param>
        public DataTable ReadTable(bool hasHeader)
        {
            return this.ReadTable(hasHeader, null, null);
        }
        /// <summary>
        /// Creates an appropriate table first, and reads all remaining rows.
        /// </summary>
        /// <param name="hasHeader">If set to <c>true</c> use the first row as header.</param>
        /// <param name="tableName">Name of the new table.</param>
        public DataTable ReadTable(bool hasHeader, string tableName)
        {
            return this.ReadTable(hasHeader, tableName, null);
        }
        /// <summary>
        /// Creates an appropriate table first, and reads all remaining rows.
        /// </summary>
        /// <param name="hasHeader">If set to <c>true</c> use the first row as header.</param>
        /// <param name="tableName">Name of the new table.</param>
        /// <param name="tableNamespace">Namespace of the new table.</param>
        public DataTable ReadTable(bool hasHeader, string tableName, string tableNamespace)
        {
            DataTable table = null;
            try {
                // Without a header, CreateTable rewinds the stream, so the first line is read
                // again as data.
                table = CreateTable(hasHeader, tableName, tableNamespace);
                this.ReadTable(table);
                return table;
            }
            catch {
                // On any failure, including a field that does not parse, the partial table is
                // disposed and never returned.
                if (table != null) {
                    table.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Generates columns on the table
        /// </summary>
        /// <remarks>If <paramref name="hasHeader"/> is <c>true</c>, use first row as header, otherwise generate a new unique column name for each column.</remarks>
        protected virtual void GenerateColumns(DataTable table, bool hasHeader)
        {
            // Sniff the first line to get information
            if (!this.ReadRowStart()) {
                // An empty input produces a table with no columns, and ReadTable then adds no
                // rows.
                return; // no columns
            }
            DataColumnCollection columns = table.Columns;

            // create column names
            if (hasHeader) { // use column name
                while (this.isInRow) {
                    // Header names are cleaned and then made unique by the namespace. For example,
                    // two headers with the same text end up as two different column names.
                    columns.Add(this.NameSpace.CreateName(this.NameSpace.CleanName(this.ReadString())));
                }
            }
            else { // read anonymous columns
                while (this.isInRow) {
                    // Without a header, the first line is used only to count columns, one
                    // generated name per field.
                    this.ReadString(true);
                    columns.Add(this.NameSpace.CreateName());
                }
            }

            // End header column read
            this.ReadRowEnd(!hasHeader);
            if (!hasHeader) {
                if (this.BaseReader is StreamReader) { // rewind if needed
                    StreamReader reader = (StreamReader)this.BaseReader;
                    // Rewinding requires a seekable stream. Discarding the buffered data is needed
                    // too, or the reader would keep returning text it had already buffered from
                    // past the first line.
                    reader.BaseStream.Seek(0, SeekOrigin.Begin);
                    reader.DiscardBufferedData();
                    // Sniffing a last line with no row end has set the end of stream.
                    this.isEndOfStream = false;
                }
                else {
                    // Header-less reading works only with a reader over a stream, because the
                    // first line has to be read twice.
                    throw new NotSupportedException("TextReader does not supported seeking.");
                }
            }
        }

        #endregion
        #region Other Methods
        /// <summary>
        /// Updates option specific options.
        /// </summary>
        /// <remarks>Derived class can use it to modify behviors,
        /// set or clear global variables, cache option values, or
        /// simply maintain the <see cref="CsvBase.UpdateOptions()"/>
        /// architecture.</remarks>
        protected override void UpdateOptions()
        {
            this.isIgnoreCr = !((this.options & CsvOption.IgnoreCr) == 0);
            this.isEquals = !((this.options & CsvOption.Equals) == 0);
            this.isTrim = !((this.options & CsvOption.Trim) == 0);
            base.UpdateOptions();
        }

        private bool isEndRow(char nextChar)
        {
            bool rval;
            // With IgnoreCr, a CR is taken as a row end only when EndRowChar follows it; both
            // characters are consumed. A CR on its own stays part of the data.
            if (this.isIgnoreCr && nextChar == '\r' && this.BaseReader.Peek() == this.EndRowChar) {
                this.BaseReader.Read();
                rval = true;
            }
            else {
                rval = nextChar == this.EndRowChar;
            }
            // Any row end closes the current row. ReadString relies on this to stop its callers'
            // loops.
            if (rval) this.isInRow = false;
            return rval;
        }
        /// <summary>
        /// Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream.
        /// </summary>
        public override void Dispose()
        {
            // A caller-supplied reader is left open, and a second Dispose does nothing.
            if (!this.isLocalReader || this.BaseReader == null) {
                return;
            }

            try {
                this.BaseReader.Dispose();
            }
            finally {
                // The reference is cleared even when disposal throws, so Dispose is never retried
                // on the same reader.
                this.BaseReader = null;
            }
        }
        #endregion
    }
}
