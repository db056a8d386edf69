/*
 * Scans a folder into a shared static list of FileInfo objects and renders views of that list into
 * WinForms ListView controls: filtered file lists, the largest files, per-extension totals, hidden
 * files and files that share a name. GetFiles builds the list, recursing through GetFilesSubDirs
 * when asked, and that list has to end up in files before any list method runs, since each of them
 * reads files directly. ListFiles then records the folder, file count, total size in KB and filter
 * in static fields that ListBiggest and RefreshList rely on. Abort and ClearAll coordinate a
 * running scan and a reset through StopSignal and the other shared fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SimpleDirectoryAnalyzer
{
    class CManager
    {
        #region Public Variables
        /// <summary>
        /// Set to true once ListFiles or RefreshList has filled a view, and set back to false by
        /// ClearAll.
        /// </summary>
        public static bool ActiveFolder = false;
        public static string Folder = "";
        public static int FilesCount = 0;
        /// <summary>
        /// Total size of all loaded files in KB, set by ListFiles through GetTotalSize; ListBiggest
        /// divides each file's KB size by it for the percentage column, and a value of zero skips
        /// that division.
        /// </summary>
        public static float FolderSize = 0;
        /// <summary>
        /// Last filter applied by ListFiles or RefreshList; ClearAll replaces it with a fresh
        /// ListFilter.
        /// </summary>
        public static ListFilter ListFilterCurrent = new ListFilter();
        /// <summary>
        /// Shared scan result read by every list method and by GetTotalSize; it must be non-null
        /// before any of them, or ClearAll, is called.
        /// </summary>
        public static List<FileInfo> files;
        public static BackgroundWorker bworker = null;
        public static SizeUnit SizeUnitInUse = SizeUnit.KB;
        public static bool OperationInProgress = false;
        /// <summary>
        /// Set by Abort and checked at the start of each GetFilesSubDirs call, so a recursive scan
        /// stops descending once it is true; ClearAll is what resets it.
        /// </summary>
        public static bool StopSignal = false;
        #endregion
        #region Lists
        /// <summary>
        /// Shows up to top files sorted by byte length, largest first; Take yields fewer rows when
        /// files has fewer entries. The columns are name, directory, extension, KB, MB and share of
        /// FolderSize.
        /// </summary>
        public static void ListBiggest(ListView LW, int top)
        {
            var Biggest = files.OrderByDescending(file => file.Length).Take(top);
            // Hiding the control and suspending layout while rows are rebuilt, then adding them
            // all in one AddRange call, keeps the control from repainting after each item.
            LW.SuspendLayout();
            LW.Visible = false;
            LW.Items.Clear();
            var lviList = new List<ListViewItem>();
            foreach (var f in Biggest)
            {
                var lvi = new ListViewItem();
                lvi.Text = f.Name;
                lvi.SubItems.Add(f.DirectoryName);
                lvi.SubItems.Add(f.Extension);
                float x = f.Length;
                x = GetSize(x, SizeUnit.Bytes, SizeUnitInUse);
                var item = new ListViewItem.ListViewSubItem();
                item.Text = x.ToString("#0.000");
                var fs = new FileSizes();
                fs.KBSize = GetSize(f.Length, SizeUnit.Bytes, SizeUnit.KB);
                fs.MBSize = GetSize(f.Length, SizeUnit.Bytes, SizeUnit.MB);
                item.Tag = fs;
                lvi.SubItems.Add(fs.KBSize.ToString("0.00"));
                lvi.SubItems.Add(fs.MBSize.ToString("0.00"));

                float prc = 0;
                if (FolderSize > 0)
                { 
                    // Both values are in KB, so the ratio is a plain share: a 512 KB file in a
                    // 2048 KB folder gives 25.00. While FolderSize is still 0, before ListFiles
                    // has run, the column shows 0.00.
                    prc = (fs.KBSize / FolderSize) * 100; 
                }
                lvi.SubItems.Add(prc.ToString("0.00"));
                
                lviList.Add(lvi);
            }
            if (lviList.Count > 0)
            {
                LW.Items.AddRange(lviList.ToArray());
            }
            LW.Visible = true;
            LW.ResumeLayout();
        }

        /// <summary>
        /// Rebuilds the list from files under a new filter and stores that filter as current,
        /// leaving FolderSize and FilesCount unchanged. Its rows have no percentage column, unlike
        /// those of ListBiggest.
        /// </summary>
        public static void RefreshList(ListView LW, ListFilter lf)
        {
            IEnumerable<FileInfo> where = null;
            LW.SuspendLayout();
            LW.Visible = false;
            // Every filter uses strict comparisons, so both bounds are excluded: with startSize
            // 100 and endSize 200, files of exactly 100 or 200 bytes are dropped, and files whose
            // LastWriteTime equals startDate or endDate are dropped the same way. With neither
            // filter set, every file passes.
            if (lf.dateFilter && !lf.sizeFilter)
            {
                where = from file in files 
                        where file.LastWriteTime < lf.endDate && file.LastWriteTime > lf.startDate 
                        select file;
            }
            else if (lf.sizeFilter && !lf.dateFilter)
            {
                where = from file in files 
                        where (file.Length < lf.endSize && 
                        file.Length > lf.startSize) 
                        select file;
            }
            else if (lf.sizeFilter && lf.dateFilter)
            {
                where = from file in files 
                        where (file.Length < lf.endSize && 
                        file.Length > lf.startSize && 
                        file.LastWriteTime < lf.endDate && 
                        file.LastWriteTime > lf.startDate) 
                        select file;
            }
            else
            {
                where = from file in files select file;
            }
            // The query is deferred, so the filter is evaluated against files as it stands while
            // this loop runs.
            LW.Items.Clear();
            foreach (var f in where)
            {
                var lvi = new ListViewItem();
                lvi.Text = f.Name;
                lvi.SubItems.Add(f.DirectoryName);
                lvi.SubItems.Add(f.Extension);

                float x = f.Length;
                x = GetSize(x, SizeUnit.Bytes, SizeUnitInUse);
                var item = new ListViewItem.ListViewSubItem();
                item.Text = x.ToString("#0.000");
                var fs = new FileSizes();
                fs.KBSize = GetSize(f.Length, SizeUnit.Bytes, SizeUnit.KB);
                fs.MBSize = GetSize(f.Length, SizeUnit.Bytes, SizeUnit.MB);
                lvi.SubItems.Add(fs.KBSize.ToString("0.00"));
                lvi.SubItems.Add(fs.MBSize.ToString("0.00"));

                LW.Items.Add(lvi);
            }
            ActiveFolder = true;
            ListFilterCurrent = lf;
            LW.Visible = true;
            LW.ResumeLayout();
        }

        /// <summary>
        /// Filters the files list that is already loaded, reading nothing from disk, and then
        /// records Folder, FilesCount, FolderSize and the filter. OperationInProgress is true only
        /// while this method runs.
        /// </summary>
        public static void ListFiles(ListView LW, string Folder, bool subfolders, ListFilter lf)
        {
            OperationInProgress = true;
            LW.SuspendLayout();
            LW.Visible = false;
            IEnumerable<FileInfo> where = null;
            
            if (lf.dateFilter && !lf.sizeFilter)
            {
                where = from file in files
                        where file.LastWriteTime < lf.endDate && file.LastWriteTime > lf.startDate
                        select file;
            }
            else if (lf.sizeFilter && !lf.dateFilter)
            {
                where = from file in files
                        where (file.Length < lf.endSize &&
                        file.Length > lf.startSize)
                        select file;
            }
            else if (lf.sizeFilter && lf.dateFilter)
            {
                where = from file in files
                        where (file.Length < lf.endSize &&
                        file.Length > lf.startSize &&
                        file.LastWriteTime < lf.endDate &&
                        file.LastWriteTime > lf.startDate)
                        select file;
            }
            else
            {
                where = from file in files select file;
            }
            LW.Items.Clear();
            var lviList = new List<ListViewItem>();
            foreach (FileInfo f in where)
            {
                var lvi = new ListViewItem();
                lvi.Text = f.Name;
                lvi.SubItems.Add(f.DirectoryName);
                lvi.SubItems.Add(f.Extension);
                float x = f.Length;
                x = GetSize(x, SizeUnit.Bytes, SizeUnitInUse);
                var item = new ListViewItem.ListViewSubItem();
                item.Text = x.ToString("#0.000");
                var fs = new FileSizes();
                fs.KBSize = GetSize(f.Length, SizeUnit.Bytes, SizeUnit.KB);
                fs.MBSize = GetSize(f.Length, SizeUnit.Bytes, SizeUnit.MB) ;
                item.Tag = fs;
                lvi.SubItems.Add(fs.KBSize.ToString("0.00"));
                lvi.SubItems.Add(fs.MBSize.ToString("0.00"));
                lviList.Add(lvi);
            }
            if (lviList.Count > 0)
            {
                LW.Items.AddRange(lviList.ToArray());
            }
            CManager.Folder = Folder;
            ActiveFolder = true;
            // Counts every loaded file, not only the ones that passed the filter.
            FilesCount = files.Count;
            // Taken from the whole list rather than the filtered rows, so the percentages in
            // ListBiggest stay relative to everything that was scanned.
            FolderSize  = GetTotalSize();
            ListFilterCurrent = lf;
            LW.Visible = true;
            LW.ResumeLayout();
            OperationInProgress = false;
        }

        /// <summary>
        /// Returns every shared field to its starting value.
        /// </summary>
        public static void ClearAll()
        {
            // Empties files in place instead of replacing it, so code holding the same list object
            // sees it emptied.
            files.RemoveAll(f => true);
            ActiveFolder = false;
            Folder = "";
            FilesCount = 0;
            FolderSize = 0;
            ListFilterCurrent = new ListFilter();
            OperationInProgress = false;
            StopSignal = false;
        }
        #endregion
        #region Util
        /// <summary>
        /// Sums byte lengths as a float and divides by 1024, returning KB: files of 1024 and 3072
        /// bytes give 4.
        /// </summary>
        private static float GetTotalSize()
        {
            var t = 0.0f;
            for(int i=0; i<files.Count; i++)
            {
                t += files[i].Length;
            }
            t = t / 1024;
            return t;
        }
        
        /// <summary>
        /// Collects files depth-first, first those directly in Folder and then those in each
        /// subdirectory in turn, appending them all to aList.
        /// </summary>
        private static void GetFilesSubDirs(string Folder, List<FileInfo> aList)
        {
            // Pumping pending window messages here keeps the UI responsive during a long scan and
            // lets StopSignal change between directories.
            Application.DoEvents();
            if (StopSignal) { return; };
            DirectoryInfo d = new DirectoryInfo(Folder);
            if (d == null) { return; }
            try
            {
                FileInfo[] files = d.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    aList.Add(file);
                }
            }
            catch (Exception)
            {
                // A directory whose files cannot be read returns early, so none of its
                // subdirectories are visited, while files already added to aList are kept.
                return;
            }

            // This call sits outside the try, so a failure here propagates up the recursion to the
            // catch in GetFiles.
            var dirs = d.GetDirectories();
            if (dirs.Count() == 0)  { return; }
            foreach (DirectoryInfo dir in dirs)
            {
                GetFilesSubDirs(dir.FullName, aList);
            }
        }

        /// <summary>
        /// Returns the files of Folder, recursing when subfolders is true. On any exception,
        /// including one thrown inside the recursion, partial results are dropped and the caller
        /// gets an empty list if resumeOnError is true, otherwise null.
        /// </summary>
        public static List<FileInfo> GetFiles(string Folder, bool subfolders, bool resumeOnError)
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(Folder);
                if (d == null) { return null; };
                var afiles = new List<FileInfo>();
                if (subfolders)
                {
                    GetFilesSubDirs(Folder, afiles);
                    return afiles;
                }
                else
                {
                    return new List<FileInfo>(d.GetFiles("*.*", SearchOption.TopDirectoryOnly));
                }
            }
            catch (Exception)
            {
                if (resumeOnError) return new List<FileInfo>();
                return null;
            }
        }

        /// <summary>
        /// Groups files by lower-cased extension, so .TXT and .txt share a row, and orders the
        /// groups by total bytes, largest first. Files without an extension fall into a group whose
        /// key is empty.
        /// </summary>
        public static void ListExtensions(ListView LW)
        {
            LW.SuspendLayout();
            LW.Visible = false;
            LW.Items.Clear();

            int totalFiles = files.Count;
            float totalSize = files.Sum(x => x.Length);
            
            var ExGroups = (from file in files
                            group file by file.Extension.ToLower() into f
                            orderby f.Sum(x => x.Length) descending
                            select new { Extension = f.Key, Count = f.Count() , Size = f.Sum(x => x.Length)}).ToList();
            var lviList = new List<ListViewItem>();
            foreach (var g in ExGroups)
            {
                var lvi = new ListViewItem();
                lvi.Text = g.Extension;
                var cnt = g.Count;
                lvi.SubItems.Add(cnt.ToString());
                // The cast to decimal avoids integer division: 3 of 12 files gives 25.00. When
                // files is empty there are no groups, so this division is never reached.
                var prc = ((decimal)cnt / totalFiles);
                prc = prc * 100;
                lvi.SubItems.Add(prc.ToString("0.00"));
                lviList.Add(lvi);
                var kbs = GetSize(g.Size, SizeUnit.Bytes, SizeUnit.KB);
                var mbs = GetSize(g.Size, SizeUnit.Bytes, SizeUnit.MB);
                // Share of the total bytes of all files; both operands are in bytes, so the units
                // cancel.
                var spercent = (g.Size / totalSize) * 100;
                lvi.SubItems.Add(kbs.ToString("0.00"));
                lvi.SubItems.Add(mbs.ToString("0.00"));
                lvi.SubItems.Add(spercent.ToString("0.00"));
            }
            if (lviList.Count > 0)
            {
                LW.Items.AddRange(lviList.ToArray());
            }
            LW.Visible = true;
            LW.ResumeLayout();
        }

        /// <summary>
        /// Lists the files whose attributes include the Hidden flag, tested with a bitwise AND.
        /// </summary>
        public static void ListHiddenFiles(ListView LW)
        {
            LW.SuspendLayout();
            LW.Visible = false;
            LW.Items.Clear();
            var hiddenFiles = from file in files where (file.Attributes & FileAttributes.Hidden) > 0 select file;
            var lviList = new List<ListViewItem>();
            foreach (var f in hiddenFiles)
            {
                var lvi = new ListViewItem();
                lvi.Text = f.Name;
                lvi.SubItems.Add(f.Directory.FullName);
                float x = f.Length;
                x = GetSize(x, SizeUnit.Bytes, SizeUnitInUse);
                var item = new ListViewItem.ListViewSubItem();
                item.Text = x.ToString("#0.000");
                var fs = new FileSizes();
                fs.KBSize = GetSize(f.Length, SizeUnit.Bytes, SizeUnit.KB);
                fs.MBSize = GetSize(f.Length, SizeUnit.Bytes, SizeUnit.MB);
                item.Tag = fs;
                lvi.SubItems.Add(fs.KBSize.ToString("0.00"));
                lvi.SubItems.Add(fs.MBSize.ToString("0.00"));
                lviList.Add(lvi);
            }
            if (lviList.Count > 0)
            {
                LW.Items.AddRange(lviList.ToArray());
            }
            LW.Visible = true;
            LW.ResumeLayout();
        }

        /// <summary>
        /// Groups files by name alone, using the default case-sensitive string comparison, and adds
        /// one row for each file whose name occurs more than once; contents and sizes are not
        /// compared. Rows from the same name group end up next to each other.
        /// </summary>
        public static void ListDuplicates(ListView LW)
        {
            LW.SuspendLayout();
            LW.Visible = false;
            LW.Items.Clear();
            var dupsEnum = from file in files group file by file.Name into f select new { FileName = f.Key, Files = f, Count = f.Count() };
            var dups = from dupFile in dupsEnum where dupFile.Count > 1 select dupFile;
            var lviList = new List<ListViewItem>();
            foreach (var d in dups)
            {
                foreach (var f in d.Files)
                {
                    var lvi = new ListViewItem(d.FileName);
                    lvi.SubItems.Add(f.Directory.FullName);
                    float x = f.Length;
                    x = GetSize(x, SizeUnit.Bytes, SizeUnitInUse);
                    var item = new ListViewItem.ListViewSubItem();
                    item.Text = x.ToString("#0.000");
                    var fs = new FileSizes();
                    fs.KBSize = GetSize(f.Length, SizeUnit.Bytes, SizeUnit.KB);
                    fs.MBSize = GetSize(f.Length, SizeUnit.Bytes, SizeUnit.MB);
                    item.Tag = fs;
                    lvi.SubItems.Add(fs.KBSize.ToString("0.00"));
                    lvi.SubItems.Add(fs.MBSize.ToString("0.00"));
                    lviList.Add(lvi);
                }
            }
            if (lviList.Count > 0)
            {
                LW.Items.AddRange(lviList.ToArray());
            }
            LW.Visible = true;
            LW.ResumeLayout();
        }
        #endregion
        #region Size
        /// <summary>
        /// Uses binary units, 1 KB being 1024 bytes, the same factor GetSize uses.
        /// </summary>
        public static float BytesToKB(float bytes)
        {
            return bytes / 1024;
        }

        public static float KBToBytes(float KB)
        {
            return KB * 1024;
        }

        public static void ShowMessage(string Text)
        {
            MessageBox.Show(Text, "Simple Directory Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Only raises the flag; a scan in progress stops the next time GetFilesSubDirs is entered.
        /// </summary>
        public static void Abort()
        {
            CManager.StopSignal = true;
        }

        /// <summary>
        /// Converts between Bytes, KB and MB with factors of 1024: 3145728 bytes to MB is 3145728 /
        /// 1024 / 1024 = 3. Any pair of units not handled below leaves the result at 0.
        /// </summary>
        public static float GetSize(float x, SizeUnit Input, SizeUnit Output)
        {
            float size = 0;
            
            if (Input == SizeUnit.Bytes)
            {
                switch (Output)
                {
                    case SizeUnit.Bytes:
                        size = x;
                        break;
                    case SizeUnit.KB:
                        size = x / 1024;
                        break;
                    case SizeUnit.MB:
                        size = x / 1024;
                        size = size / 1024;
                        break;
                }
            }

            if (Input == SizeUnit.KB)
            {
                switch (Output)
                {
                    case SizeUnit.Bytes:
                        size = x * 1024;
                        break;
                    case SizeUnit.KB:
                        size = x;
                        break;
                    case SizeUnit.MB:
                        size = x / 1024;
                        break;
                }
            }
            if (Input == SizeUnit.MB)
            {
                switch (Output)
                {
                    case SizeUnit.Bytes:
                        size = x * 1024;
                        size *= 1024;
                        break;
                    case SizeUnit.KB:
                        size = x * 1024;
                        break;
                    case SizeUnit.MB:
                        size = x;
                        break;
                }
            }
            return size;
        }
        #endregion
    }
}
