/*
 * Runs MainForm end to end in a fresh temporary folder per test. Reflection reads the form's
 * private grid, status label, worker and csv fields and calls its private methods. Menu items are
 * clicked with PerformClick, and the message loop is pumped until a run finishes. Test
 * parallelization is turned off for the whole assembly, so these tests and the worker test in
 * CsvFormBaseTests run one at a time.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CsvTest.Tests
{
    /// <summary>
    /// Drives MainForm the way its menus do. Open and Save build their CsvFormReader and
    /// CsvFormWriter as the handlers do, since the file dialogs cannot be answered here.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        private const string Product = "Extractor de informacion del SIPE";
        private readonly MainForm form = new MainForm();
        /// <summary>
        /// A random name under the temp path keeps each test's files apart; Dispose deletes the
        /// folder with everything in it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public MainFormTests()
        {
            Directory.CreateDirectory(this.folder);
            this.form.Show();
        }

        public void Dispose()
        {
            this.form.Dispose();
            Directory.Delete(this.folder, true);
        }

        private T Field<T>(string name)
        {
            // Looks a private instance field up by name; if the field is renamed, GetField returns
            // null and this line throws NullReferenceException.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.form);
        }

        private DataGridView Grid
        {
            get { return this.Field<DataGridView>("mainDataGridView"); }
        }

        private string Status
        {
            get { return this.Field<ToolStripStatusLabel>("mainStatusLabel").Text; }
        }

        private BackgroundWorker Worker
        {
            get { return this.Field<BackgroundWorker>("mainBackgroundWorker"); }
        }

        private void Click(string menuItem)
        {
            this.Field<ToolStripMenuItem>(menuItem).PerformClick();
        }

        private void Start(CsvFormBase csv)
        {
            // Reflection wraps any exception thrown by runWorkerAsync in a
            // TargetInvocationException.
            typeof(MainForm).GetMethod("runWorkerAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.form, new object[] { csv });
        }

        /// <summary>
        /// Pumps the message loop until RunWorkerCompleted has run on this thread.
        /// </summary>
        private void WaitForWorker()
        {
            DateTime limit = DateTime.Now.AddSeconds(30);
            // The form's csv field is the loop condition, and a form disposed meanwhile, as after
            // Exit, also ends the wait. Past 30 seconds the assertion fails the test.
            while (!this.form.IsDisposed && this.Field<CsvFormBase>("csv") != null) {
                Assert.True(DateTime.Now < limit, "the worker did not finish");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        private void Open(string path)
        {
            // Closes any open table first, then reads with the header and separator settings the
            // form currently holds.
            typeof(MainForm).GetMethod("close", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.form, null);
            this.Start(new CsvFormReader(this.Worker, path, this.Field<bool>("hasHeader"), this.Field<char>("endColumnChar")));
            this.WaitForWorker();
        }

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(this.folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void OpenFillsTheGrid()
        {
            this.Open(this.WriteFile("people.csv", "Name,Age,City\nAna,30,Colón\nLuis,41,David\nEva,25,Chitré\n"));

            Assert.Equal(3, this.Grid.Rows.Count);
            Assert.Equal("Name", this.Grid.Columns[0].Name);
            Assert.Equal("Chitré", this.Grid.Rows[2].Cells[2].Value);
            // The status counts the header line too: 1 header plus 3 data rows gives 4, while the
            // grid shows 3 rows.
            Assert.Equal("Read 4 rows of file.", this.Status);
            Assert.Equal(Product + " - people.csv", this.form.Text);
        }

        [Fact]
        public void SaveWritesTheGridInDisplayOrder()
        {
            this.Open(this.WriteFile("people.csv", "Name,Age,City\nAna,30,Colón\nLuis,41,David\n"));
            // Moving Name to the last display position checks that the writer follows display
            // order, not column order.
            this.Grid.Columns["Name"].DisplayIndex = 2;
            // A grid that lets users add rows writes no blank record for its new row.
            this.Grid.ReadOnly = false;
            this.Grid.AllowUserToAddRows = true;
            string path = Path.Combine(this.folder, "saved.csv");
            CsvFormWriter writer = new CsvFormWriter(this.Worker, path, this.Field<bool>("hasHeader"), this.Field<char>("endColumnChar"));
            writer.SetData(this.Grid);
            this.Start(writer);
            this.WaitForWorker();

            // Mono and .NET move the other columns differently; Age comes first in both.
            string[] lines = File.ReadAllLines(path);
            // Three lines: the header and the two data rows.
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("Age,", lines[0]);
            foreach (DataGridViewColumn column in this.Grid.Columns) {
                Assert.Equal(column.Name, lines[0].Split(',')[column.DisplayIndex]);
                // lines[2] is the second data row, so it is compared with grid row 1, field by
                // field at each column's display position.
                Assert.Equal(this.Grid.Rows[1].Cells[column.Index].Value, lines[2].Split(',')[column.DisplayIndex]);
            }
            // As with reading, the count includes the header: 1 + 2 = 3.
            Assert.Equal("Wrote 3 rows of file.", this.Status);
            Assert.Equal(Product + " - saved.csv", this.form.Text);

            // A write that fails when flushed, as on a full disk, fails the run.
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            // Writes to /dev/full fail with no space left on the device, which .NET surfaces as an
            // IOException.
            CsvFormWriter full = new CsvFormWriter(worker, "/dev/full", true, ',');
            full.SetData(this.Grid);
            // ProcessFile is called directly, not through the worker, so its exception reaches
            // Assert.Throws.
            Assert.Throws<IOException>(() => full.ProcessFile());
            full.Dispose();
        }

        [Fact]
        public void CloseEmptiesTheGrid()
        {
            this.Open(this.WriteFile("people.csv", "Name\nAna\n"));
            this.Click("fileCloseMenuItem");

            // Closing clears the DataSource and leaves no rows, and the title drops the file name.
            Assert.Null(this.Grid.DataSource);
            Assert.Equal(0, this.Grid.Rows.Count);
            Assert.Equal("Closed table.", this.Status);
            Assert.Equal(Product, this.form.Text);
        }

        [Fact]
        public void ExitClosesTheForm()
        {
            this.Click("fileExitMenuItem");

            Assert.True(this.form.IsDisposed);
        }

        [Fact]
        public void ExitDuringAReadWaitsForTheWorker()
        {
            // new string[20000] holds nulls, which Join writes as empty text, giving a file long
            // enough that the read is still running when Exit is clicked.
            string path = this.WriteFile("big.csv", "Name\n" + string.Join("\n", new string[20000]) + "\n");
            this.Start(new CsvFormReader(this.Worker, path, true, ','));
            this.Click("fileExitMenuItem");

            // Exit with a busy worker only asks it to cancel; the form closes once the worker
            // completes.
            Assert.False(this.form.IsDisposed);
            Assert.True(this.Worker.CancellationPending);
            this.WaitForWorker();
            Assert.True(this.form.IsDisposed);
            Assert.False(this.Worker.IsBusy);
        }

        [Fact]
        public void AboutShowsTheProduct()
        {
            string shown = null;
            // Clicking About shows the dialog modally and blocks until it closes. This timer ticks
            // inside the dialog's message loop, reads the dialog's control texts and presses its
            // OK button.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate {
                foreach (Form open in Application.OpenForms) {
                    if (open is MainAboutBox) {
                        timer.Stop();
                        foreach (Control control in open.Controls) {
                            shown += control.Text + "|";
                        }
                        ((Button)open.AcceptButton).PerformClick();
                        return;
                    }
                }
            };
            timer.Start();
            this.Click("helpAboutMenuItem");
            timer.Dispose();

            // The product label's text is followed by the "|" separator appended in the tick
            // handler.
            Assert.Contains(Product + "|", shown);
        }

        [Fact]
        public void TransformMakesOneRowPerPerson()
        {
            // The sample sipe.csv is loaded from the test output folder, and then the Transformar!
            // menu item runs.
            this.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sipe.csv"));
            this.Click("buscarToolStripMenuItem");

            DataTable table = (DataTable)this.Grid.DataSource;
            Assert.Equal(23, table.Columns.Count);
            Assert.Equal(2, table.Rows.Count);
            DataRow ana = table.Rows[0];
            DataRow jose = table.Rows[1];
            Assert.Equal("8-123-456", ana["IdPersona"]);
            Assert.Equal("Ana María", ana["Nombre"]);
            Assert.Equal("Pérez Gómez", ana["Apellido"]);
            Assert.Equal("1500.00", ana["Sueldo"]);
            Assert.Equal("120.50", ana["ImpuestoRenta"]);
            Assert.Equal("300.00", ana["Vacaciones"]);
            Assert.Equal("PA1234567", jose["IdPersona"]);
            Assert.Equal("José", jose["Nombre"]);
            Assert.Equal("Rodríguez", jose["Apellido"]);
            Assert.Equal("900.00", jose["Sueldo"]);
            Assert.Equal("75.00", jose["Decimo"]);
            // A person without a value for a column gets an empty string in that cell.
            Assert.Equal("", jose["ImpuestoRenta"]);
            Assert.Equal("", jose["Vacaciones"]);
            foreach (DataRow row in table.Rows) {
                Assert.DoesNotContain("18.75", row.ItemArray);
            }
        }
    }
}
