/*
 * Example host: a window holding a FileListControl with its five columns, one row per path given
 * on the command line.
 */
namespace Example
{
    using Embedded;
    using GlacialComponents.Controls;
    using System.Windows.Forms;

    internal static class Program
    {
        private static void Main(string[] paths)
        {
            FileListControl list = new FileListControl { Dock = DockStyle.Fill };
            foreach (string text in new[] { "Name", "Files", "Done", "Status", "Progress" })
            {
                list.Columns.Add(new GLColumn { Text = text, Width = 150 });
            }
            foreach (string path in paths)
            {
                list.AddPath(path);
            }
            Form form = new Form { Text = "FileListControl", Width = 780, Height = 400 };
            form.Controls.Add(list);
            Application.Run(form);
        }
    }
}
