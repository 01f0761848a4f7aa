// Stand-in for DevExpress WinForms (menus): only what TallaNix calls, built on System.Windows.Forms.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.Utils.Menu
{
    public class DXMenuItem
    {
        public string Caption { get; set; }

        public Image Image { get; set; }

        /// <summary>
        /// A separator is shown before the item (unless it is the first one).
        /// </summary>
        public bool BeginGroup { get; set; }

        public event EventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DXMenuItemCollection : Collection<DXMenuItem>
    {
    }
}

namespace DevExpress.XtraGrid.Menu
{
    /// <summary>
    /// A context menu of a grid view, shown as a ContextMenuStrip over the grid control.
    /// </summary>
    public class GridViewMenu
    {
        public GridViewMenu(GridView view)
        {
            View = view;
            Items = new DXMenuItemCollection();
        }

        /// <summary>
        /// The strip built by the last Show call, so that tests can click its items.
        /// </summary>
        internal static ContextMenuStrip LastShownStrip { get; private set; }

        public GridView View { get; }

        public DXMenuItemCollection Items { get; }

        public GridHitInfo HitInfo { get; private set; }

        public void Init(GridHitInfo hitInfo)
        {
            HitInfo = hitInfo;
        }

        /// <summary>
        /// Shows the items at a point given in grid control coordinates.
        /// </summary>
        public void Show(Point point)
        {
            var strip = new ContextMenuStrip();
            foreach (DXMenuItem item in Items)
            {
                if (item.BeginGroup && strip.Items.Count > 0)
                {
                    strip.Items.Add(new ToolStripSeparator());
                }
                DXMenuItem source = item;
                var menuItem = new ToolStripMenuItem(item.Caption, item.Image);
                menuItem.Click += (s, e) => source.OnClick();
                strip.Items.Add(menuItem);
            }
            ContextMenuStrip previous = LastShownStrip;
            LastShownStrip = strip;
            if (previous != null)
            {
                previous.Dispose();
            }
            Control control = View != null ? View.GridControl : null;
            if (control != null)
            {
                strip.Show(control, point);
            }
            else
            {
                strip.Show(point);
            }
        }
    }
}
