/*
 * Exercises CManager's static scan and listing functions on a temporary folder of zero-filled
 * files, both directly and through MainForm's buttons. Each test writes files under root, loads
 * them the way the window's Analyze does, and reads the ListView rows back as pipe-joined strings.
 * CManager keeps the loaded files, totals, current filter and abort state in static fields, so
 * each test resets StopSignal and reloads the files before listing anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SimpleDirectoryAnalyzer.Tests
{
    // CManager's state is static: these tests share one class so that xunit runs them one at a time.
    public class CManagerTests : IDisposable
    {
        /// <summary>
        /// Each test gets a new instance, so each test gets its own empty folder with a random
        /// name.
        /// </summary>
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            // The delete is recursive, so folders made with "sub" in the name go too.
            Directory.Delete(root, true);
        }

        string Write(string name, int bytes)
        {
            var path = Path.Combine(root, name);
            // Parent folders are created so names such as sub/a.txt can be written. Every byte is
            // zero, so only the length and the timestamps set by callers tell the files apart.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        // Loads root into a files list the way the window's Analyze does.
        ListView Analyze(bool subfolders)
        {
            CManager.StopSignal = false;
            CManager.files = CManager.GetFiles(root, subfolders, false);
            var lv = new ListView();
            CManager.ListFiles(lv, root, subfolders, new ListFilter());
            return lv;
        }

        static IEnumerable<string> Rows(ListView lv)
        {
            // Each row becomes its column texts joined with "|", for example
            // "a.txt|root|.txt|2.00|0.00".
            return lv.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
        }

        // Filters the loaded files through RefreshList and through ListFiles, which must agree, and gives the names listed.
        string[] FilteredNames(ListFilter lf)
        {
            var refreshed = new ListView();
            CManager.RefreshList(refreshed, lf);
            var listed = new ListView();
            CManager.ListFiles(listed, root, false, lf);
            var names = refreshed.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n).ToArray();
            // Both ways of filtering must keep the same names; only their order may differ.
            Assert.Equal(names, listed.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n));
            return names;
        }

        static void AssertRowsInAnyOrder(ListView lv, params string[] expected)
        {
            // Both sides are sorted, so only the set of rows is compared.
            Assert.Equal(expected.OrderBy(r => r), Rows(lv).OrderBy(r => r));
        }

        /// <summary>
        /// The single .hidden file counts as hidden and also forms its own extension, which gives
        /// two extension groups. The two a.txt files are the duplicates. With the filter at 1536 to
        /// 3072 bytes, only the root a.txt of 2048 bytes stays; its MB column is 2048 / 1048576,
        /// shown as 0.00.
        /// </summary>
        [Fact]
        public void MainWindowAnalyzeFiltersAndClears()
        {
            Write("a.txt", 2048);
            Write(Path.Combine("sub", "a.txt"), 1024);
            Write(".hidden", 10);
            using (var form = new MainForm())
            {
                form.Show();
                form.txtFolder.Text = root;
                form.chkSubfolders.Checked = true;
                form.btnAnalyze.PerformClick();
                Assert.Equal(3, form.lvFiles.Items.Count);
                Assert.Equal(3, form.lvBiggest.Items.Count);
                Assert.Equal(2, form.lvExtensions.Items.Count);
                Assert.Single(form.lvHidden.Items);
                Assert.Equal(2, form.lvDuplicates.Items.Count);
                Assert.Equal("3 files, 3.01 KB", form.lblStatus.Text);

                form.chkSize.Checked = true;
                form.numMinKB.Value = 1.5m;
                form.numMaxKB.Value = 3;
                form.btnApplyFilter.PerformClick();
                AssertRowsInAnyOrder(form.lvFiles, "a.txt|" + root + "|.txt|2.00|0.00");

                form.btnClear.PerformClick();
                Assert.Equal(0, form.lvFiles.Items.Count + form.lvBiggest.Items.Count + form.lvExtensions.Items.Count
                    + form.lvHidden.Items.Count + form.lvDuplicates.Items.Count);
                Assert.Equal("", form.lblStatus.Text);
                Assert.False(CManager.ActiveFolder);
            }
        }

        /// <summary>
        /// Without subfolders only a.txt is counted, and FolderSize is in KB: 2048 bytes gives 2
        /// KB, and adding b.log gives 3 KB. The two GetFiles calls on an empty path show that the
        /// last argument chooses between null and an empty list on failure.
        /// </summary>
        [Fact]
        public void AnalyzeWithAndWithoutSubfolders()
        {
            Write("a.txt", 2048);
            Write(Path.Combine("sub", "b.log"), 1024);
            AssertRowsInAnyOrder(Analyze(false), "a.txt|" + root + "|.txt|2.00|0.00");
            Assert.Equal(1, CManager.FilesCount);
            Assert.Equal(2f, CManager.FolderSize);

            AssertRowsInAnyOrder(Analyze(true), "a.txt|" + root + "|.txt|2.00|0.00",
                "b.log|" + Path.Combine(root, "sub") + "|.log|1.00|0.00");
            Assert.Equal(2, CManager.FilesCount);
            Assert.Equal(3f, CManager.FolderSize);
            Assert.Equal(root, CManager.Folder);

            Assert.Null(CManager.GetFiles("", true, false));
            Assert.Empty(CManager.GetFiles("", true, true));
        }

        /// <summary>
        /// The bounds are exclusive, so small.txt at exactly 100 bytes and big.txt at exactly 5000
        /// bytes both drop out. ListFilterCurrent keeps the very instance last passed in. An empty
        /// ListFilter keeps all three files.
        /// </summary>
        [Fact]
        public void SizeFilterKeepsFilesStrictlyInsideTheRange()
        {
            Write("small.txt", 100);
            Write("mid.txt", 2000);
            Write("big.txt", 5000);
            Analyze(false);
            var lf = new ListFilter { sizeFilter = true, startSize = 100, endSize = 5000 };
            Assert.Equal(new[] { "mid.txt" }, FilteredNames(lf));
            Assert.Same(lf, CManager.ListFilterCurrent);
            Assert.Equal(3, FilteredNames(new ListFilter()).Length);
        }

        /// <summary>
        /// June 2021 lies inside 2021-01-01 to 2022-01-01. Adding a size filter with endSize 1024
        /// and startSize left at 0 removes inside.bin at 5000 bytes and keeps inside.txt at 10
        /// bytes.
        /// </summary>
        [Fact]
        public void DateFilterAloneAndWithASizeRangeKeepsFilesInsideTheRange()
        {
            File.SetLastWriteTime(Write("before.txt", 10), new DateTime(2020, 1, 1));
            File.SetLastWriteTime(Write("inside.txt", 10), new DateTime(2021, 6, 1));
            File.SetLastWriteTime(Write("inside.bin", 5000), new DateTime(2021, 6, 1));
            File.SetLastWriteTime(Write("after.txt", 10), new DateTime(2023, 1, 1));
            Analyze(false);
            var lf = new ListFilter { dateFilter = true, startDate = new DateTime(2021, 1, 1), endDate = new DateTime(2022, 1, 1) };
            Assert.Equal(new[] { "inside.bin", "inside.txt" }, FilteredNames(lf));
            lf.sizeFilter = true;
            lf.endSize = 1024;
            Assert.Equal(new[] { "inside.txt" }, FilteredNames(lf));
        }

        /// <summary>
        /// The folder totals 8192 bytes, so c.bin's share is 4096 / 8192 = 50.00 and b.bin's is
        /// 3072 / 8192 = 37.50. Rows are largest first, and a top of 2 drops a.bin.
        /// </summary>
        [Fact]
        public void BiggestAreOrderedBySizeCutToTopWithTheirShareOfTheFolder()
        {
            Write("a.bin", 1024);
            Write("b.bin", 3072);
            Write("c.bin", 4096);
            Analyze(false);
            var lv = new ListView();
            CManager.ListBiggest(lv, 2);
            Assert.Equal(new[] { "c.bin|" + root + "|.bin|4.00|0.00|50.00", "b.bin|" + root + "|.bin|3.00|0.00|37.50" }, Rows(lv));
        }

        /// <summary>
        /// .TXT and .txt fold into one .txt group. That group has 2 of 3 files, 66.67% of the
        /// count, and 3072 of 4096 bytes, 75.00% of the size. .log, with fewer files and less size,
        /// comes after it.
        /// </summary>
        [Fact]
        public void ExtensionsAreCaseFoldedWithCountsAndShares()
        {
            Write("a.TXT", 1024);
            Write("b.txt", 2048);
            Write("c.log", 1024);
            Analyze(false);
            var lv = new ListView();
            CManager.ListExtensions(lv);
            Assert.Equal(new[] { ".txt|2|66.67|3.00|0.00|75.00", ".log|1|33.33|1.00|0.00|25.00" }, Rows(lv));
        }

        /// <summary>
        /// A leading dot marks a file as hidden. Its 10 bytes show as 10 / 1024 = 0.0098, rounded
        /// to 0.01 KB.
        /// </summary>
        [Fact]
        public void HiddenListsADotFileOnly()
        {
            Write(".secret", 10);
            Write("plain.txt", 10);
            Analyze(false);
            var lv = new ListView();
            CManager.ListHiddenFiles(lv);
            AssertRowsInAnyOrder(lv, ".secret|" + root + "|0.01|0.00");
        }

        /// <summary>
        /// The two same.txt files differ in size, 10 against 2048 bytes, and both are still listed,
        /// so matching is by name. A name seen once is left out.
        /// </summary>
        [Fact]
        public void DuplicatesListSameNameInTwoFoldersAndNotAUniqueName()
        {
            Write("same.txt", 10);
            Write(Path.Combine("sub", "same.txt"), 2048);
            Write("unique.txt", 10);
            Analyze(true);
            var lv = new ListView();
            CManager.ListDuplicates(lv);
            AssertRowsInAnyOrder(lv, "same.txt|" + root + "|0.01|0.00", "same.txt|" + Path.Combine(root, "sub") + "|2.00|0.00");
        }

        /// <summary>
        /// An abort set before the scan gives an empty list rather than null. Analyze then clears
        /// the abort before scanning again. ClearAll leaves an empty list, not null, a new filter
        /// instance and the abort cleared.
        /// </summary>
        [Fact]
        public void AbortStopsASubfolderScanAndClearAllResetsTheState()
        {
            Write(Path.Combine("sub", "a.txt"), 10);
            CManager.Abort();
            Assert.Empty(CManager.GetFiles(root, true, false));

            Analyze(true);
            Assert.Equal(1, CManager.FilesCount);
            var filter = CManager.ListFilterCurrent;
            CManager.Abort();
            CManager.ClearAll();
            Assert.Empty(CManager.files);
            Assert.False(CManager.ActiveFolder);
            Assert.Equal("", CManager.Folder);
            Assert.Equal(0, CManager.FilesCount);
            Assert.Equal(0f, CManager.FolderSize);
            Assert.NotSame(filter, CManager.ListFilterCurrent);
            Assert.False(CManager.StopSignal);
        }

        /// <summary>
        /// Each step between Bytes, KB and MB multiplies or divides by 1024, so two steps use
        /// 1048576. Converting to the same unit returns the value unchanged.
        /// </summary>
        [Fact]
        public void GetSizeConvertsBetweenBytesKBAndMB()
        {
            Assert.Equal(5f, CManager.GetSize(5, SizeUnit.Bytes, SizeUnit.Bytes));
            Assert.Equal(2f, CManager.GetSize(2048, SizeUnit.Bytes, SizeUnit.KB));
            Assert.Equal(2f, CManager.GetSize(2097152, SizeUnit.Bytes, SizeUnit.MB));
            Assert.Equal(2048f, CManager.GetSize(2, SizeUnit.KB, SizeUnit.Bytes));
            Assert.Equal(5f, CManager.GetSize(5, SizeUnit.KB, SizeUnit.KB));
            Assert.Equal(2f, CManager.GetSize(2048, SizeUnit.KB, SizeUnit.MB));
            Assert.Equal(2097152f, CManager.GetSize(2, SizeUnit.MB, SizeUnit.Bytes));
            Assert.Equal(2048f, CManager.GetSize(2, SizeUnit.MB, SizeUnit.KB));
            Assert.Equal(5f, CManager.GetSize(5, SizeUnit.MB, SizeUnit.MB));
        }
    }
}
