/*
 * Keeps a sortable list of queued files and folders, one row each, with a dictionary keyed by path
 * so later status calls can find the row. Adding a path writes a file count and size text into
 * column 1 and attaches a 0 to 100 progress bar to column 4. The status methods then rewrite
 * columns 2 and 3, the bar and the row colours, finding the row through that dictionary. Column
 * sorts go through ColumnSort to a numeric, progress or text sort on the same column index.
 */
namespace Embedded
{
    using GlacialComponents.Controls;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    internal class FileListControl : GlacialComponents.Controls.GlacialList
    {
        /// <summary>
        /// Compiled once and shared by all instances; it matches digits with an optional point and
        /// fraction, and takes no sign.
        /// </summary>
        private static readonly Regex numberPattern = new Regex(@"\d+\.?\d*", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Holds one row for each path passed to AddPath; adding the same path again overwrites its
        /// entry here while both rows stay in the list.
        /// </summary>
        private Dictionary<string, GlacialComponents.Controls.GLItem> itemsByPath = new Dictionary<string, GlacialComponents.Controls.GLItem>();

        public FileListControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns the Tag of each selected row, which AddPath sets to the path as given; a row
        /// whose Tag isn't a string yields null.
        /// </summary>
        public string[] SelectedPaths
        {
            get
            {
                string[] paths = new string[base.SelectedItems.Count];
                for (int i = 0; i < base.SelectedItems.Count; i++)
                {
                    paths[i] = base.SelectedItems[i].Tag as string;
                }
                return paths;
            }
        }

        public void AddPath(string path)
        {
            // File.GetAttributes throws for a path that doesn't exist, before the folder or file
            // branch is chosen.
            if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                string[] extensions = c8c201adeb26995122f40101737e8995c.c101172eda81d68551db7d37f800d14b8;
                // Only the first extension in the list is used; "*" plus that extension is
                // searched in the folder and all its subfolders.
                string str = extensions[0];
                string[] strArray2 = Directory.GetFiles(path, @"*" + str, SearchOption.AllDirectories);
                GLItem item = new GLItem(this) {
                    Text = path
                };
                // An empty folder still gets a row, but its count and size cell is left unset.
                if (strArray2.Length >= 1)
                {
                    int num = 0;
                    long bytes = 0L;
                    for (int i = 0; i < strArray2.Length; i++)
                    {
                        // A file that can't be read is skipped and not counted; the size text is
                        // rewritten after each counted file, so it ends on the total.
                        try
                        {
                            FileInfo fileInfo = new FileInfo(strArray2[i]);
                            num++;
                            bytes += fileInfo.Length;
                            // The thresholds are binary: over 1 GiB shows GB, over 1 MiB shows MB,
                            // else KB, rounded to two places; e.g. 3,670,016 bytes is over
                            // 1,048,576 and shows 3.5 MB.
                            if (bytes > 0x40000000L)
                            {
                                item.SubItems[1].Text = num + " files, " + Math.Round((double) bytes / 0x40000000, 2) + " GB";
                            }
                            else if (bytes > 0x100000L)
                            {
                                item.SubItems[1].Text = num + " files, " + Math.Round((double) bytes / 0x100000, 2) + " MB";
                            }
                            else
                            {
                                item.SubItems[1].Text = num + " files, " + Math.Round((double) bytes / 1024, 2) + " KB";
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // The Tag keeps the full path, which is what SelectedPaths returns.
                item.Tag = path;
                ProgressBar bar = new ProgressBar {
                    Minimum = 0,
                    Maximum = 100,
                    Step = 1,
                    Name = string.Format("pb_{0}", path)
                };
                // Column 4 holds the bar; the status methods and the progress sort cast it back to
                // ProgressBar, so they rely on each row having one.
                item.SubItems[4].Control = bar;
                base.Items.Add(item);
                this.itemsByPath[path] = item;
                base.Invalidate();
            }
            else
            {
                FileInfo info2 = new FileInfo(path);
                if (info2.Exists)
                {
                    GLItem item3 = new GLItem(this) {
                        Text = info2.Name
                    };
                    // Same thresholds as for folders, with the count fixed at one.
                    if (info2.Length > 0x40000000L)
                    {
                        item3.SubItems[1].Text = "1 files, " + Math.Round((double) info2.Length / 0x40000000, 2) + " GB";
                    }
                    else if (info2.Length > 0x100000L)
                    {
                        item3.SubItems[1].Text = "1 files, " + Math.Round((double) info2.Length / 0x100000, 2) + " MB";
                    }
                    else
                    {
                        item3.SubItems[1].Text = "1 files, " + Math.Round((double) info2.Length / 1024, 2) + " KB";
                    }
                    // The row shows only the file name, but the Tag and the dictionary key use the
                    // full path as given.
                    item3.Tag = path;
                    ProgressBar bar = new ProgressBar {
                        Minimum = 0,
                        Maximum = 100,
                        Step = 1,
                        Name = string.Format("pb_{0}", info2.Name)
                    };
                    item3.SubItems[4].Control = bar;
                    base.Items.Add(item3);
                    this.itemsByPath[path] = item3;
                    base.Invalidate();
                }
            }
        }

        /// <summary>
        /// Clears the byte and status cells, restores black on white and empties the bar; an
        /// unknown path only repaints.
        /// </summary>
        internal void ResetItem(string path)
        {
            if (this.itemsByPath.ContainsKey(path))
            {
                GLItem item = this.itemsByPath[path];
                item.SubItems[2].Text = "";
                item.SubItems[3].Text = "";
                item.ForeColor = Color.Black;
                item.BackColor = Color.White;
                ((ProgressBar) item.SubItems[4].Control).Value = 0;
            }
            base.Invalidate();
        }

        /// <summary>
        /// nColumn is taken as the column index: columns 1 to 3 sort by their first number, 4 by
        /// bar value, and 0 or any other index by cell text.
        /// </summary>
        protected override void ColumnSort(GlacialComponents.Controls.GLColumn column, int nColumn)
        {
            SortColumn c = (SortColumn) nColumn;
            switch (c)
            {
                case SortColumn.FileCount:
                case SortColumn.Done:
                case SortColumn.Status:
                    this.SortNumeric(c, column.SortState);
                    return;

                case SortColumn.Progress:
                    this.SortByProgress(c, column.SortState);
                    return;
            }
            this.SortByText(c, column.SortState);
        }

        /// <summary>
        /// Same as ResetItem but with red text, so a failed row stays marked until it is reset.
        /// </summary>
        internal void MarkItemFailed(string path)
        {
            if (this.itemsByPath.ContainsKey(path))
            {
                GLItem item = this.itemsByPath[path];
                item.SubItems[2].Text = "";
                item.SubItems[3].Text = "";
                item.ForeColor = Color.Red;
                item.BackColor = Color.White;
                ((ProgressBar) item.SubItems[4].Control).Value = 0;
            }
            base.Invalidate();
        }

        /// <summary>
        /// Column 2 gets done in kilobytes and column 3 gets done as a percent of total, both to two
        /// places; e.g. done 2048 and total 4096 give "2.00 kb" and "50.00 %".
        /// </summary>
        public void UpdateItemProgress(string path, long done, long total)
        {
            if (this.itemsByPath.ContainsKey(path))
            {
                GLItem item = this.itemsByPath[path];
                item.SubItems[2].Text = String.Format("{0:0.00} kb", (double) done / 1024);
                item.SubItems[3].Text = String.Format("{0:0.00} %", (double) (done * 100) / total);
                // Red text flags done beyond total or done of zero; the bar is set full in both
                // cases.
                if ((done > total) || (done == 0L))
                {
                    item.ForeColor = Color.Red;
                }
                else
                {
                    item.ForeColor = Color.Black;
                }
                item.BackColor = Color.White;
                ((ProgressBar) item.SubItems[4].Control).Value = 100;
            }
            base.Invalidate();
        }

        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Empties both the rows and the path lookup, so no later call finds a stale row.
        /// </summary>
        internal void ClearItems()
        {
            base.Items.Clear();
            this.itemsByPath.Clear();
            base.Invalidate();
        }

        /// <summary>
        /// An unknown path changes nothing but still repaints.
        /// </summary>
        public void RemovePath(string path)
        {
            if (this.itemsByPath.ContainsKey(path))
            {
                GLItem oldItem = this.itemsByPath[path];
                base.Items.Remove(oldItem);
                this.itemsByPath.Remove(path);
            }
            base.Invalidate();
        }

        /// <summary>
        /// Walks every row and resets its text colour; for rows with more than two cells it also
        /// clears the byte, status and bar cells. The background is left as it is, so highlights
        /// stay, and no repaint is requested.
        /// </summary>
        public void ResetItemStyles()
        {
            foreach (GLItem item2 in base.Items)
            {
                item2.ForeColor = Color.Black;
                if (item2.SubItems.Count > 2)
                {
                    item2.SubItems[2].Text = "";
                    item2.SubItems[3].Text = "";
                    ((ProgressBar) item2.SubItems[4].Control).Value = 0;
                }
            }
        }

        private void SortNumeric(SortColumn column, SortDirections direction)
        {
            base.Items.SortBy<double>(delegate (GLItem sortItem) {
                string text = sortItem.SubItems[(int) column].Text;
                if (string.IsNullOrEmpty(text) || !numberPattern.IsMatch(text))
                {
                    // Empty cells and cells with no digits, such as a status text, sort as zero.
                    return 0.0;
                }
                // Only the first number counts, so "12 files, 3.5 MB" sorts as 12.
                return double.Parse(numberPattern.Match(text).Value);
            }, direction);
        }

        private void SortByProgress(SortColumn column, SortDirections direction)
        {
            // Sorts by the bar's current value, from 0 to 100.
            base.Items.SortBy<int>(sortItem => ((ProgressBar) sortItem.SubItems[(int) column].Control).Value, direction);
        }

        private void SortByText(SortColumn column, SortDirections direction)
        {
            // Folder rows show a full path and file rows only a name, so the text order mixes the
            // two by whatever text is shown.
            base.Items.SortBy<string>(sortItem => sortItem.SubItems[(int) column].Text, direction);
        }

        /// <summary>
        /// The light blue background is cleared to white by ResetItem and MarkItemFailed but kept
        /// by ResetItemStyles.
        /// </summary>
        public void HighlightItem(string path)
        {
            if (this.itemsByPath.ContainsKey(path))
            {
                this.itemsByPath[path].BackColor = Color.LightBlue;
            }
            base.Invalidate();
        }

        public void SetItemProgress(string path, int percent, string status)
        {
            if (this.itemsByPath.ContainsKey(path))
            {
                GLItem item = this.itemsByPath[path];
                // A failure while writing the status text is ignored, so the bar is still updated.
                try
                {
                    item.SubItems[3].Text = status;
                }
                catch
                {
                }
                ProgressBar bar = (ProgressBar) item.SubItems[4].Control;
                // Clamps percent to the bar range, because a ProgressBar throws for a Value
                // outside Minimum to Maximum; e.g. 150 becomes 100 and -5 becomes 0. No repaint is
                // requested here.
                bar.Value = Math.Max(0, Math.Min(100, percent));
            }
        }

        /// <summary>
        /// The values are the column indexes that ColumnSort casts nColumn to.
        /// </summary>
        private enum SortColumn
        {
            Name = 0,
            FileCount = 1,
            Done = 2,
            Status = 3,
            Progress = 4
        }
    }
}
