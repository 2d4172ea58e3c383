/*
 * Stand-in for the third-party Glacial list control, which no package registry serves: a small
 * WinForms list with a header, rows of cells, hosted cell controls, selection and sorting, holding
 * only the members that FileListControl, the example and the tests call.
 */
namespace GlacialComponents.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    public enum SortDirections
    {
        None,
        Ascending,
        Descending
    }

    public class GLColumn
    {
        public string Text { get; set; }
        public int Width { get; set; }
        public SortDirections SortState { get; set; }
    }

    public class GLSubItem
    {
        public string Text { get; set; } = "";
        public Control Control { get; set; }
    }

    public class GLItem
    {
        public GLItem(GlacialList owner)
        {
            SubItems = owner.Columns.Select(column => new GLSubItem()).ToList();
        }

        public List<GLSubItem> SubItems { get; private set; }
        public string Text { get { return SubItems[0].Text; } set { SubItems[0].Text = value; } }
        public object Tag { get; set; }
        public Color ForeColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.White;
        public bool Selected { get; set; }
    }

    public class GLItemCollection : IEnumerable<GLItem>
    {
        private readonly GlacialList owner;
        private List<GLItem> items = new List<GLItem>();

        internal GLItemCollection(GlacialList owner)
        {
            this.owner = owner;
        }

        public int Count { get { return items.Count; } }
        public GLItem this[int index] { get { return items[index]; } }

        public int Add(GLItem item)
        {
            items.Add(item);
            foreach (GLSubItem subItem in item.SubItems.Where(subItem => subItem.Control != null))
            {
                owner.Controls.Add(subItem.Control);
            }
            return items.Count - 1;
        }

        public void Remove(GLItem item)
        {
            items.Remove(item);
            foreach (GLSubItem subItem in item.SubItems.Where(subItem => subItem.Control != null))
            {
                owner.Controls.Remove(subItem.Control);
            }
        }

        public void Clear()
        {
            foreach (GLItem item in items.ToList())
            {
                Remove(item);
            }
        }

        public void SortBy<T>(Func<GLItem, T> key, SortDirections direction)
        {
            items = (direction == SortDirections.Descending ? items.OrderByDescending(key) : items.OrderBy(key)).ToList();
        }

        public IEnumerator<GLItem> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class GlacialList : Control
    {
        private const int RowHeight = 22;

        public GlacialList()
        {
            Items = new GLItemCollection(this);
            DoubleBuffered = true;
        }

        public List<GLColumn> Columns { get; } = new List<GLColumn>();
        public GLItemCollection Items { get; private set; }
        public List<GLItem> SelectedItems { get { return Items.Where(item => item.Selected).ToList(); } }

        protected virtual void ColumnSort(GLColumn column, int nColumn)
        {
        }

        /// <summary>Row -1 is the header.</summary>
        private Rectangle CellBounds(int row, int column)
        {
            return new Rectangle(Columns.Take(column).Sum(c => c.Width), (row + 1) * RowHeight, Columns[column].Width, RowHeight);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            for (int c = 0; c < Columns.Count; c++)
            {
                Rectangle header = CellBounds(-1, c);
                e.Graphics.FillRectangle(SystemBrushes.Control, header);
                e.Graphics.DrawRectangle(SystemPens.ControlDark, header);
                TextRenderer.DrawText(e.Graphics, Columns[c].Text, Font, header, SystemColors.ControlText, TextFormatFlags.VerticalCenter);
                for (int r = 0; r < Items.Count; r++)
                {
                    GLItem item = Items[r];
                    Rectangle cell = CellBounds(r, c);
                    using (Brush back = new SolidBrush(item.Selected ? SystemColors.Highlight : item.BackColor))
                    {
                        e.Graphics.FillRectangle(back, cell);
                    }
                    TextRenderer.DrawText(e.Graphics, item.SubItems[c].Text, Font, cell, item.ForeColor, TextFormatFlags.VerticalCenter);
                    if (item.SubItems[c].Control != null)
                    {
                        item.SubItems[c].Control.Bounds = Rectangle.Inflate(cell, -2, -2);
                    }
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int row = e.Y / RowHeight - 1;
            if (row < 0)
            {
                for (int c = 0; c < Columns.Count; c++)
                {
                    if (CellBounds(row, c).Contains(e.Location))
                    {
                        Columns[c].SortState = Columns[c].SortState == SortDirections.Ascending ? SortDirections.Descending : SortDirections.Ascending;
                        ColumnSort(Columns[c], c);
                    }
                }
            }
            else if (row < Items.Count)
            {
                bool adding = (ModifierKeys & Keys.Control) == Keys.Control;
                bool selected = !adding || !Items[row].Selected;
                if (!adding)
                {
                    foreach (GLItem item in Items)
                    {
                        item.Selected = false;
                    }
                }
                Items[row].Selected = selected;
            }
            Invalidate();
        }
    }
}
