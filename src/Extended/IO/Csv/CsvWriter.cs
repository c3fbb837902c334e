using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Extended.IO.Csv
{
    /// <summary>
    /// Provides fast, non-cached forward writing of CSV comma-delimited data.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001")]
    public class CsvWriter : CsvBase
    {
        /// <summary>
        /// The fields below cache option flags. UpdateOptions sets them from the option mask
        /// whenever the options change.
        /// </summary>
        private TextWriter baseWriter;
        private bool isAddCr;
        private bool isFirstColumn;
        private bool isFormula;
        private bool isLocalWriter;
        private bool isWhiteSpace;
        private bool useDataFormat;

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// <param name="writer">The specified <see cref="System.IO.TextWriter"/> object to write data to.</param>
        public CsvWriter(TextWriter writer)
        {
            // A writer passed in from outside stays owned by the caller, and Dispose leaves it
            // open.
            this.BaseWriter = writer;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// <param name="writer">The specified <see cref="System.IO.TextWriter"/> object to write data to.</param>
        /// <param name="isLocal">Determines if the writer should be disposed after <see cref="Dispose"/> was called.</param>
        private CsvWriter(TextWriter writer, bool isLocal)
        {
            // When isLocal is true, the writer was created by this class and is closed by Dispose.
            this.isLocalWriter = isLocal;
            this.BaseWriter = writer;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// <param name="stream">The stream to be written to.</param>
        public CsvWriter(Stream stream) : this(new StreamWriter(stream), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// <param name="path">The complete file path to write to.</param>
        public CsvWriter(string path) : this(new StreamWriter(path), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// <param name="stream">The stream to be written to.</param>
        /// <param name="encoding">The character encoding to use.</param>
        public CsvWriter(Stream stream, Encoding encoding) : this(new StreamWriter(stream, encoding), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// <param name="path">The complete file path to write to.</param>
        /// <param name="append">true to append data to the file; false to overwrite the file.</param>
        public CsvWriter(string path, bool append) : this(new StreamWriter(path, append), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// <param name="stream">The stream to be written to.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="bufferSize">The buffer size, in bytes.</param>
        public CsvWriter(Stream stream, Encoding encoding, int bufferSize) : this(new StreamWriter(stream, encoding, bufferSize), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// <param name="path">The complete file path to write to.</param>
        /// <param name="append">true to append data to the file; false to overwrite the file.</param>
        /// <param name="encoding">The character encoding to use.</param>
        public CsvWriter(string path, bool append, Encoding encoding) : this(new StreamWriter(path, append, encoding), true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// <param name="path">The complete file path to write to.</param>
        /// <param name="append">true to append data to the file; false to overwrite the file.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <param name="bufferSize">The buffer size, in bytes.</param>
        public CsvWriter(string path, bool append, Encoding encoding, int bufferSize) : this(new StreamWriter(path, append, encoding, bufferSize), true)
        {
        }

        #endregion
        #region Properties
        /// <summary>
        /// Gets the base <see cref="System.IO.TextWriter"/> object for this Csv writer.
        /// </summary>
        public TextWriter BaseWriter
        {
            get
            {
                return this.baseWriter;
            }
            private set
            {
                this.baseWriter = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CsvWriter"/> uses formatting settings from the <see cref="System.Data.DataTable"/>.
        /// </summary>
        /// <value><c>true</c> if the <see cref="CsvWriter.Write(DataRow,DataColumn,bool)"/> method uses formatting settings from the <see cref="System.Data.DataTable"/>; otherwise, <c>false</c>. The default value is <c>false</c>.</value>
        /// <remarks>The <see cref="System.Globalization.CultureInfo"/> is used from the <c>IFormatProvider</c> property and the <c>Format</c> property is used from the <c>ExtendedProperties</c> collection.</remarks>
        public bool UseDataFormat
        {
            get
            {
                return this.useDataFormat;
            }
            set
            {
                this.useDataFormat = value;
            }
        }

        #endregion
        #region Write
        /// <summary>
        /// Writes a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.String"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(string value)
        {
            // A string written without an explicit flag takes the writer-wide Formula option.
            this.Write(value, this.isFormula);
        }
        /// <summary>
        /// Writes a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.String"/> value.</param>
        /// <param name="useFormula">Places a `=` sign before the first quote.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        /// <exception cref="System.InvalidOperationException">Not supported in this <see cref="CsvWriter.UpdateOptions()"/>.</exception>
        public void Write(string value, bool useFormula)
        {
            // Null is written as an empty field, so it cannot be told apart from an empty string
            // in the output.
            if (value == null) {
                value = string.Empty;
            }

            // The column separator goes before every field except the first of a row. Because of
            // this, no separator ever trails the last field.
            if (this.isFirstColumn) {
                this.isFirstColumn = false;
            }
            else {
                this.BaseWriter.Write(this.EndColumnChar);
            }

            // Unquoted mode has no way to mark a formula, so asking for one fails. This happens
            // after the separator has already been written.
            if (!this.isAllQuote) {
                if (useFormula) {
                    throw new InvalidOperationException("CsvWriter unable to quote formula.");
                }
                // Unquoted mode escapes special characters instead of quoting the field, and fails
                // when FreeEscape is off.
                this.writeUnquoted(value);
            }
            else {
                this.writeQuoted(value, useFormula);
            }
        }
        /// <summary>
        /// Writes a boolean value as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.Boolean"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(bool value)
        {
            // Every value-type overload passes false for the formula flag, so these values never
            // get the "=" prefix, whatever the Formula option says.
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.Byte"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(byte value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a character as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.Char"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(char value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.Single"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(float value)
        {
            this.Write(value.ToString(), false);
        }

        /// <summary>
        /// Writes a date and/or time as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.DateTime"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        /// <exception cref="System.InvalidOperationException">Not supported in this <see cref="CsvWriter.UpdateOptions()"/>.</exception>
        public void Write(DateTime value)
        {
            // The date is formatted with the current culture's default pattern. A reader on a
            // machine with a different culture may not parse it back.
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.Decimal"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(decimal value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.Double"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(double value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.Int32"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(int value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.Int64"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(long value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a formatted object as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The object to be formatted.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(object value)
        {
            // Plain objects take the writer-wide Formula option, as plain strings do.
            this.Write(value, this.isFormula, null, null);
        }
        /// <summary>
        /// Writes a formatted object as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The object to be formatted.</param>
        /// <param name="useFormula">Places a `=` sign before the first quote.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        /// <exception cref="System.InvalidOperationException">Not supported in this <see cref="CsvWriter.UpdateOptions()"/>.</exception>
        public void Write(object value, bool useFormula)
        {
            this.Write(value, useFormula, null, null);
        }
        /// <summary>
        /// Writes a formatted object as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The object to be formatted.</param>
        /// <param name="useFormula">Places a `=` sign before the first quote.</param>
        /// <param name="format"><see cref="string.Format(IFormatProvider, string, object)"/></param>
        /// <param name="formatProvider"><see cref="string.Format(IFormatProvider, string, object)"/></param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        /// <exception cref="System.InvalidOperationException">Not supported in this <see cref="CsvWriter.UpdateOptions()"/>.</exception>
        public void Write(object value, bool useFormula, string format, IFormatProvider formatProvider)
        {
            if (value is string) {
                this.Write((string)value, useFormula);
            }
            else if (value is IFormattable) {
                // The format string and provider apply only to IFormattable values. Other objects
                // fall back to ToString.
                this.Write(((IFormattable)value).ToString(format, formatProvider), useFormula);
            }
            else if (value == DBNull.Value) {
                // DBNull becomes an empty field.
                this.Write(string.Empty, useFormula);
            }
            else {
                // Non-formattable objects are never written as formulas. A null object here
                // throws, because ToString is called on it.
                this.Write(value.ToString(), false);
            }
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.SByte"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(sbyte value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.Int16"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(short value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.UInt32"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(uint value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.UInt64"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(ulong value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a number as a string followed by an end column character.
        /// </summary>
        /// <param name="value">The <see cref="System.UInt16"/> value.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void Write(ushort value)
        {
            this.Write(value.ToString(), false);
        }
        /// <summary>
        /// Writes a <see cref="System.Data.DataRow"/> column as a string followed by an end column character.
        /// </summary>
        /// <param name="row">The <see cref="System.Data.DataRow"/> containing the value to be written.</param>
        /// <param name="column">The <see cref="System.Data.DataColumn"/> of the <paramref name="row"/> to be written.</param>
        /// <param name="useFormula">Places a `=` sign before the first quote.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        /// <exception cref="System.InvalidOperationException">Not supported in this <see cref="CsvWriter.UpdateOptions()"/>.</exception>
        public void Write(DataRow row, DataColumn column, bool useFormula)
        {
            // With UseDataFormat on, the provider and format come from the column's
            // ExtendedProperties under the keys "FormatProvider" and "Format". A missing key
            // yields null, which means default formatting.
            IFormatProvider provider = this.UseDataFormat ? (IFormatProvider)column.ExtendedProperties["FormatProvider"] : null;
            string format = this.UseDataFormat ? (string)column.ExtendedProperties["Format"] : null;

            this.Write(row[column], useFormula, format, provider);
        }
        /// <summary>
        /// Writes a <see cref="System.Data.DataTable"/> header row followed by an end row characters.
        /// </summary>
        /// <param name="table">The <see cref="System.Data.DataTable"/> to be written.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void WriteHeaderRow(DataTable table)
        {
            this.WriteHeaderRow(table, this.isFormula);
        }
        /// <summary>
        /// Writes a <see cref="System.Data.DataTable"/> header row followed by an end row characters.
        /// </summary>
        /// <param name="table">The <see cref="System.Data.DataTable"/> to be written.</param>
        /// <param name="useFormula">Places a `=` sign before the first quote.</param>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        /// <exception cref="System.InvalidOperationException">Not supported in this <see cref="CsvWriter.UpdateOptions()"/>.</exception>
        public void WriteHeaderRow(DataTable table, bool useFormula)
        {
            // A header row is an ordinary row: it raises RowEnd like any data row.
            this.WriteRowStart();
            foreach (DataColumn column in table.Columns) {
                // Caption is written rather than ColumnName. Caption defaults to the name but can
                // differ from it.
                this.Write(column.Caption, useFormula);
            }
            this.WriteRowEnd();
        }
        /// <summary>
        /// Writes a <see cref="System.Data.DataRow"/> followed by an end row characters.
        /// </summary>
        /// <param name="row">The <see cref="System.Data.DataRow"/> to be written.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void WriteRow(DataRow row)
        {
            this.WriteRow(row, this.isFormula);
        }
        /// <summary>
        /// Writes a <see cref="System.Data.DataRow"/> followed by an end row characters.
        /// </summary>
        /// <param name="row">The <see cref="System.Data.DataRow"/> to be written.</param>
        /// <param name="useFormula">Places a `=` sign before the first quote.</param>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        /// <exception cref="System.InvalidOperationException">Not supported in this <see cref="CsvWriter.UpdateOptions()"/>.</exception>
        public void WriteRow(DataRow row, bool useFormula)
        {
            // Throws if a row is already open, so rows cannot be nested.
            this.WriteRowStart();
            // A row with no table is written from ItemArray, which skips per-column formatting.
            if (row.Table == null) {
                foreach (object value in row.ItemArray) {
                    this.Write(value, useFormula);
                }
            }
            else {
                foreach (DataColumn column in row.Table.Columns) {
                    this.Write(row, column, useFormula);
                }
            }
            this.WriteRowEnd();
        }
        /// <summary>
        /// Writes an enumerable collection of <see cref="System.String"/> objects followed by an end row characters.
        /// </summary>
        /// <param name="list">The enumerable collection of <see cref="System.String"/> to be written.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void WriteRow(IEnumerable<string> list)
        {
            this.WriteRow(list, this.isFormula);
        }
        /// <summary>
        /// Writes an enumerable collection of <see cref="System.String"/> objects followed by an end row characters.
        /// </summary>
        /// <param name="list">The enumerable collection of <see cref="System.String"/> to be written.</param>
        /// <param name="useFormula">Places a `=` sign before the first quote.</param>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        /// <exception cref="System.InvalidOperationException">Not supported in this <see cref="CsvWriter.UpdateOptions()"/>.</exception>
        public void WriteRow(IEnumerable<string> list, bool useFormula)
        {
            this.WriteRowStart();
            // A null entry in the list becomes an empty field.
            foreach (string value in list) {
                this.Write(value, useFormula);
            }
            this.WriteRowEnd();
        }
        /// <summary>
        /// Writes an enumerable collection of <see cref="System.Object"/> objects followed by an end row characters.
        /// </summary>
        /// <param name="list">The enumerable collection of <see cref="System.Object"/> to be written.</param>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void WriteRow(IEnumerable list)
        {
            this.WriteRow(list, this.isFormula);
        }
        /// <summary>
        /// Writes an enumerable collection of <see cref="System.Object"/> objects followed by an end row characters.
        /// </summary>
        /// <param name="list">The enumerable collection of <see cref="System.Object"/> to be written.</param>
        /// <param name="useFormula">Places a `=` sign before the first quote.</param>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        /// <exception cref="System.InvalidOperationException">Not supported in this <see cref="CsvWriter.UpdateOptions()"/>.</exception>
        public void WriteRow(IEnumerable list, bool useFormula)
        {
            this.WriteRowStart();
            foreach (object value in list) {
                this.Write(value, useFormula);
            }
            // Passing false still raises RowEnd, because the argument disables the event only when
            // it is true.
            this.WriteRowEnd(false);
        }
        /// <summary>
        /// Writes an empty row at the start of the file followed by an end row characters.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The <see cref="CsvOption.EmptyLine"/> option is not applied.</exception>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        public void WriteRowEmpty()
        {
            // An empty row is allowed only between rows and only when EmptyLine is on.
            if (this.isInRow) {
                throw new InvalidOperationException("CsvWriter is in a row.");
            }
            if (!this.isEmptyLine) {
                throw new InvalidOperationException("CsvOption.EmptyLine is not enabled.");
            }

            // Marking the row as open satisfies the check in WriteRowEnd, so only a line end is
            // written.
            this.isInRow = true;
            this.WriteRowEnd();
        }
        /// <summary>
        /// Writes an end row character and ends the current line.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        public void WriteRowEnd()
        {
            this.WriteRowEnd(false);
        }
        /// <summary>
        /// Writes an end row character and ends the current line.
        /// </summary>
        /// <param name="disableEvent">Specifies whether or not to raise the <see crf="CsvBase.RowEnd"/> event.</param>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        public void WriteRowEnd(bool disableEvent)
        {
            // Every row must be opened with WriteRowStart, WriteRowEmpty or WriteComment before it
            // can be ended.
            if (!this.isInRow) {
                throw new InvalidOperationException("CsvWriter is not in a row.");
            }
            
            // With AddCr, each row ends in "\r" followed by EndRowChar, which gives CRLF when
            // EndRowChar is "\n".
            if (this.isAddCr) {
                this.BaseWriter.Write('\r');
            }
            this.BaseWriter.Write(this.EndRowChar);
            // The row is closed before RowEnd is raised, so a handler may start the next row.
            this.isInRow = false;

            if (!disableEvent) {
                this.OnRowEnd(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Writes a start row information.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        public void WriteRowStart()
        {
            if (this.isInRow) {
                throw new InvalidOperationException("CsvWriter is already in a row.");
            }

            // Resetting this flag keeps the first field of the new row from getting a leading
            // separator.
            this.isFirstColumn = true;
            this.isInRow = true;
        }

        /// <summary>
        /// Writes all rows of a <see cref="DataTable"/>.
        /// </summary>
        /// <param name="table">The <see cref="DataTable"/> to be written.</param>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        public void WriteTable(DataTable table)
        {
            this.WriteTable(table, true, this.isFormula);
        }
        /// <summary>
        /// Writes all rows of a <see cref="DataTable"/>.
        /// </summary>
        /// <param name="table">The <see cref="DataTable"/> to be written.</param>
        /// <param name="hasHeader">true if a header row with the column captions should be written first.</param>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        public void WriteTable(DataTable table, bool hasHeader)
        {
            this.WriteTable(table, hasHeader, this.isFormula);
        }
        /// <summary>
        /// Writes all rows of a <see cref="DataTable"/>.
        /// </summary>
        /// <param name="table">The <see cref="DataTable"/> to be written.</param>
        /// <param name="hasHeader">true if a header row with the column captions should be written first.</param>
        /// <param name="useFormula">Places a `=` sign before the first quote.</param>
        /// <exception cref="System.InvalidOperationException">The writer is not at the end of the line.</exception>
        /// <exception cref="System.InvalidOperationException">Not supported in this <see cref="CsvWriter.UpdateOptions()"/>.</exception>
        public void WriteTable(DataTable table, bool hasHeader, bool useFormula)
        {
            // Any earlier cancel request is cleared first, so a writer can be reused after it was
            // cancelled.
            this.CancellationPending = false;
            if (hasHeader) {
                // The header is written before the first cancellation check, so it is always
                // complete.
                this.WriteHeaderRow(table, useFormula);
            }
            foreach (DataRow row in table.Rows) {
                // A cancelled run leaves a file of whole rows only, because the check happens
                // between rows, never inside one.
                if (this.CancellationPending) {
                    break;
                }
                this.WriteRow(row, useFormula);
            }
        }

        /// <summary>
        /// Writes a comment line.
        /// </summary>
        /// <param name="comment">The string to be used as a comment.</param>
        /// <exception cref="System.InvalidOperationException">The <see cref="CsvOption.Comment"/> option is not applied.</exception>
        /// <exception cref="System.InvalidOperationException">The writer is already at the end of the line.</exception>
        public void WriteComment(string comment)
        {
            // Comments need the Comment option.
            if (!this.isComment) {
                throw new InvalidOperationException("CsvOption.Comment is not enabled.");
            }
            // A comment in the middle of a row is allowed only with CommentInLine. Otherwise a row
            // must not be open.
            if (this.isInRow && !this.isCommentInLine) {
                throw new InvalidOperationException("CsvWriter is already in a row (and CsvOption.CommentLine is enabled).");
            }
            
            this.BaseWriter.Write(this.CommentChar);
            this.BaseWriter.Write(comment);
            // The comment text is written raw, with no quoting or escaping. The forced open row
            // lets WriteRowEnd end the line and raise RowEnd.
            this.isInRow = true;
            this.WriteRowEnd();
        }
        #endregion
        #region Other Methods
        private bool isWhiteSpaceChar(char chr)
        {
            // char.IsWhiteSpace might be a little bit slow
            return chr != this.EndColumnChar &&
                chr != this.EndRowChar &&
                (!this.isAddCr || chr != '\r') &&
                char.IsWhiteSpace(chr);
        }
        private void writeQuoted(string value, bool useFormula)
        {
            // Double quotes are used when the Quote option is set; otherwise single quotes are
            // used.
            char quote = this.isQuote ? '"' : '\'';
            bool writeQuote = useFormula;
            // The "=" goes outside the quotes, and a formula field is always quoted.
            if (useFormula) {
                this.BaseWriter.Write('=');
            }

            // Quote if value begins or ends with whitespace
            if (!writeQuote && this.isWhiteSpace) {
                int length = value.Length;
                writeQuote =
                    length > 0 &&
                    (this.isWhiteSpaceChar(value[0]) || this.isWhiteSpaceChar(value[length - 1]));
            }

            // Quote if value contains separators
            if (!writeQuote) {
                // Quoting is needed only when the text contains a character that would otherwise
                // end the field or be read as syntax.
                foreach (char currentChar in value) {
                    if (
                        currentChar == this.EndColumnChar ||
                        currentChar == this.EndRowChar ||
                        currentChar == quote ||
                        (this.isAddCr && currentChar == '\r') ||
                        (this.isEscape && currentChar == this.EscapeChar)
                    ) {
                        writeQuote = true;
                        break;
                    }
                }
            }

            // Write as in raw
            if (!writeQuote) {
                this.BaseWriter.Write(value);
            }
            else {
                this.BaseWriter.Write(quote);
                foreach (char currentChar in value) {
                    if (currentChar == quote) {
                        // Escape or double the quote
                        if (this.isDouble) {
                            this.BaseWriter.Write(quote);
                        }
                        else if (this.isEscape) {
                            this.BaseWriter.Write(this.EscapeChar);
                        }
                        else {
                            // When neither doubling nor escaping is enabled, a quote inside the
                            // text cannot be written, and the call fails partway through the
                            // field.
                            throw new InvalidOperationException("CsvWriter unable to escape quote.");
                        }
                    }
                    else if (this.isEscape && currentChar == this.EscapeChar) {
                        // Escape the escape character
                        this.BaseWriter.Write(this.EscapeChar);
                    }
                    // The original character always follows its escape or doubling prefix.
                    this.BaseWriter.Write(currentChar);
                }
                this.BaseWriter.Write(quote);
            }
        }
        private void writeUnquoted(string value)
        {
            // Leading padding is escaped only while the scan is still at the start of the value.
            // The first non-padding character turns this check off for the rest of the field.
            bool checkWhiteSpace = this.isWhiteSpace;
            
            // get the length of data to be written
            int valueLength = value.Length;

            // if this.isWhiteSpace is true, we need to find how many (if any) end white spaces
            // the end white spaces are found by examining from the end;
            // the first non-white-space char is the end of all data (exclusive)
            int nonWhitespaceLength = valueLength;
            // Trailing padding is located once, up front, by scanning back from the end. For
            // example, "ab  " gives nonWhitespaceLength 2.
            if (this.isWhiteSpace && valueLength > 0 && this.isWhiteSpaceChar(value[valueLength - 1])) { // if last char is whitespace then it might be the whitespace character to be written
                while (nonWhitespaceLength > 0 && this.isWhiteSpaceChar(value[nonWhitespaceLength - 1])) {
                    nonWhitespaceLength--;
                }
            }
            
            // check every char to be written
            for (int i = 0; i < valueLength; i++) {
                char currentChar = value[i];

                if (checkWhiteSpace) {
                    checkWhiteSpace = this.isWhiteSpaceChar(currentChar);
                }

                // should current char be written as escaped?
                if (!checkWhiteSpace &&
                    i < nonWhitespaceLength &&
                    (!this.isFreeEscape || currentChar != this.EscapeChar) &&
                    currentChar != this.EndColumnChar &&
                    currentChar != this.EndRowChar &&
                    (!this.isAddCr || currentChar != '\r')
                ) {
                    // Ordinary characters are written as they are.
                    this.BaseWriter.Write(currentChar);
                }
                else {
                    // Separators, row ends, CR with AddCr, the escape character and edge padding
                    // all need an escape prefix. Without FreeEscape they cannot be written
                    // unquoted.
                    if (this.isFreeEscape) {
                        this.BaseWriter.Write(this.EscapeChar);
                        this.BaseWriter.Write(currentChar);
                    }
                    else {
                        throw new InvalidOperationException("CsvWriter unable to escape special character.");
                    }
                }
            }
        }
        /// <summary>
        /// Updates option specific options.
        /// </summary>
        /// <remarks>Derived class can use it to modify behviors,
        /// set or clear global variables, cache option values, or
        /// simply maintain the <see cref="CsvBase.UpdateOptions()"/>
        /// architecture.</remarks>
        protected override void UpdateOptions()
        {
            // The flags are cached here so the per-character loops do not test the option mask
            // each time. The base call then updates the shared flags.
            this.isWhiteSpace = !((this.options & CsvOption.WhiteSpace) == 0);
            this.isFormula = !((this.options & CsvOption.Formula) == 0);
            this.isAddCr = !((this.options & CsvOption.AddCr) == 0);
            base.UpdateOptions();
        }

        /// <summary>
        /// Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream.
        /// </summary>
        public override void Dispose()
        {
            // A caller-supplied writer is left open, and a second Dispose does nothing.
            if (!this.isLocalWriter || this.BaseWriter == null) {
                return;
            }

            try {
                // Disposing the StreamWriter flushes buffered text. Without it, the end of the
                // file can be lost.
                this.BaseWriter.Dispose();
            }
            finally {
                // The reference is cleared even when disposal throws, so Dispose is never retried
                // on the same writer.
                this.BaseWriter = null;
            }
        }
        #endregion
    }
}
