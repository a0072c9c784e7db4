/*
 * Runs the program's own Main in-process for each test and drives the form from a Forms timer.
 * Each 20 ms tick first answers any visible message box, recording its caption and text.
 * Otherwise, once only, it queues the test's job on the form's thread and then closes the form.
 * Closing the form lets Main return, so Start can rethrow what the job threw. Tests check list
 * rows, labels and recorded boxes, and read the temp log to see which printer changes reached
 * ResetDC.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

namespace CustomPaperSize.Tests
{
    /// <summary>
    /// Each test starts the program through its own Main, with the printers that stubs/printers.sh
    /// adds to CUPS (Label, the default, and Office), and answers every message box itself.
    /// </summary>
    public class ProgramTests
    {
        // Each message box shown, as "caption: text".
        private readonly List<string> boxes = new List<string>();

        // The button that the next OK/Cancel box gets.
        private DialogResult answer = DialogResult.OK;

        // Where stubs/libGDI32.so reports each ResetDC.
        private readonly string gdiLog = Path.GetTempFileName();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with an empty box list
        /// and its own temp log, whose path is set in the environment before Main runs.
        /// </summary>
        public ProgramTests()
        {
            Environment.SetEnvironmentVariable("GDI32_STANDIN_LOG", gdiLog);
        }

        private void Start(string[] args, Action<Frm_PaperSizeControl> job)
        {
            // Mono keeps each printer's settings for the process and lets a later printer's sizes
            // overwrite them; listing the printers reloads them, as a new process would.
            Assert.NotEmpty(PrinterSettings.InstalledPrinters);
            // The job runs inside the message loop, so an exception is captured here and rethrown
            // with its original stack once Main has returned.
            ExceptionDispatchInfo failure = null;
            bool started = false;
            // A Forms timer ticks on the UI thread, so it can find the forms and click their
            // buttons directly.
            var timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                // Boxes are handled before the form on every tick, so a job held up by a box it
                // opened is released on a later tick. The box's text is read through a private
                // field, looked up by its name.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    boxes.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    var buttons = box.Controls.OfType<Button>().ToList();
                    (buttons.FirstOrDefault(b => b.DialogResult == answer) ?? buttons[0]).PerformClick();
                    return;
                }
                var form = Application.OpenForms.OfType<Frm_PaperSizeControl>().FirstOrDefault(f => f.Visible);
                // started keeps the job to one run, and the form must be visible so the job sees
                // it after it has loaded.
                if (form != null && !started)
                {
                    started = true;
                    // Posting with BeginInvoke makes the job run after the tick handler returns,
                    // not inside it.
                    form.BeginInvoke((MethodInvoker)delegate
                    {
                        try { job(form); }
                        catch (Exception ex) { failure = ExceptionDispatchInfo.Capture(ex); }
                        // The form is closed even when the job failed, which ends Application.Run.
                        form.Close();
                    });
                }
            };
            timer.Start();
            // Blocks in the program's real entry point until the form closes.
            typeof(Frm_PaperSizeControl).Assembly.EntryPoint.Invoke(null, new object[] { args });
            timer.Dispose();
            failure?.Throw();
        }

        /// <summary>
        /// Searches nested controls too and takes the first match; a missing name throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Each row becomes "name width height", for example "US Letter 216 279".
        /// </summary>
        private static List<string> Rows(Form form)
        {
            return Find<ListView>(form, "lv_PaperSize").Items.Cast<ListViewItem>()
                .Select(i => i.Text + " " + i.SubItems[1].Text + " " + i.SubItems[2].Text).ToList();
        }

        [Fact]
        public void StartWithoutArgumentListsTheDefaultPrintersSizes()
        {
            Start(new string[0], form =>
            {
                Assert.Equal("[ 'Label' List of Paper Size]", Find<Label>(form, "lbl_ListOfPaper").Text);
                var rows = Rows(form);
                Assert.Contains("2.25x4.00\" 57 102", rows);
                // The rows must already be in current-culture order.
                Assert.Equal(rows.OrderBy(r => r, StringComparer.CurrentCulture), rows);
                Assert.Equal("Range of Paper Width    :  51 mm ~ 72.2 mm", Find<Label>(form, "lbl_FormWidthRange").Text);
                Assert.Equal("Range of Paper Height   :  40 mm ~ 3276.5 mm", Find<Label>(form, "lbl_FormHeightRange").Text);
            });
            // Without an argument the start box is captioned 01; with a printer name it is 02.
            Assert.Equal(new[] { "01: Start Paper Size 1 Label" }, boxes);
        }

        [Fact]
        public void StartWithPrinterNameListsThatPrintersSizes()
        {
            Start(new[] { "Office" }, form =>
            {
                Assert.Equal("[ 'Office' List of Paper Size]", Find<Label>(form, "lbl_ListOfPaper").Text);
                Assert.Contains("US Letter 216 279", Rows(form));
            });
            Assert.Equal(new[] { "02: Start Paper Size 2 Office" }, boxes);
        }

        [Fact]
        public void SelectingARowFillsTheThreeBoxes()
        {
            Start(new string[0], form =>
            {
                Find<ListView>(form, "lv_PaperSize").FindItemWithText("2.25x4.00\"").Selected = true;
                Assert.Equal("2.25x4.00\"", Find<TextBox>(form, "txt_FormName").Text);
                Assert.Equal("57", Find<TextBox>(form, "txt_FormWidth").Text);
                Assert.Equal("102", Find<TextBox>(form, "txt_FormHeight").Text);
            });
        }

        [Fact]
        public void DeletePromptsConfirmsAndKeepsTheLastPaper()
        {
            Start(new string[0], form =>
            {
                var list = Find<ListView>(form, "lv_PaperSize");
                var delete = Find<Button>(form, "btn_DeletePaper");
                int count = list.Items.Count;

                delete.PerformClick();
                Assert.Equal(": Please Select a Paper Size", boxes.Last());

                // From here each confirmation box is cancelled, so the selected row must stay in
                // the list.
                answer = DialogResult.Cancel;
                list.Items[0].Selected = true;
                delete.PerformClick();
                Assert.Equal("Warning: Are you sure to delete selected form?\nSelected Form: " + list.Items[0].Text, boxes.Last());
                Assert.Equal(count, list.Items.Count);

                // Trimming the list directly down to one row reaches the rule that the last paper
                // cannot be deleted.
                while (list.Items.Count > 1)
                    list.Items.RemoveAt(1);
                delete.PerformClick();
                Assert.Equal(": At least, paper size must be existed", boxes.Last());
            });
        }

        [Fact]
        public void AddModifyReachesThePrinterWithTheSizeInTenthsOfAMillimetre()
        {
            Start(new string[0], form =>
            {
                Find<TextBox>(form, "txt_FormName").Text = "Receipt";
                // 72.2 is the top of the width range the label shows.
                Find<TextBox>(form, "txt_FormWidth").Text = "72.2";
                Find<TextBox>(form, "txt_FormHeight").Text = "100";
                Find<Button>(form, "btn_AddPaper").PerformClick();
                // The wait panel is hidden again once the add has finished.
                Assert.False(Find<Panel>(form, "pn_Wait").Visible);
            });
            Assert.Equal(new[] { "ResetDC Label paper 256 72.2 x 100 mm" }, File.ReadAllLines(gdiLog));
            // Only the start box appears, so a valid add shows no box.
            Assert.Single(boxes);
        }

        [Fact]
        public void AddModifyChecksEachBoxBeforeReachingThePrinter()
        {
            Start(new string[0], form =>
            {
                var name = Find<TextBox>(form, "txt_FormName");
                var width = Find<TextBox>(form, "txt_FormWidth");
                var height = Find<TextBox>(form, "txt_FormHeight");
                var add = Find<Button>(form, "btn_AddPaper");

                // A blank name is rejected even though both sizes are in range.
                name.Text = " "; width.Text = "60"; height.Text = "100";
                add.PerformClick();
                // 72.3 is just above the 72.2 width limit.
                name.Text = "Receipt"; width.Text = "72.3";
                add.PerformClick();
                // 3276.6 is just above the 3276.5 height limit, with the width at its 51 minimum.
                width.Text = "51"; height.Text = "3276.6";
                add.PerformClick();
                // A width that is not a number gives a box captioned with the click handler's
                // name.
                width.Text = "wide"; height.Text = "40";
                add.PerformClick();
            });
            // Skip(1) passes over the start box.
            Assert.Equal(new[] { "ERROR: Please fill the Form Name", "ERROR: Width is out of range", "ERROR: Height is out of range" }, boxes.Skip(1).Take(3));
            Assert.StartsWith("btn_AddPaper_Click: ", boxes[4]);
            Assert.Empty(File.ReadAllLines(gdiLog));
        }

        [Fact]
        public void PublicCallsReachTheNamedOrDefaultPrinter()
        {
            Start(new[] { "Office" }, form =>
            {
                // GetPaperList maps each paper name to "width*height".
                Assert.Equal("216*279", form.GetPaperList("Office")["US Letter"]);
                // Without a printer name the change goes to Label, the default printer; the delete
                // that follows adds no ResetDC line to the log.
                form.AddCustomPaperSizeToDefaultPrinter("Tape", 60, 3276.5f);
                form.AddCustomPaperSize("Office", "Receipt", 51, 40);
                form.DeleteCustomPaperSize("Office", "Receipt");
            });
            Assert.Equal(new[] { "ResetDC Label paper 256 60 x 3276.5 mm", "ResetDC Office paper 256 51 x 40 mm" }, File.ReadAllLines(gdiLog));
            Assert.Single(boxes);
        }

        [Fact]
        public void PrinterThatCupsDoesNotKnowListsNothingAndIsNotChanged()
        {
            Start(new[] { "Nowhere" }, form =>
            {
                // A printer CUPS does not list opens with no rows and a GetPaperList error box,
                // and adding a paper to it writes nothing to the log.
                Assert.Empty(Rows(form));
                form.AddCustomPaperSize("Nowhere", "Receipt", 60, 100);
            });
            Assert.Equal("02: Start Paper Size 2 Nowhere", boxes[0]);
            Assert.StartsWith("GetPaperList: ", boxes[1]);
            Assert.Equal(2, boxes.Count);
            Assert.Empty(File.ReadAllLines(gdiLog));
        }
    }
}
