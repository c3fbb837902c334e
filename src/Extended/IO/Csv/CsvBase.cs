using System;

namespace Extended.IO.Csv
{
    /// <summary>
    /// Holds the options, the special characters, the row state and the cancellation shared by
    /// <see cref="CsvReader"/> and <see cref="CsvWriter"/>.
    /// </summary>
    public abstract class CsvBase : IDisposable
    {
        protected CsvOption options;
        protected bool isInRow;
        /// <summary>
        /// The flags below cache option bits. UpdateOptions sets them from the option mask
        /// whenever the options change.
        /// </summary>
        protected bool isQuote;
        protected bool isSingleQuote;
        protected bool isAllQuote;
        protected bool isDouble;
        protected bool isEscape;
        protected bool isFreeEscape;
        protected bool isEmptyLine;
        protected bool isComment;
        protected bool isCommentInLine;
        protected bool isCommentQuote;
        private char endColumnChar = ',';
        private char endRowChar = '\n';
        private char commentChar = '#';
        private char escapeChar = '\\';
        private bool cancellationPending;

        /// <summary>
        /// Occurs when a row has been read or written.
        /// </summary>
        public event EventHandler RowEnd;

        /// <summary>
        /// Initializes a new instance with <see cref="CsvOption.Default"/>.
        /// </summary>
        protected CsvBase()
        {
            this.Options = CsvOption.Default;
        }

        #region Properties
        /// <summary>
        /// Gets whether <see cref="CancelAsync"/> was called since the last table started.
        /// </summary>
        public bool CancellationPending
        {
            get
            {
                return this.cancellationPending;
            }
            protected set
            {
                this.cancellationPending = value;
            }
        }
        /// <summary>
        /// Gets or sets the character that starts a comment.
        /// </summary>
        public char CommentChar
        {
            get
            {
                return this.commentChar;
            }
            set
            {
                this.commentChar = value;
            }
        }
        /// <summary>
        /// Gets or sets the character that separates columns.
        /// </summary>
        public char EndColumnChar
        {
            get
            {
                return this.endColumnChar;
            }
            set
            {
                this.endColumnChar = value;
            }
        }
        /// <summary>
        /// Gets or sets the character that ends a row.
        /// </summary>
        public char EndRowChar
        {
            get
            {
                return this.endRowChar;
            }
            set
            {
                this.endRowChar = value;
            }
        }
        /// <summary>
        /// Gets or sets the escape character.
        /// </summary>
        public char EscapeChar
        {
            get
            {
                return this.escapeChar;
            }
            set
            {
                this.escapeChar = value;
            }
        }
        /// <summary>
        /// Gets or sets the options; setting them updates the cached flags.
        /// </summary>
        public CsvOption Options
        {
            get
            {
                return this.options;
            }
            set
            {
                this.options = value;
                this.UpdateOptions();
            }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Requests that reading or writing a table stops after the current row.
        /// </summary>
        public void CancelAsync()
        {
            this.CancellationPending = true;
        }

        /// <summary>
        /// Releases the underlying reader or writer.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Raises the <see cref="RowEnd"/> event.
        /// </summary>
        protected virtual void OnRowEnd(EventArgs e)
        {
            EventHandler handler = this.RowEnd;
            if (handler != null) {
                handler(this, e);
            }
        }

        /// <summary>
        /// Updates option specific options.
        /// </summary>
        protected virtual void UpdateOptions()
        {
            this.isQuote = !((this.options & CsvOption.Quote) == 0);
            this.isSingleQuote = !((this.options & CsvOption.SingleQuote) == 0);
            this.isAllQuote = !((this.options & CsvOption.AllQuote) == 0);
            this.isDouble = !((this.options & CsvOption.Double) == 0);
            this.isEscape = !((this.options & CsvOption.Escape) == 0);
            this.isFreeEscape = !((this.options & CsvOption.FreeEscape) == 0);
            this.isEmptyLine = !((this.options & CsvOption.EmptyLine) == 0);
            this.isComment = !((this.options & CsvOption.Comment) == 0);
            this.isCommentInLine = this.isComment && (this.options & CsvOption.CommentLine) == 0;
            this.isCommentQuote = !((this.options & CsvOption.CommentQuote) == 0);
        }
        #endregion
    }
}
