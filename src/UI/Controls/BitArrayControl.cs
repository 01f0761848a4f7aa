/*
 * Shows a list of captioned flags as a two-column grid and converts it to and from a BitArray, one
 * row per bit index. Initialize configures the view, hooks the mouse and selection events, builds
 * the Caption and Checked columns and binds the private item list. SetItems then fills that list,
 * and SetValues loads the bits and refreshes the binding, so the expected order is Initialize,
 * SetItems, SetValues, with GetValues read back at any time. The Checked column is not editable: a
 * left click on it toggles the flag in MouseUp, and a multi-row selection offers a menu that sets
 * every selected row to true or false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace TallaNix.UI.Controls
{
    public partial class BitArrayControl : XtraUserControl
    {
        /// <summary>
        /// Exposes the inner view so callers can adjust it; options set before Initialize may be
        /// overwritten by it, and BuildColumns clears any columns added earlier.
        /// </summary>
        public GridView GridView { get { return gridView1; } }

        /// <summary>
        /// When true, a set bit shows as an unchecked row and a cleared bit as a checked one;
        /// SetValues and GetValues both apply it, so a round trip returns the same bits.
        /// </summary>
        public bool IsInverse { get; set; }

        #region Private Fields

        private CaptionCheckedPair CurrItem { get { return itemsBindingSource.Current as CaptionCheckedPair; } }

        /// <summary>
        /// Set by BuildColumns; MouseUp compares the hit column against it to decide whether a
        /// click toggles a row.
        /// </summary>
        private GridColumn _checkedColumn;
        /// <summary>
        /// True while more than one row is selected; set by SelectionChanged, cleared on every
        /// MouseDown and when MouseUp consumes it.
        /// </summary>
        private bool _inCellSelection;
        /// <summary>
        /// Marks that the current press began with the left button, so MouseUp toggles only after a
        /// left press the view itself received.
        /// </summary>
        private bool _inClick;
        /// <summary>
        /// Backing list for the grid, indexed by bit number; SetItems refills this same instance,
        /// so the binding source set in Initialize stays attached to it.
        /// </summary>
        readonly List<CaptionCheckedPair> _items = new List<CaptionCheckedPair>();

        #endregion

        #region Constructor

        public BitArrayControl()
        {
            InitializeComponent();
            IsInverse = false;
        }

        #endregion

        #region Public Functions

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Returns this so it can be chained with SetInverse. Call it once: every call adds the
        /// three event handlers again, so a second call would run each handler twice per event.
        /// </summary>
        public BitArrayControl Initialize()
        {
            var gv = gridView1;
            gv.OptionsBehavior.Editable = true;
            gv.OptionsBehavior.AllowAddRows = DefaultBoolean.False;
            gv.OptionsBehavior.AllowDeleteRows = DefaultBoolean.False;
            gv.OptionsBehavior.AutoPopulateColumns = false;
            gv.OptionsBehavior.EditorShowMode = EditorShowMode.MouseUp;
            //
            gv.OptionsSelection.MultiSelect = true;
            // In cell-select mode a drag marks cells across rows, and GetSelectedRows reports each
            // row that has a selected cell; the right-click handler and the menu items act on
            // those rows.
            gv.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            //
            gv.OptionsView.ShowGroupPanel = false;
            gv.OptionsView.ColumnAutoWidth = true;
            gv.OptionsView.AllowHtmlDrawHeaders = true;
            gv.OptionsView.RowAutoHeight = true;
            gv.OptionsView.ShowAutoFilterRow = false;
            gv.OptionsCustomization.AllowColumnMoving = false;
            gv.OptionsCustomization.AllowQuickHideColumns = false;
            gv.OptionsDetail.EnableMasterViewMode = false;
            //
            gv.MouseDown += gridView_MouseDown;
            gv.SelectionChanged += gridView_SelectionChanged;
            gv.MouseUp += gridView_MouseUp;
            //
            BuildColumns();
            //
            itemsBindingSource.DataSource = _items;
            // Binding through itemsBindingSource lets SetValues, MouseUp and the menu items
            // refresh the grid through it.
            gridControl.DataSource = itemsBindingSource;
            //
            return this;
        }

        public BitArrayControl SetInverse(Boolean value)
        {
            IsInverse = value;
            return this;
        }

        /// <summary>
        /// Replaces all rows with count new unchecked items, the caption of row i coming from
        /// captionGetterFunc(i); a count of zero or less leaves the list empty. No refresh happens
        /// here, so call SetValues afterwards to show the new rows.
        /// </summary>
        public void SetItems(Int32 count, Func<Int32, String> captionGetterFunc)
        {
            _items.Clear();
            //
            for (int i = 0; i < count; i++)
            {
                var caption = captionGetterFunc(i);
                //
                var newItem = new CaptionCheckedPair {Caption = caption};
                _items.Add(newItem);
            }
        }

        public void SetValues(BitArray bitArray)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                // Bits past the end of bitArray, or all bits when it is null, read as false.
                // Example: five rows and the bits 1,0,1 give checked, unchecked, checked,
                // unchecked, unchecked; with IsInverse true each flag is the opposite. Bits beyond
                // the row count are ignored.
                if (IsInverse)
                    _items[i].Checked = !(bitArray != null && i < bitArray.Count && bitArray.Get(i));
                else
                    _items[i].Checked = (bitArray != null && i < bitArray.Count && bitArray.Get(i));
            }
            //
            itemsBindingSource.ResetBindings(false);
        }

        public BitArray GetValues()
        {
            // The result always has one bit per row, whatever the length of the array last passed
            // to SetValues.
            BitArray result = new BitArray(_items.Count);
            //
            for (int i = 0; i < _items.Count; i++)
            {
                if (IsInverse)
                    result.Set(i, !_items[i].Checked);
                else
                    result.Set(i, _items[i].Checked);
            }
            //
            return result;
        }

        #endregion

        #region Private Functions

        private void BuildColumns()
        {
            var gv = gridView1;
            //
            gv.OptionsView.ShowColumnHeaders = false;
            //
            gv.Columns.Clear();
            // caption
            {
                // Columns are bound by field name to the Caption and Checked properties of
                // CaptionCheckedPair; the two designer columns are removed by the Clear above.
                var col = gv.Columns.AddVisible("Caption");
                col.OptionsColumn.ReadOnly = true;
                col.OptionsColumn.AllowEdit = false;
                col.Name = "Caption";
                col.Width = 100;
            }
            // checked
            {
                var col = _checkedColumn = gv.Columns.AddVisible("Checked");
                col.Name = "Checked";
                // The editor never opens for this column; clicks on it are turned into toggles by
                // gridView_MouseUp instead.
                col.OptionsColumn.AllowEdit = false;
                col.Width = 60;
                col.MinWidth = 30;
                col.MaxWidth = 60;
            }
        }

        private void gridView_MouseDown(object sender, MouseEventArgs e)
        {
            // Both flags are reset at the start of each press, so state left by an earlier gesture
            // cannot reach this one's MouseUp.
            _inCellSelection = false;
            _inClick = false;
            //
            if (e.Button == MouseButtons.Right)
            {
                var gv = gridView1;
                // The hit info gives the row and column under the pointer; item is null unless
                // that row holds a CaptionCheckedPair.
                var hi = gv.CalcHitInfo(new Point(e.X, e.Y));
                var selectedRowsCount = gv.SelectedRowsCount;
                //
                var item = gv.GetRow(hi.RowHandle) as CaptionCheckedPair;
                //
                GridViewMenu menu;
                //
                if (hi.RowHandle >= 0)
                {
                    if (selectedRowsCount > 1)
                    {
                        if (gv.OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect)
                        {
                            // Each row that has any selected cell becomes a fully selected row;
                            // BeginSelection and EndSelection batch these changes into one update.
                            gv.BeginSelection();
                            try
                            {
                                var selRowHandles = gv.GetSelectedRows();
                                foreach (int rowHandle in selRowHandles)
                                    gv.SelectRow(rowHandle);
                            }
                            finally
                            {
                                gv.EndSelection();
                            }
                        }
                    }
                }
                //
                menu = CreateMenu(hi, item, selectedRowsCount);
                // Nothing happens when the menu is empty, which for CreateMenu's own items means
                // one selected row or none; focus and selection are then left as they were.
                if (menu == null || menu.Items.Count == 0)
                    return;
                gv.FocusedRowHandle = hi.RowHandle;
                if (hi.Column != null)
                    gv.FocusedColumn = hi.Column;
                // With one row or none selected, selection moves to the row under the pointer so
                // the menu acts on what was clicked; a multi-row selection is kept as it is.
                if (selectedRowsCount <= 1)
                {
                    gv.ClearSelection();
                    gv.SelectRow(hi.RowHandle);
                }
                menu.Show(hi.HitPoint);
            }
            else if (e.Button == MouseButtons.Left)
            {
                _inClick = true;
            }
        }

        private void gridView_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            // The flag follows the latest selection change, so on release it tells whether the
            // press ended with more than one row selected.
            _inCellSelection = gridView1.SelectedRowsCount > 1;
        }

        private void gridView_MouseUp(object sender, MouseEventArgs e)
        {
            // This branch is checked first, so a multi-row drag never toggles a box. A right
            // click has shown its menu on MouseDown already.
            if (_inCellSelection && e.Button == MouseButtons.Left)
            {
                _inCellSelection = false;
                var hi = gridView1.CalcHitInfo(new Point(e.X, e.Y));
                // item is passed as null because the menu items act on the whole selection rather
                // than on one row.
                var menu = CreateMenu(hi, null, gridView1.SelectedRowsCount);
                if (menu == null || menu.Items.Count == 0)
                    return;

                menu.Show(hi.HitPoint);
            }
            else if (_inClick)
            {
                _inClick = false;
                //
                var hi = gridView1.CalcHitInfo(new Point(e.X, e.Y));
                // The row under the release point is used, not the press point, so a press on one
                // row and a release on another toggles the release row.
                var rowHandle = hi.RowHandle;
                var item = gridView1.GetRow(rowHandle) as CaptionCheckedPair;
                //
                if (item != null)
                {
                    // Only a click inside the Checked column toggles the flag; a click on the
                    // caption changes nothing here.
                    if (_checkedColumn == hi.Column)
                    {
                        item.Checked = !item.Checked;
                        itemsBindingSource.ResetCurrentItem();
                    }
                }
            }
        }

        private GridViewMenu CreateMenu(GridHitInfo hi, CaptionCheckedPair item, int selectedRowsCount)
        {
            // The menu is initialised for the hit point; its two items are added only when more
            // than one row is selected.
            var menu = new GridViewMenu(gridView1);
            menu.Init(hi);
            //
            if (selectedRowsCount > 1)
            {
                // Sets Checked to true on the selected data rows; negative row handles are skipped
                // and OfType keeps only CaptionCheckedPair rows, then ResetBindings redraws all
                // rows at once.
                var menuItemChecked = new DXMenuItem {Caption = "выделенные строки: = 1"};
                menuItemChecked.Click +=
                    (s, ea) =>
                    {
                        var selRowHandles = gridView1.GetSelectedRows();
                        CaptionCheckedPair[] selRows = new CaptionCheckedPair[selRowHandles.Length];
                        var ii = 0;
                        foreach (CaptionCheckedPair row in
                            selRowHandles
                                .Where(xrowHandle => xrowHandle >= 0)
                                .Select(xrowHandle => gridView1.GetRow(xrowHandle))
                                .OfType<CaptionCheckedPair>())
                        {
                            selRows[ii++] = row;
                        }
                        foreach (var selRow in selRows)
                        {
                            selRow.Checked = true;
                        }
                        itemsBindingSource.ResetBindings(false);
                    };
                menu.Items.Add(menuItemChecked);
                //
                var menuItemUnchecked = new DXMenuItem { Caption = "выделенные строки: = 0" };
                menuItemUnchecked.Click +=
                    (s, ea) =>
                    {
                        var selRowHandles = gridView1.GetSelectedRows();
                        CaptionCheckedPair[] selRows = new CaptionCheckedPair[selRowHandles.Length];
                        var ii = 0;
                        foreach (CaptionCheckedPair row in
                            selRowHandles
                                .Where(xrowHandle => xrowHandle >= 0)
                                .Select(xrowHandle => gridView1.GetRow(xrowHandle))
                                .OfType<CaptionCheckedPair>())
                        {
                            selRows[ii++] = row;
                        }
                        foreach (var selRow in selRows)
                        {
                            selRow.Checked = false;
                        }
                        itemsBindingSource.ResetBindings(false);
                    };
                menu.Items.Add(menuItemUnchecked);
            }
            //
            return menu;
        }
        #endregion 
    }
}
