/*
 * Builds the analyzer window and turns its button clicks into calls on CManager's static state.
 * Analyze clears everything, scans the chosen folder once into CManager.files and fills five list
 * tabs from that one scan. Apply filter later re-filters only the Files tab from the same loaded
 * files, and Clear empties CManager and every list. The filter controls are read into a new
 * ListFilter on each Analyze or Apply, with kilobyte inputs turned into bytes.
 */
using System;
using System.Windows.Forms;

namespace SimpleDirectoryAnalyzer
{
    class MainForm : Form
    {
        #region Controls
        /// <summary>
        /// The controls are internal so the tests can set them and click the buttons directly.
        /// </summary>
        internal TextBox txtFolder = new TextBox { Width = 300 };
        internal CheckBox chkSubfolders = new CheckBox { Text = "Include subfolders", AutoSize = true };
        /// <summary>
        /// How many rows the Biggest tab shows, from 1 to 10000.
        /// </summary>
        internal NumericUpDown numTop = new NumericUpDown { Minimum = 1, Maximum = 10000, Value = 10, Width = 60 };
        internal CheckBox chkDate = new CheckBox { Text = "Date", AutoSize = true };
        internal DateTimePicker dtFrom = NewDatePicker();
        internal DateTimePicker dtTo = NewDatePicker();
        internal CheckBox chkSize = new CheckBox { Text = "Size (KB)", AutoSize = true };
        /// <summary>
        /// Both size bounds are entered in KB and turned into bytes by GetFilter. The filter keeps
        /// only sizes strictly between them, so with the defaults of 0 and 1000000000 a checked
        /// size filter drops only empty files and anything at or above the maximum.
        /// </summary>
        internal NumericUpDown numMinKB = new NumericUpDown { Maximum = 1000000000, Width = 100 };
        internal NumericUpDown numMaxKB = new NumericUpDown { Maximum = 1000000000, Value = 1000000000, Width = 100 };
        internal Label lblStatus = new Label { Dock = DockStyle.Bottom, Height = 24 };
        internal ListView lvFiles = NewList("Name", "Folder", "Extension", "KB", "MB");
        internal ListView lvBiggest = NewList("Name", "Folder", "Extension", "KB", "MB", "% of folder");
        internal ListView lvExtensions = NewList("Extension", "Files", "% of files", "KB", "MB", "% of size");
        internal ListView lvHidden = NewList("Name", "Folder", "KB", "MB");
        internal ListView lvDuplicates = NewList("Name", "Folder", "KB", "MB");
        internal Button btnAnalyze, btnClear, btnApplyFilter;
        #endregion

        public MainForm()
        {
            Text = "Simple Directory Analyzer";
            Width = 1000;
            Height = 600;

            var tabs = new TabControl { Dock = DockStyle.Fill };
            AddTab(tabs, "Files", lvFiles);
            AddTab(tabs, "Biggest", lvBiggest);
            AddTab(tabs, "Extensions", lvExtensions);
            AddTab(tabs, "Hidden", lvHidden);
            AddTab(tabs, "Duplicates", lvDuplicates);

            var folderRow = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            folderRow.Controls.Add(new Label { Text = "Folder:", AutoSize = true });
            folderRow.Controls.Add(txtFolder);
            NewButton(folderRow, "Browse...", Browse);
            folderRow.Controls.Add(chkSubfolders);
            folderRow.Controls.Add(new Label { Text = "Top:", AutoSize = true });
            folderRow.Controls.Add(numTop);
            btnAnalyze = NewButton(folderRow, "Analyze", Analyze);
            // Stop is not kept in a field; it only sets CManager's abort state.
            NewButton(folderRow, "Stop", (s, e) => CManager.Abort());
            btnClear = NewButton(folderRow, "Clear", Clear);

            var filterRow = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            filterRow.Controls.AddRange(new Control[] { chkDate, new Label { Text = "From:", AutoSize = true }, dtFrom,
                new Label { Text = "To:", AutoSize = true }, dtTo, chkSize, new Label { Text = "Min:", AutoSize = true }, numMinKB,
                new Label { Text = "Max:", AutoSize = true }, numMaxKB });
            btnApplyFilter = NewButton(filterRow, "Apply filter", ApplyFilter);

            // Docked controls are laid out from the last added back to the first. So folderRow
            // takes the top edge, filterRow sits below it, the status label takes the bottom, and
            // the tabs fill what is left. Reordering these lines changes the layout.
            Controls.Add(tabs);
            Controls.Add(lblStatus);
            Controls.Add(filterRow);
            Controls.Add(folderRow);
        }

        #region Actions
        private void Browse(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                // A cancelled dialog leaves the typed folder unchanged.
                if (dialog.ShowDialog(this) == DialogResult.OK) { txtFolder.Text = dialog.SelectedPath; }
            }
        }

        private void Analyze(object sender, EventArgs e)
        {
            // Clearing first means lists from an earlier folder never mix with this scan's rows.
            Clear(sender, e);
            // A Stop pressed during an earlier scan would otherwise still be set and end this one
            // early; the tests show a set abort makes a subfolder scan return no files.
            CManager.StopSignal = false;
            // With false as the last argument, an unreadable path such as an empty string gives
            // null rather than an empty list, and that null is the failure case checked next.
            CManager.files = CManager.GetFiles(txtFolder.Text, chkSubfolders.Checked, false);
            if (CManager.files == null)
            {
                CManager.ShowMessage("The folder \"" + txtFolder.Text + "\" can't be read.");
                return;
            }
            CManager.ListFiles(lvFiles, txtFolder.Text, chkSubfolders.Checked, GetFilter());
            CManager.ListBiggest(lvBiggest, (int)numTop.Value);
            CManager.ListExtensions(lvExtensions);
            CManager.ListHiddenFiles(lvHidden);
            CManager.ListDuplicates(lvDuplicates);
            // In the tests, 2048 + 1024 + 10 bytes is 3082 bytes, and 3082 / 1024 = 3.0098, so the
            // label shows "3 files, 3.01 KB".
            lblStatus.Text = CManager.FilesCount + " files, " + CManager.FolderSize.ToString("0.00") + " KB";
        }

        private void ApplyFilter(object sender, EventArgs e)
        {
            // Without a loaded folder there is nothing to filter. RefreshList works on the files
            // already in memory and rescans nothing. The other four tabs keep their unfiltered
            // rows.
            if (CManager.ActiveFolder) { CManager.RefreshList(lvFiles, GetFilter()); }
        }

        private void Clear(object sender, EventArgs e)
        {
            // Files is null after a failed scan, and in that case CManager is not reset.
            if (CManager.files != null) { CManager.ClearAll(); }
            foreach (var lv in new[] { lvFiles, lvBiggest, lvExtensions, lvHidden, lvDuplicates }) { lv.Items.Clear(); }
            lblStatus.Text = "";
        }

        private ListFilter GetFilter()
        {
            var lf = new ListFilter();
            lf.dateFilter = chkDate.Checked;
            lf.startDate = dtFrom.Value;
            lf.endDate = dtTo.Value;
            lf.sizeFilter = chkSize.Checked;
            // The bounds go through float to bytes. For example, 1.5 KB becomes 1536 bytes and 3
            // KB becomes 3072 bytes.
            lf.startSize = (decimal)CManager.KBToBytes((float)numMinKB.Value);
            lf.endSize = (decimal)CManager.KBToBytes((float)numMaxKB.Value);
            return lf;
        }
        #endregion
        #region Layout
        private static DateTimePicker NewDatePicker()
        {
            return new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm", Width = 130 };
        }

        private static ListView NewList(params string[] columns)
        {
            var lv = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };
            // Only the Folder column is widened, because it holds full paths.
            foreach (var c in columns) { lv.Columns.Add(c, c == "Folder" ? 300 : 90); }
            return lv;
        }

        private static void AddTab(TabControl tabs, string title, ListView lv)
        {
            var page = new TabPage(title);
            page.Controls.Add(lv);
            tabs.TabPages.Add(page);
        }

        private static Button NewButton(Control parent, string text, EventHandler click)
        {
            var b = new Button { Text = text, AutoSize = true };
            // The handler is attached before the button is returned. Callers keep the button only
            // when the tests need to click it.
            b.Click += click;
            parent.Controls.Add(b);
            return b;
        }
        #endregion
    }
}
