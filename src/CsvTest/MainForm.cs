/*
 * Main window that loads a CSV file into a read-only grid, saves the grid back to CSV, and can
 * reshape a loaded report into one row per person. Loading and saving each create a CsvFormReader
 * or CsvFormWriter, keep it in csv, and run its ProcessFile on mainBackgroundWorker. Progress and
 * completion events come back on the UI thread, where the result is bound and the job object
 * disposed. Menu items are disabled while a job runs and re-enabled by setUI. A close request
 * during a job cancels the job and is repeated once the worker completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CsvTest
{
  public class MainForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.MenuStrip mainMenuStrip;
    private System.Windows.Forms.ToolStripMenuItem fileMenuItem;
    private System.Windows.Forms.ToolStripMenuItem fileOpenMenuItem;
    private System.Windows.Forms.ToolStripSeparator fileSeparator1;
    private System.Windows.Forms.ToolStripMenuItem fileSaveAsMenuItem;
    private System.Windows.Forms.ToolStripSeparator fileSeparator2;
    private System.Windows.Forms.ToolStripMenuItem fileExitMenuItem;
    private System.Windows.Forms.StatusStrip mainStatusStrip;
    private System.Windows.Forms.DataGridView mainDataGridView;
    private System.Windows.Forms.ToolStripStatusLabel mainStatusLabel;
    private System.Windows.Forms.ToolStripProgressBar mainProgressBar;
    private System.ComponentModel.BackgroundWorker mainBackgroundWorker;
    private System.Windows.Forms.ToolStripMenuItem fileCloseMenuItem;
    private System.Windows.Forms.ToolStripMenuItem helpMenuItem;
    private System.Windows.Forms.ToolStripMenuItem helpAboutMenuItem;
    private System.Windows.Forms.ToolStripMenuItem optionMenuItem;
    private System.Windows.Forms.ToolStripMenuItem optionCommaMenuItem;
    private System.Windows.Forms.ToolStripMenuItem optionHeaderMenuItem;
    private System.Windows.Forms.ToolStripSeparator optionSeparator1;
    private System.Windows.Forms.ToolStripMenuItem optionTabMenuItem;
    private System.Windows.Forms.ToolStripMenuItem optionSemicolonMenuItem;
    private System.Windows.Forms.ToolStripMenuItem buscarToolStripMenuItem;
    /// <summary>
    /// Current job. It is set before the worker starts, read by DoWork and the progress handler,
    /// and disposed and nulled when the worker completes.
    /// </summary>
    private CsvFormBase csv;
    /// <summary>
    /// Set when the window is closed during a job; the completion handler then calls Close again
    /// instead of showing results.
    /// </summary>
    private bool exitPending;
    /// <summary>
    /// Copied from the header option on load and on each click, and passed to every new reader or
    /// writer.
    /// </summary>
    private bool hasHeader;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    /// <summary>
    /// Builds the menus, status strip and grid. The Options menu is hidden and its items disabled,
    /// so the defaults set here (header row on, comma separator) are what MainForm_Load reads. The
    /// worker must report progress and support cancellation, or ReportProgress and CancelAsync
    /// would throw.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
      this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.fileOpenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.fileCloseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.fileSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.fileSaveAsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.fileSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.fileExitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.optionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.optionHeaderMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.optionSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.optionCommaMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.optionTabMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.optionSemicolonMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.buscarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.helpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.helpAboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.mainStatusStrip = new System.Windows.Forms.StatusStrip();
      this.mainStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
      this.mainProgressBar = new System.Windows.Forms.ToolStripProgressBar();
      this.mainDataGridView = new System.Windows.Forms.DataGridView();
      this.mainBackgroundWorker = new System.ComponentModel.BackgroundWorker();
      this.mainMenuStrip.SuspendLayout();
      this.mainStatusStrip.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.mainDataGridView)).BeginInit();
      this.SuspendLayout();
      // 
      // mainMenuStrip
      // 
      this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.fileMenuItem,
      this.optionMenuItem,
      this.buscarToolStripMenuItem,
      this.helpMenuItem});
      this.mainMenuStrip.Location = new System.Drawing.Point(0, 0);
      this.mainMenuStrip.Name = "mainMenuStrip";
      this.mainMenuStrip.Size = new System.Drawing.Size(794, 24);
      this.mainMenuStrip.TabIndex = 0;
      // 
      // fileMenuItem
      // 
      this.fileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.fileOpenMenuItem, this.fileCloseMenuItem,
        this.fileSeparator1,
        this.fileSaveAsMenuItem,
        this.fileSeparator2,
        this.fileExitMenuItem});
      this.fileMenuItem.Name = "fileMenuItem";
      this.fileMenuItem.Size = new System.Drawing.Size(60, 20);
      this.fileMenuItem.Text = "&Archivo";
      // 
      // fileOpenMenuItem
      // 
      this.fileOpenMenuItem.Name = "fileOpenMenuItem";
      this.fileOpenMenuItem.Size = new System.Drawing.Size(170, 22);
      this.fileOpenMenuItem.Text = "&Abrir";
      this.fileOpenMenuItem.Click += new System.EventHandler(this.fileOpenMenuItem_Click);
      // 
      // fileCloseMenuItem
      // 
      this.fileCloseMenuItem.Name = "fileCloseMenuItem";
      this.fileCloseMenuItem.Size = new System.Drawing.Size(170, 22);
      this.fileCloseMenuItem.Text = "&Cerrar";
      this.fileCloseMenuItem.Click += new System.EventHandler(this.fileCloseMenuItem_Click);
      // 
      // fileSeparator1
      // 
      this.fileSeparator1.Name = "fileSeparator1";
      this.fileSeparator1.Size = new System.Drawing.Size(167, 6);
      // 
      // fileSaveAsMenuItem
      // 
      this.fileSaveAsMenuItem.Name = "fileSaveAsMenuItem";
      this.fileSaveAsMenuItem.Size = new System.Drawing.Size(170, 22);
      this.fileSaveAsMenuItem.Text = "&Guardar";
      this.fileSaveAsMenuItem.Click += new System.EventHandler(this.fileSaveAsMenuItem_Click);
      // 
      // fileSeparator2
      // 
      this.fileSeparator2.Name = "fileSeparator2";
      this.fileSeparator2.Size = new System.Drawing.Size(167, 6);
      // 
      // fileExitMenuItem
      // 
      this.fileExitMenuItem.Name = "fileExitMenuItem";
      this.fileExitMenuItem.Size = new System.Drawing.Size(170, 22);
      this.fileExitMenuItem.Text = "&Salir del programa";
      this.fileExitMenuItem.Click += new System.EventHandler(this.fileExitMenuItem_Click);
      // 
      // optionMenuItem
      // 
      this.optionMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.optionHeaderMenuItem,
      this.optionSeparator1,
      this.optionCommaMenuItem,
      this.optionTabMenuItem,
      this.optionSemicolonMenuItem});
      this.optionMenuItem.Name = "optionMenuItem";
      this.optionMenuItem.Size = new System.Drawing.Size(69, 20);
      this.optionMenuItem.Text = "&Opciones";
      this.optionMenuItem.Visible = false;
      // 
      // optionHeaderMenuItem
      // 
      this.optionHeaderMenuItem.Checked = true;
      this.optionHeaderMenuItem.CheckOnClick = true;
      this.optionHeaderMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
      this.optionHeaderMenuItem.Enabled = false;
      this.optionHeaderMenuItem.Name = "optionHeaderMenuItem";
      this.optionHeaderMenuItem.Size = new System.Drawing.Size(183, 22);
      this.optionHeaderMenuItem.Text = "&Header Row";
      this.optionHeaderMenuItem.Click += new System.EventHandler(this.optionHeaderMenuItem_Click);
      // 
      // optionSeparator1
      // 
      this.optionSeparator1.Name = "optionSeparator1";
      this.optionSeparator1.Size = new System.Drawing.Size(180, 6);
      // 
      // optionCommaMenuItem
      // 
      this.optionCommaMenuItem.Checked = true;
      this.optionCommaMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
      this.optionCommaMenuItem.Enabled = false;
      this.optionCommaMenuItem.Name = "optionCommaMenuItem";
      this.optionCommaMenuItem.Size = new System.Drawing.Size(183, 22);
      this.optionCommaMenuItem.Text = "&Comma Separator";
      this.optionCommaMenuItem.Click += new System.EventHandler(this.optionCommaMenuItem_Click);
      // 
      // optionTabMenuItem
      // 
      this.optionTabMenuItem.Enabled = false;
      this.optionTabMenuItem.Name = "optionTabMenuItem";
      this.optionTabMenuItem.Size = new System.Drawing.Size(183, 22);
      this.optionTabMenuItem.Text = "&Tab Separator";
      this.optionTabMenuItem.Click += new System.EventHandler(this.optionTabMenuItem_Click);
      // 
      // optionSemicolonMenuItem
      // 
      this.optionSemicolonMenuItem.Enabled = false;
      this.optionSemicolonMenuItem.Name = "optionSemicolonMenuItem";
      this.optionSemicolonMenuItem.Size = new System.Drawing.Size(183, 22);
      this.optionSemicolonMenuItem.Text = "&Semicolon Separator";
      this.optionSemicolonMenuItem.Click += new System.EventHandler(this.optionSemicolonMenuItem_Click);
      // 
      // buscarToolStripMenuItem
      // 
      this.buscarToolStripMenuItem.Name = "buscarToolStripMenuItem";
      this.buscarToolStripMenuItem.Size = new System.Drawing.Size(87, 20);
      this.buscarToolStripMenuItem.Text = "Transformar!";
      this.buscarToolStripMenuItem.Click += new System.EventHandler(this.buscarToolStripMenuItem_Click);
      // 
      // helpMenuItem
      // 
      this.helpMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.helpAboutMenuItem});
      this.helpMenuItem.Name = "helpMenuItem";
      this.helpMenuItem.Size = new System.Drawing.Size(53, 20);
      this.helpMenuItem.Text = "A&yuda";
      // 
      // helpAboutMenuItem
      // 
      this.helpAboutMenuItem.Name = "helpAboutMenuItem";
      this.helpAboutMenuItem.Size = new System.Drawing.Size(152, 22);
      this.helpAboutMenuItem.Text = "A&cerca de...";
      this.helpAboutMenuItem.Click += new System.EventHandler(this.helpAboutMenuItem_Click);
      // 
      // mainStatusStrip
      // 
      this.mainStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.mainStatusLabel,
      this.mainProgressBar});
      this.mainStatusStrip.Location = new System.Drawing.Point(0, 477);
      this.mainStatusStrip.Name = "mainStatusStrip";
      this.mainStatusStrip.Size = new System.Drawing.Size(794, 22);
      this.mainStatusStrip.TabIndex = 1;
      this.mainStatusStrip.Text = "statusStrip1";
      // 
      // mainStatusLabel
      // 
      this.mainStatusLabel.Name = "mainStatusLabel";
      this.mainStatusLabel.Size = new System.Drawing.Size(779, 17);
      this.mainStatusLabel.Spring = true;
      this.mainStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // mainProgressBar
      // 
      this.mainProgressBar.Name = "mainProgressBar";
      this.mainProgressBar.Size = new System.Drawing.Size(100, 16);
      this.mainProgressBar.Visible = false;
      // 
      // mainDataGridView
      // 
      this.mainDataGridView.AllowUserToAddRows = false;
      this.mainDataGridView.AllowUserToDeleteRows = false;
      this.mainDataGridView.AllowUserToOrderColumns = true;
      this.mainDataGridView.BackgroundColor = System.Drawing.SystemColors.GradientActiveCaption;
      this.mainDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.mainDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.mainDataGridView.Location = new System.Drawing.Point(0, 24);
      this.mainDataGridView.Name = "mainDataGridView";
      this.mainDataGridView.ReadOnly = true;
      this.mainDataGridView.RowHeadersVisible = false;
      this.mainDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
      this.mainDataGridView.Size = new System.Drawing.Size(794, 453);
      this.mainDataGridView.TabIndex = 2;
      this.mainDataGridView.Sorted += new System.EventHandler(this.mainDataGridView_Sorted);
      this.mainDataGridView.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.mainDataGridView_DataBindingComplete);
      // 
      // mainBackgroundWorker
      // 
      this.mainBackgroundWorker.WorkerReportsProgress = true;
      this.mainBackgroundWorker.WorkerSupportsCancellation = true;
      this.mainBackgroundWorker.DoWork += new DoWorkEventHandler(this.mainBackgroundWorker_DoWork);
      this.mainBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.mainBackgroundWorker_RunWorkerCompleted);
      this.mainBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.mainBackgroundWorker_ProgressChanged);
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(794, 499);
      this.Controls.Add(this.mainDataGridView);
      this.Controls.Add(this.mainStatusStrip);
      this.Controls.Add(this.mainMenuStrip);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MainMenuStrip = this.mainMenuStrip;
      this.Name = "MainForm";
      this.Text = "Extractor de informacion del SIPE";
      this.Load += new EventHandler(this.MainForm_Load);
      this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
      this.mainMenuStrip.ResumeLayout(false);
      this.mainMenuStrip.PerformLayout();
      this.mainStatusStrip.ResumeLayout(false);
      this.mainStatusStrip.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.mainDataGridView)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Column separator passed to each job; it is ',' unless the tab or semicolon option is
    /// checked.
    /// </summary>
    private char endColumnChar = ',';

    public MainForm()
    {
      InitializeComponent();
    }

    private void MainForm_Load(object sender, System.EventArgs e)
    {
      this.hasHeader = this.optionHeaderMenuItem.Checked;
      if (this.optionTabMenuItem.Checked)
        this.endColumnChar = '\t';
      if (this.optionSemicolonMenuItem.Checked)
        this.endColumnChar = ';';
    }

    /// <summary>
    /// While the worker is busy, the close is cancelled and only a cancellation is requested.
    /// RunWorkerCompleted then sees exitPending and calls Close, which lands here with the worker
    /// idle and takes the else branch, disposing the job and clearing the grid.
    /// </summary>
    private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
      if (this.mainBackgroundWorker.IsBusy)
      {
        if (!this.mainBackgroundWorker.CancellationPending)
          this.mainBackgroundWorker.CancelAsync();
        this.exitPending = true;
        e.Cancel = true;
      }
      else
      {
        this.dispose<CsvFormBase>(ref this.csv);
        this.close();
      }
    }

    private void fileOpenMenuItem_Click(object sender, System.EventArgs e)
    {
      string path;
      using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
      {
        openFileDialog.AddExtension = true;
        openFileDialog.CheckFileExists = true;
        openFileDialog.CheckPathExists = true;
        openFileDialog.DefaultExt = ".csv";
        openFileDialog.Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*";
        if (openFileDialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
          return;
        path = openFileDialog.FileName;
      }
      // The current table is cleared before the new file is read, even if creating the reader then
      // fails.
      this.close();
      try
      {
        // Any exception from creating the reader or starting the worker is replaced by one fixed
        // message; the exception itself is not shown.
        this.csv = new CsvFormReader(this.mainBackgroundWorker, path, this.hasHeader, this.endColumnChar);
        this.runWorkerAsync(this.csv);
      }
      catch
      {
        System.Windows.Forms.MessageBox.Show("Hay un problema con el archivo verifique que el mismo no se encuentre abierto, cierre Excel");
      }
    }

    private void fileCloseMenuItem_Click(object sender, System.EventArgs e)
    {
      this.close();
    }

    private void fileSaveAsMenuItem_Click(object sender, System.EventArgs e)
    {
      string path;
      using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
      {
        saveFileDialog.AddExtension = true;
        saveFileDialog.CheckPathExists = true;
        saveFileDialog.DefaultExt = ".csv";
        saveFileDialog.Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*";
        saveFileDialog.OverwritePrompt = true;
        if (saveFileDialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
          return;
        path = saveFileDialog.FileName;
      }
      try
      {
        // Grid data is handed to the writer on the UI thread before the worker starts. A file that
        // cannot be opened for writing shows the message, and the grid is kept.
        CsvFormWriter csvFormWriter = new CsvFormWriter(this.mainBackgroundWorker, path, this.hasHeader, this.endColumnChar);
        this.csv = csvFormWriter;
        csvFormWriter.SetData(this.mainDataGridView);
        this.runWorkerAsync(this.csv);
      }
      catch
      {
        System.Windows.Forms.MessageBox.Show("Hay un problema con el archivo verifique que el mismo no se encuentre abierto, cierre Excel");
      }
    }

    private void fileExitMenuItem_Click(object sender, System.EventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// With CheckOnClick the item toggles before Click is raised, so Checked already holds the new
    /// state.
    /// </summary>
    private void optionHeaderMenuItem_Click(object sender, System.EventArgs e)
    {
      this.hasHeader = this.optionHeaderMenuItem.Checked;
    }

    /// <summary>
    /// The three separator items behave as a radio group only because each handler sets all three
    /// check marks itself.
    /// </summary>
    private void optionCommaMenuItem_Click(object sender, System.EventArgs e)
    {
      this.optionSemicolonMenuItem.Checked = false;
      this.optionCommaMenuItem.Checked = true;
      this.optionTabMenuItem.Checked = false;
      this.endColumnChar = ',';
    }

    private void optionTabMenuItem_Click(object sender, System.EventArgs e)
    {
      this.optionSemicolonMenuItem.Checked = false;
      this.optionCommaMenuItem.Checked = false;
      this.optionTabMenuItem.Checked = true;
      this.endColumnChar = '\t';
    }

    private void optionSemicolonMenuItem_Click(object sender, System.EventArgs e)
    {
      this.optionSemicolonMenuItem.Checked = true;
      this.optionCommaMenuItem.Checked = false;
      this.optionTabMenuItem.Checked = false;
      this.endColumnChar = ';';
    }

    private void helpAboutMenuItem_Click(object sender, System.EventArgs e)
    {
      using (MainAboutBox mainAboutBox = new MainAboutBox())
        mainAboutBox.ShowDialog(this);
    }

    /// <summary>
    /// Runs on the worker thread. An exception from ProcessFile ends the work and reaches
    /// RunWorkerCompleted as e.Error. A cancellation still pending when ProcessFile returns is
    /// reported as Cancelled.
    /// </summary>
    private void mainBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      this.csv.ProcessFile();
      if (!this.mainBackgroundWorker.CancellationPending)
        return;
      e.Cancel = true;
    }

    private void mainBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
    {
      this.mainStatusLabel.Text = this.csv.GetProgressText(false);
      // RowEnd clamps the value to 0..100, which fits the progress bar's default range.
      this.mainProgressBar.Value = e.ProgressPercentage;
    }

    /// <summary>
    /// Runs on the UI thread and picks one outcome. A pending exit closes the window. An error or
    /// cancellation resets the title via close for a reader and reports the outcome. Success puts
    /// the file name in the title and, for a reader, binds its table. Every branch except the exit
    /// disposes csv and re-enables the menus.
    /// </summary>
    private void mainBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      if (this.exitPending)
      {
        this.Close();
      }
      else
      {
        // Taken before csv is disposed, since the branches below set it to null.
        bool isReader = this.csv is CsvFormReader;
        this.mainProgressBar.Visible = false;
        this.mainProgressBar.Value = 0;
        if (e.Error != null)
        {
          if (isReader)
            this.close();

          mainStatusLabel.Text = csv.ErrorText;
          // Shows the job's ErrorText together with the exception message, titled Read Error or
          // Write Error.
          System.Windows.Forms.MessageBox.Show(this, string.Format("{0}\n  {1}", this.csv.ErrorText, e.Error.Message), string.Format("{0} Error", isReader ? "Read" : "Write"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
          this.dispose<CsvFormBase>(ref this.csv);
          setUI(true);
        }
        else if (e.Cancelled)
        {
          if (isReader)
            this.close();
          this.mainStatusLabel.Text = "Operation aborted by user.";
          this.dispose<CsvFormBase>(ref this.csv);
          setUI(true);
        }
        else
        {
          this.Text = string.Format("{0} - {1}", MainAboutBox.AssemblyProduct, Path.GetFileName(this.csv.Path));
          if (isReader)
          {
            this.mainStatusLabel.Text = "Populating data grid...";
            // Repaints now so the status text shows before the binding below blocks the UI thread.
            this.Refresh();
            DataTable table = ((CsvFormReader) this.csv).GetTable();
            DataColumnCollection columns = table.Columns;
            bool tooManyColumns = columns.Count > 500;
            // Columns past the 500th are dropped from the end before binding. A table of 520
            // columns loses the last 20, and the user is warned.
            while (columns.Count > 500)
              columns.RemoveAt(columns.Count - 1);
            this.mainDataGridView.DataSource = table;
            if (tooManyColumns)
              System.Windows.Forms.MessageBox.Show(this, "The table contained more than 500 columns.  Due to\nthe limited performance of the DataGridView control,\ncolumns beyond the 500th are not displayed.", "Too Many Columns", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
          }
          this.mainStatusLabel.Text = this.csv.GetProgressText(true);
          // Each job object serves one run; the next open or save creates a new one.
          this.dispose<CsvFormBase>(ref this.csv);
          setUI(true);
        }
      }
    }

    private void mainDataGridView_DataBindingComplete(object sender, System.Windows.Forms.DataGridViewBindingCompleteEventArgs e)
    {
      // Clears the selection the grid makes after binding, so no cell appears selected; the Sorted
      // handler does the same after a sort.
      this.mainDataGridView.ClearSelection();
    }

    private void mainDataGridView_Sorted(object sender, System.EventArgs e)
    {
      this.mainDataGridView.ClearSelection();
    }

    private void close()
    {
      this.Text = MainAboutBox.AssemblyProduct;
      // The grid's DataSource is expected to be a DataTable or null; the cast throws for any other
      // type.
      DataTable dataSource = (DataTable) this.mainDataGridView.DataSource;
      if (dataSource != null)
        this.mainStatusLabel.Text = "Closed table.";
      this.mainDataGridView.DataSource = null;
      // The old table is unbound before it is disposed, and the status line changes only when a
      // table was open.
      this.dispose<DataTable>(ref dataSource);
    }

    /// <summary>
    /// Same pattern as CsvFormBase.Dispose&lt;T&gt;: exceptions from Dispose are swallowed and the
    /// reference is always set to null.
    /// </summary>
    private void dispose<T>(ref T obj) where T : class, IDisposable
    {
      if (obj == null)
        return;
      try
      {
        obj.Dispose();
      }
      catch
      {
      }
      finally
      {
        obj = default (T);
      }
    }

    /// <summary>
    /// Menus are disabled before starting because RunWorkerAsync throws while the worker is still
    /// busy.
    /// </summary>
    private void runWorkerAsync(CsvFormBase csv)
    {
      this.csv = csv;
      this.setUI(false);
      this.mainProgressBar.Value = 0;
      this.mainProgressBar.Visible = true;
      this.mainBackgroundWorker.RunWorkerAsync();
    }

    private void setUI(bool enable)
    {
      // Open follows enable alone; Save and Close also need a bound table.
      bool hasTable = this.mainDataGridView.DataSource != null;
      this.fileOpenMenuItem.Enabled = enable;
      this.fileSaveAsMenuItem.Enabled = enable && hasTable;
      this.fileCloseMenuItem.Enabled = enable && hasTable;
    }

    private void trabajarToolStripMenuItem_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Reads the grid as a report and builds a new table with one row per person. Cell 1 holds a
    /// concept label, cell 2 an identifier, cell 3 a name or an amount, and cell 5 the surnames.
    /// The amounts collected for a person are written out on each row whose concept is Total. Each
    /// cell read must have a non-null Value; DBNull from a bound DataTable reads as an empty
    /// string.
    /// </summary>
    private void buscarToolStripMenuItem_Click(object sender, EventArgs e)//transformador
    {
      string id = null;
      string nombres = null;
      string apellidos = null;
      string renta = null;
      string vacaciones = null;
      string comisiones = null;
      string bonificaciones = null;
      string gastoRep = null;
      string salEspecie = null;
      string sueldo = null;
      string horasExtras = null;
      string impRentaGastoRep = null;
      string decGastoRep = null;
      string primasProdu = null;
      string combustible = null;
      string dieta = null;
      string dividendo = null;
      string partiBenefUti = null;
      string decimo = null;
      string preaviso = null;
      string indemnizacion = null;
      string viaticos = null;
      string gratificaciones = null;
      DataTable tabla = new DataTable();
      tabla.Columns.Add("IdPersona");
      tabla.Columns.Add("Apellido");
      tabla.Columns.Add("Nombre");
      tabla.Columns.Add("ImpuestoRenta");
      tabla.Columns.Add("Vacaciones");
      tabla.Columns.Add("Comisiones");
      tabla.Columns.Add("Bonificaciones");
      tabla.Columns.Add("GastoRepresentacion");
      tabla.Columns.Add("SalarioEspecie");
      tabla.Columns.Add("Sueldo");
      tabla.Columns.Add("HorasExtras");
      tabla.Columns.Add("ImpRentaGastoRepresentacion");
      tabla.Columns.Add("DecimoGastoRepresentacion");
      tabla.Columns.Add("PrimasProduccion");
      tabla.Columns.Add("Combustible");
      tabla.Columns.Add("Dieta");
      tabla.Columns.Add("Dividendo");
      tabla.Columns.Add("PartiBenefiUtilidades");
      tabla.Columns.Add("Decimo");
      tabla.Columns.Add("Preaviso");
      tabla.Columns.Add("Indemnizacion");
      tabla.Columns.Add("Viaticos");
      tabla.Columns.Add("Gratificaciones");

      int state = 0;
      foreach (DataGridViewRow row in mainDataGridView.Rows)
      {
        // A row whose cell 2 is Cédula or Pasaporte starts collection. state never returns to 0,
        // so rows before the first such header are skipped and every row after it is read.
        if (row.Cells[2].Value.ToString() == "Cédula" | row.Cells[2].Value.ToString() == "Pasaporte")
        {
          state = 1;
        }

        // Any later row with a non-empty cell 2 that is not a header starts a person. The same row
        // can also carry a concept, since the switch below runs on it too.
        if (row.Cells[2].Value.ToString() != "" & row.Cells[2].Value.ToString() != "Cédula" & row.Cells[2].Value.ToString() != "Pasaporte" & state == 1)
        {
          id = row.Cells[2].Value.ToString();
          nombres = row.Cells[3].Value.ToString();
          apellidos = row.Cells[5].Value.ToString();
        }
        if (state == 1)
        {
          string concepto = row.Cells[1].Value.ToString();
          // Labels must match exactly, accents and case included. An unlisted concept is ignored,
          // and a repeated one keeps its last amount.
          switch (concepto)
          {
            case "Impuesto sobre la renta":
              renta = row.Cells[3].Value.ToString();
              break;
            case "Vacaciones":
              vacaciones = row.Cells[3].Value.ToString();
              break;
            case "Comisiones":
              comisiones = row.Cells[3].Value.ToString();
              break;
            case "Bonificaciones":
              bonificaciones = row.Cells[3].Value.ToString();
              break;
            case "Gasto de Representación":
              gastoRep = row.Cells[3].Value.ToString();
              break;
            case "Salario en Especie":
              salEspecie = row.Cells[3].Value.ToString();
              break;
            case "Sueldo":
              sueldo = row.Cells[3].Value.ToString();
              break;
            case "Horas extras":
              horasExtras = row.Cells[3].Value.ToString();
              break;
            case "Impuesto sobre la renta gasto de representación":
              impRentaGastoRep = row.Cells[3].Value.ToString();
              break;
            case "Décimo tercer mes de gasto de representación":
              decGastoRep = row.Cells[3].Value.ToString();
              break;
            case "Primas de Producción":
              primasProdu = row.Cells[3].Value.ToString();
              break;
            case "Combustible":
              combustible = row.Cells[3].Value.ToString();
              break;
            case "Dieta":
              dieta = row.Cells[3].Value.ToString();
              break;
            case "Dividendo":
              dividendo = row.Cells[3].Value.ToString();
              break;
            case "Participación en Beneficios o Utilidades":
              partiBenefUti = row.Cells[3].Value.ToString();
              break;
            case "Décimo tercer mes":
              decimo = row.Cells[3].Value.ToString();
              break;
            case "Preaviso":
              preaviso = row.Cells[3].Value.ToString();
              break;
            case "Indemnización":
              indemnizacion = row.Cells[3].Value.ToString();
              break;
            case "Viáticos":
              viaticos = row.Cells[3].Value.ToString();
              break;
            case "Gratificaciones y aguinaldos":
              gratificaciones = row.Cells[3].Value.ToString();
              break;
            case "Total":
              // Trace: after a header row, a row with cell 2 = 8-1 sets id, and then a Sueldo row
              // with cell 3 = 500 sets sueldo. At Total, a row is added with id 8-1, Sueldo 500,
              // and null for concepts not seen before the first Total.
              tabla.Rows.Add(id, apellidos, nombres, renta, vacaciones, comisiones, bonificaciones, gastoRep, salEspecie, sueldo, horasExtras, impRentaGastoRep, decGastoRep, primasProdu,
                                     combustible, dieta, dividendo, partiBenefUti, decimo, preaviso, indemnizacion, viaticos, gratificaciones);
              // Amounts and id are reset to empty strings, not null, so later persons show empty
              // cells for missing concepts. Names are kept until the next identifier row
              // overwrites them.
              id = "";
             renta = "";
             vacaciones = "";
             comisiones = "";
             bonificaciones = "";
             gastoRep = "";
             salEspecie = "";
             sueldo = "";
             horasExtras = "";
             impRentaGastoRep = "";
             decGastoRep = "";
             primasProdu = "";
             combustible = "";
             dieta = "";
             dividendo = "";
             partiBenefUti = "";
             decimo = "";
             preaviso = "";
             indemnizacion = "";
             viaticos = "";
             gratificaciones = "";
              break;
              
          }

        }




      }
      Export ex = new Export();
      // The built table replaces the grid's source, so Save then writes the transformed rows.
      mainDataGridView.DataSource = tabla;
    }

    
  }
}
