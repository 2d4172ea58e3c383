/*
 * One test for each thing FileListControl does, used as a host uses it (five columns), on files and
 * folders made in a temporary folder, then the branches those rest on.
 */
namespace Tests
{
    using Embedded;
    using GlacialComponents.Controls;
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    public class FileListControlTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh instance, so each test has its own randomly named folder under
        /// the temp path, created when the instance is built and removed with all its contents in
        /// Dispose.
        /// </summary>
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly FileListControl list = new FileListControl();

        public FileListControlTests()
        {
            // The invariant culture makes the expected texts such as "3.5 MB" and "2.00 kb" use a
            // dot as the decimal separator whatever the machine's culture is.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Five columns of width 100 match the host's layout. They give every row five
            // sub-items, so index 4 in Bar exists. Click relies on the width of 100 to find a
            // column from x.
            for (int c = 0; c < 5; c++)
            {
                list.Columns.Add(new GLColumn { Width = 100 });
            }
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string MakeFile(string name, int bytes)
        {
            string path = Path.Combine(root, name);
            // Creates any missing parent folders, so nested names such as "dir/sub/b" work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        private string MakeFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(root, name)).FullName;
        }

        private void Click(int column, int row)
        {
            // OnMouseDown is protected, so reflection reaches it through Control. The virtual call
            // then runs the list's override. The point lies 5 pixels inside the cell: column 2
            // gives x = 205, and row 1 gives y = 49, which the list turns back into 49 / 22 - 1 =
            // 1. Row -1 gives y = 5, which is the header.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, column * 100 + 5, (row + 1) * 22 + 5, 0) });
        }

        private string[] Column(int column)
        {
            return list.Items.Select(item => item.SubItems[column].Text).ToArray();
        }

        private ProgressBar Bar(int row)
        {
            // The fifth column's cell hosts a ProgressBar, so the cast and the Value checks depend
            // on AddPath putting one there.
            return (ProgressBar) list.Items[row].SubItems[4].Control;
        }

        [Fact]
        public void ExampleOpensAWindowWithTheFiveColumnsAndARowPerPath()
        {
            string file = MakeFile("a", 1);
            FileListControl shown = null;
            EventHandler idle = null;
            // The handler runs once the message loop inside Main has started. It unhooks itself
            // first so it runs only once, then keeps the list and closes the form, which ends
            // Application.Run so that Invoke returns.
            idle = (sender, e) =>
            {
                Application.Idle -= idle;
                shown = (FileListControl) Application.OpenForms[0].Controls[0];
                Application.OpenForms[0].Close();
            };
            Application.Idle += idle;
            // Main is private and static, hence the NonPublic and Static flags. It gets a file and
            // the temp folder as its paths.
            Assembly.Load("Example").GetType("Example.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new[] { file, root } });
            Assert.Equal(5, shown.Columns.Count);
            // The file's row shows only its name, while the folder's row shows its full path.
            Assert.Equal(new[] { "a", root }, shown.Items.Select(item => item.Text));
        }

        [Theory]
        [InlineData(1024, "2 files, 2 KB")]
        [InlineData(0x1C0000, "2 files, 3.5 MB")]
        public void AddFolderCountsAndSizesItsFilesAndSubfolders(int bytes, string expected)
        {
            // The second file lies in a subfolder, so both expected texts count two files. That
            // shows the folder is walked recursively. 1024 bytes each makes 2048 bytes, shown as 2
            // KB. 0x1C0000 is 1835008 bytes each, which makes 3670016 bytes, and that is 3.5 times
            // 1048576, shown as 3.5 MB.
            MakeFile("dir/a.txt", bytes);
            MakeFile("dir/sub/b", bytes);
            string folder = MakeFolder("dir");
            list.AddPath(folder);
            Assert.Equal(new[] { folder }, Column(0));
            Assert.Equal(expected, list.Items[0].SubItems[1].Text);
            Assert.Equal(folder, list.Items[0].Tag);
            Assert.Equal(0, Bar(0).Value);
        }

        [Fact]
        public void AddPathGivesAnEmptyFolderAnEmptyCountAndThrowsForAMissingPath()
        {
            list.AddPath(MakeFolder("empty"));
            Assert.Equal("", list.Items[0].SubItems[1].Text);
            // ThrowsAny accepts any IOException subtype. The count check after it shows that the
            // failed call adds no row.
            Assert.ThrowsAny<IOException>(() => list.AddPath(Path.Combine(root, "missing")));
            Assert.Equal(1, list.Items.Count);
        }

        [Fact]
        public void AddFileShowsItsNameSizeAndKeepsTheFullPath()
        {
            string file = MakeFile("a.txt", 2048);
            list.AddPath(file);
            Assert.Equal(new[] { "a.txt" }, Column(0));
            Assert.Equal("1 files, 2 KB", list.Items[0].SubItems[1].Text);
            Assert.Equal(file, list.Items[0].Tag);
            Assert.NotNull(Bar(0));
        }

        [Fact]
        public void ClickedRowsAreTheSelectedPaths()
        {
            string a = MakeFile("a", 1), b = MakeFile("b", 1);
            list.AddPath(a);
            list.AddPath(b);
            // A click without Ctrl selects only the clicked row. The second click therefore drops
            // b and leaves a alone.
            Click(0, 1);
            Assert.Equal(new[] { b }, list.SelectedPaths);
            Click(0, 0);
            Assert.Equal(new[] { a }, list.SelectedPaths);
            // Setting Selected directly, as a Ctrl-click would, adds a second row. The paths then
            // come back as a and b.
            list.Items[1].Selected = true;
            Assert.Equal(new[] { a, b }, list.SelectedPaths);
        }

        [Fact]
        public void RemovePathAndClearItemsDropRows()
        {
            string a = MakeFile("a", 1), b = MakeFile("b", 1);
            list.AddPath(a);
            list.AddPath(b);
            list.RemovePath(a);
            Assert.Equal(new[] { "b" }, Column(0));
            GLItem row = list.Items[0];
            // The row taken before ClearItems is kept. That shows a later update for a path no
            // longer in the list neither throws nor writes into the removed row.
            list.ClearItems();
            Assert.Equal(0, list.Items.Count);
            list.UpdateItemProgress(b, 1, 1);
            Assert.Equal("", row.SubItems[2].Text);
        }

        [Fact]
        public void UpdateItemProgressWritesKilobytesAndPercent()
        {
            string a = MakeFile("a", 1);
            list.AddPath(a);
            // 2048 bytes done is shown as "2.00 kb", and 2048 out of 4096 is shown as "50.00 %".
            // The test also expects black text and a bar value of 100.
            list.UpdateItemProgress(a, 2048, 4096);
            Assert.Equal("2.00 kb", list.Items[0].SubItems[2].Text);
            Assert.Equal("50.00 %", list.Items[0].SubItems[3].Text);
            Assert.Equal(Color.Black, list.Items[0].ForeColor);
            Assert.Equal(100, Bar(0).Value);
        }

        /// <summary>
        /// Zero bytes done and more bytes done than the total are both expected to give red text
        /// and a bar value of 100.
        /// </summary>
        [Theory]
        [InlineData(0, 4096)]
        [InlineData(5000, 4096)]
        public void UpdateItemProgressMarksNothingDoneOrBeyondTotalRed(long done, long total)
        {
            string a = MakeFile("a", 1);
            list.AddPath(a);
            list.UpdateItemProgress(a, done, total);
            Assert.Equal(Color.Red, list.Items[0].ForeColor);
            Assert.Equal(100, Bar(0).Value);
        }

        /// <summary>
        /// The status text goes into column 3 unchanged. The bar value is held between 0 and 100,
        /// so 150 gives 100 and -5 gives 0.
        /// </summary>
        [Theory]
        [InlineData(40, 40)]
        [InlineData(150, 100)]
        [InlineData(-5, 0)]
        public void SetItemProgressWritesStatusAndClampsTheBar(int percent, int value)
        {
            string a = MakeFile("a", 1);
            list.AddPath(a);
            list.SetItemProgress(a, percent, "sending");
            Assert.Equal("sending", list.Items[0].SubItems[3].Text);
            Assert.Equal(value, Bar(0).Value);
        }

        [Fact]
        public void RowStylesMarkHighlightAndReset()
        {
            string a = MakeFile("a", 1);
            list.AddPath(a);
            // Progress is written first, so MarkItemFailed is seen to clear the status text and
            // the bar as well as turn the text red.
            list.UpdateItemProgress(a, 1024, 2048);
            list.MarkItemFailed(a);
            Assert.Equal(new object[] { Color.Red, Color.White, "", 0 }, new object[] { list.Items[0].ForeColor, list.Items[0].BackColor, list.Items[0].SubItems[3].Text, Bar(0).Value });
            list.UpdateItemProgress(a, 0, 2048);
            list.HighlightItem(a);
            // After a red update and a highlight, ResetItemStyles brings back black text and
            // empties the done column and the bar. The LightBlue background from HighlightItem
            // stays.
            list.ResetItemStyles();
            Assert.Equal(new object[] { Color.Black, Color.LightBlue, "", 0 }, new object[] { list.Items[0].ForeColor, list.Items[0].BackColor, list.Items[0].SubItems[2].Text, Bar(0).Value });
            list.SetItemProgress(a, 30, "sending");
            // ResetItem returns the row to black on white with an empty status and a bar at 0.
            list.ResetItem(a);
            Assert.Equal(new object[] { Color.Black, Color.White, "", 0 }, new object[] { list.Items[0].ForeColor, list.Items[0].BackColor, list.Items[0].SubItems[3].Text, Bar(0).Value });
        }

        [Fact]
        public void HeaderClicksSortByNumberProgressAndTextBothWays()
        {
            MakeFile("two/a", 1);
            MakeFile("two/b", 1);
            // The folder holds two files, while c and b hold one each. Only c and the folder are
            // given progress, 90 and 10, so b stays at 0.
            string two = MakeFolder("two"), c = MakeFile("c", 1), b = MakeFile("b", 1);
            foreach (string path in new[] { two, c, b })
            {
                list.AddPath(path);
            }
            list.SetItemProgress(c, 90, "sending");
            list.SetItemProgress(two, 10, "20 %");
            // The first click on a header sets it ascending and the next one descending. Ascending
            // by count keeps c before b, in the order they were added, and puts the two-file
            // folder last.
            Click(1, -1);
            Assert.Equal(new[] { "c", "b", two }, Column(0));
            Click(1, -1);
            Assert.Equal(new[] { two, "c", "b" }, Column(0));
            // By progress the order is b at 0, the folder at 10 and c at 90, then the reverse.
            Click(4, -1);
            Assert.Equal(new[] { "b", two, "c" }, Column(0));
            Click(4, -1);
            Assert.Equal(new[] { "c", two, "b" }, Column(0));
            // By text the folder's full path sorts before "b" and "c".
            Click(0, -1);
            Assert.Equal(new[] { two, "b", "c" }, Column(0));
            Click(0, -1);
            Assert.Equal(new[] { "c", "b", two }, Column(0));
            // A click on the Status header leaves the order from the previous sort as it was.
            Click(3, -1);
            Assert.Equal(new[] { "c", "b", two }, Column(0));
        }
    }
}
