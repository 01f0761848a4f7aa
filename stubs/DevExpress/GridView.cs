// Stand-in for DevExpress WinForms (XtraGrid GridView): only what TallaNix calls, built on System.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>
    /// Imitates the DevExpress GridView on a WinForms DataGridView in virtual mode. The view copies
    /// the data source's items into its own row list and sorts that list by at most one column. It
    /// answers the grid's value, formatting and painting requests from that list through property
    /// descriptors. Grid columns are rebuilt when the shown columns or their cell kinds change, and
    /// updated in place otherwise. A reentrancy counter keeps the grid's current row and a
    /// BindingSource position following each other. A selection lock and a signature of the
    /// selected cells turn grid selection changes into SelectionChanged events. This view's code
    /// has no grouping, filtering or detail rows.
    /// </summary>
    internal enum CellKind
    {
        Text,
        Check,
        LookUp,
        Image
    }

    /// <summary>
    /// A table view over the rows of the grid control's data source. The view keeps its own row
    /// order (so sorting works on lists that do not sort); a row handle is the displayed row
    /// index. Cell values go through the PropertyDescriptors of the row objects, the current row
    /// follows the BindingSource position both ways, and selection is the DataGridView's.
    /// </summary>
    public class GridView : BaseView
    {
        private readonly GridColumnCollection _columns;
        private readonly GridOptionsView _optionsView;
        private object _dataSource;
        private IList _list;
        private IBindingList _bindingList;
        private BindingSource _bindingSource;
        private PropertyDescriptorCollection _props;
        private List<object> _rows = new List<object>();
        private List<GridColumn> _built = new List<GridColumn>();
        private List<CellKind> _kinds = new List<CellKind>();
        private GridColumn _sortColumn;
        private bool _sortDescending;
        private int _layoutLock;
        private int _selectionLock;
        private int _syncing;
        private long _selectionSignature;
        private Point? _dragAnchor;
        private Point _dragEnd;
        private bool _dragged;

        public GridView()
        {
            _columns = CreateColumnCollection();
            _optionsView = CreateOptionsView();
            OptionsBehavior = new GridOptionsBehavior(this);
            OptionsSelection = new GridOptionsSelection(this);
            OptionsCustomization = new GridOptionsCustomization();
            OptionsDetail = new GridOptionsDetail();
            OptionsHint = new GridOptionsHint();
        }

        public GridColumnCollection Columns
        {
            get { return _columns; }
        }

        public GridOptionsView OptionsView
        {
            get { return _optionsView; }
        }

        public GridOptionsBehavior OptionsBehavior { get; }

        public GridOptionsSelection OptionsSelection { get; }

        public GridOptionsCustomization OptionsCustomization { get; }

        public GridOptionsDetail OptionsDetail { get; }

        public GridOptionsHint OptionsHint { get; }

        /// <summary>
        /// Raised with coordinates relative to the grid control.
        /// </summary>
        public event MouseEventHandler MouseDown;

        public event MouseEventHandler MouseUp;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<RowCellCustomDrawEventArgs> CustomDrawCell;

        /// <summary>
        /// Asked for each pair of values when sorting a column whose SortMode is Custom.
        /// </summary>
        public event EventHandler<CustomColumnSortEventArgs> CustomColumnSort;

        public event EventHandler<RowObjectEventArgs> RowUpdated;

        public event EventHandler<BaseContainerValidateEditorEventArgs> ValidatingEditor;

        internal GridDataGridView Grid
        {
            get { return GridControl != null && ReferenceEquals(GridControl.MainView, this) ? GridControl.Grid : null; }
        }

        #region Rows and focus

        /// <summary>
        /// The object shown on the row, or null for a bad handle.
        /// </summary>
        public object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < _rows.Count ? _rows[rowHandle] : null;
        }

        public int FocusedRowHandle
        {
            get
            {
                GridDataGridView grid = Grid;
                return grid != null && grid.CurrentCell != null ? grid.CurrentCell.RowIndex : GridControl.InvalidRowHandle;
            }
            set
            {
                GridDataGridView grid = Grid;
                if (grid == null || value < 0 || value >= grid.RowCount || grid.ColumnCount == 0)
                {
                    return;
                }
                MoveCurrentCell(grid.CurrentCell != null ? grid.CurrentCell.ColumnIndex : 0, value);
            }
        }

        public GridColumn FocusedColumn
        {
            get
            {
                GridDataGridView grid = Grid;
                return grid != null && grid.CurrentCell != null && grid.CurrentCell.ColumnIndex < _built.Count ? _built[grid.CurrentCell.ColumnIndex] : null;
            }
            set
            {
                GridDataGridView grid = Grid;
                int column = _built.IndexOf(value);
                if (grid == null || column < 0 || grid.CurrentCell == null)
                {
                    return;
                }
                MoveCurrentCell(column, grid.CurrentCell.RowIndex);
            }
        }

        public GridHitInfo CalcHitInfo(Point point)
        {
            var info = new GridHitInfo(point);
            GridDataGridView grid = Grid;
            if (grid == null)
            {
                return info;
            }
            DataGridView.HitTestInfo hit = grid.HitTest(point.X - grid.Left, point.Y - grid.Top);
            bool inCell = hit.Type == DataGridViewHitTestType.Cell;
            if ((inCell || hit.Type == DataGridViewHitTestType.RowHeader) && hit.RowIndex >= 0 && hit.RowIndex < _rows.Count)
            {
                info.RowHandle = hit.RowIndex;
            }
            if ((inCell || hit.Type == DataGridViewHitTestType.ColumnHeader) && hit.ColumnIndex >= 0 && hit.ColumnIndex < _built.Count)
            {
                info.Column = _built[hit.ColumnIndex];
            }
            return info;
        }

        /// <summary>
        /// Moves the current cell but keeps the selection, as a programmatic focus change does.
        /// </summary>
        private void MoveCurrentCell(int column, int row)
        {
            GridDataGridView grid = Grid;
            List<Point> selected = GetSelectedPoints();
            _selectionLock++;
            try
            {
                grid.CurrentCell = grid[column, row];
                grid.ClearSelection();
                foreach (Point p in selected)
                {
                    SelectPoint(grid, p);
                }
            }
            finally
            {
                _selectionLock--;
            }
            CheckSelectionChanged();
        }

        #endregion

        #region Selection

        public int SelectedRowsCount
        {
            get { return GetSelectedRows().Length; }
        }

        /// <summary>
        /// Handles of the rows that the selection touches (in cell mode, rows with a selected cell).
        /// </summary>
        public int[] GetSelectedRows()
        {
            return GetSelectedPoints().Select(p => p.Y).Distinct().OrderBy(r => r).ToArray();
        }

        public GridCell[] GetSelectedCells()
        {
            return GetSelectedPoints().Select(p => new GridCell(p.Y, _built[p.X])).ToArray();
        }

        /// <summary>
        /// Selects the whole row, in cell selection mode too.
        /// </summary>
        public void SelectRow(int rowHandle)
        {
            GridDataGridView grid = Grid;
            if (grid == null || rowHandle < 0 || rowHandle >= grid.RowCount)
            {
                return;
            }
            _selectionLock++;
            try
            {
                if (grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect)
                {
                    grid.Rows[rowHandle].Selected = true;
                }
                else
                {
                    foreach (DataGridViewCell cell in grid.Rows[rowHandle].Cells)
                    {
                        cell.Selected = true;
                    }
                }
            }
            finally
            {
                _selectionLock--;
            }
            CheckSelectionChanged();
        }

        public void ClearSelection()
        {
            GridDataGridView grid = Grid;
            if (grid == null)
            {
                return;
            }
            _selectionLock++;
            try
            {
                grid.ClearSelection();
            }
            finally
            {
                _selectionLock--;
            }
            CheckSelectionChanged();
        }

        /// <summary>
        /// SelectionChanged is held back until the matching EndSelection.
        /// </summary>
        public void BeginSelection()
        {
            _selectionLock++;
        }

        public void EndSelection()
        {
            _selectionLock--;
            CheckSelectionChanged();
        }

        /// <summary>
        /// Selected cells as (column index, row index), ordered by row then column.
        /// </summary>
        private List<Point> GetSelectedPoints()
        {
            var points = new List<Point>();
            GridDataGridView grid = Grid;
            if (grid == null)
            {
                return points;
            }
            int columns = Math.Min(grid.ColumnCount, _built.Count);
            for (int r = 0; r < grid.RowCount; r++)
            {
                DataGridViewRow row = grid.Rows[r];
                for (int c = 0; c < columns; c++)
                {
                    if (row.Selected || row.Cells[c].Selected)
                    {
                        points.Add(new Point(c, r));
                    }
                }
            }
            return points;
        }

        private static void SelectPoint(DataGridView grid, Point p)
        {
            if (p.Y >= grid.RowCount || p.X >= grid.ColumnCount)
            {
                return;
            }
            if (grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect)
            {
                grid.Rows[p.Y].Selected = true;
            }
            else
            {
                grid.Rows[p.Y].Cells[p.X].Selected = true;
            }
        }

        /// <summary>
        /// Raises SelectionChanged when the selected cells differ from the last time (Mono's grid
        /// does not report most selection changes itself).
        /// </summary>
        internal void CheckSelectionChanged()
        {
            if (_selectionLock > 0 || Grid == null)
            {
                return;
            }
            long signature = 17;
            foreach (Point p in GetSelectedPoints())
            {
                signature = signature * 31 + p.Y * 1000L + p.X + 1;
            }
            if (signature == _selectionSignature)
            {
                return;
            }
            _selectionSignature = signature;
            // The event arguments carry no data here, so a handler cannot tell which rows changed
            // or how. DevExpress passes the change action and the affected row handle.
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        #endregion

        #region Mouse

        internal void RaiseMouseDown(MouseEventArgs e)
        {
            MouseDown?.Invoke(this, ToControlCoordinates(e));
        }

        internal void RaiseMouseUp(MouseEventArgs e)
        {
            MouseUp?.Invoke(this, ToControlCoordinates(e));
        }

        private MouseEventArgs ToControlCoordinates(MouseEventArgs e)
        {
            GridDataGridView grid = Grid;
            return new MouseEventArgs(e.Button, e.Clicks, e.X + grid.Left, e.Y + grid.Top, e.Delta);
        }

        internal void BeginDrag(Point location)
        {
            DataGridView.HitTestInfo hit = Grid.HitTest(location.X, location.Y);
            _dragAnchor = null;
            _dragged = false;
            if (hit.Type == DataGridViewHitTestType.Cell)
            {
                _dragAnchor = new Point(hit.ColumnIndex, hit.RowIndex);
                _dragEnd = _dragAnchor.Value;
            }
            CheckSelectionChanged();
        }

        /// <summary>
        /// While the left button is held, selects the cells (or rows) from the anchor to the point.
        /// </summary>
        internal void DragTo(Point location)
        {
            GridDataGridView grid = Grid;
            if (_dragAnchor == null || grid == null || !OptionsSelection.MultiSelect)
            {
                return;
            }
            DataGridView.HitTestInfo hit = grid.HitTest(location.X, location.Y);
            if (hit.Type != DataGridViewHitTestType.Cell)
            {
                return;
            }
            var end = new Point(hit.ColumnIndex, hit.RowIndex);
            if (end == _dragEnd)
            {
                return;
            }
            _dragEnd = end;
            _dragged = true;
            Point anchor = _dragAnchor.Value;
            int r0 = Math.Min(anchor.Y, end.Y);
            int r1 = Math.Max(anchor.Y, end.Y);
            int c0 = Math.Min(anchor.X, end.X);
            int c1 = Math.Max(anchor.X, end.X);
            bool byRow = grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect;
            _selectionLock++;
            try
            {
                for (int r = 0; r < grid.RowCount; r++)
                {
                    DataGridViewRow row = grid.Rows[r];
                    bool inRows = r >= r0 && r <= r1;
                    if (byRow)
                    {
                        if (row.Selected != inRows)
                        {
                            row.Selected = inRows;
                        }
                        continue;
                    }
                    for (int c = 0; c < grid.ColumnCount; c++)
                    {
                        bool select = inRows && c >= c0 && c <= c1;
                        if (row.Cells[c].Selected != select)
                        {
                            row.Cells[c].Selected = select;
                        }
                    }
                }
            }
            finally
            {
                _selectionLock--;
            }
            CheckSelectionChanged();
        }

        /// <summary>
        /// A click (no drag) on an editable cell toggles a check box or opens the cell editor.
        /// </summary>
        internal void EndDrag(Point location)
        {
            Point? anchor = _dragAnchor;
            _dragAnchor = null;
            GridDataGridView grid = Grid;
            if (anchor == null || _dragged || grid == null || Control.ModifierKeys != Keys.None)
            {
                return;
            }
            DataGridView.HitTestInfo hit = grid.HitTest(location.X, location.Y);
            int c = anchor.Value.X;
            int r = anchor.Value.Y;
            if (hit.Type != DataGridViewHitTestType.Cell || hit.ColumnIndex != c || hit.RowIndex != r || c >= _built.Count || !CanEdit(c))
            {
                return;
            }
            if (_kinds[c] == CellKind.Check)
            {
                object value = GetValue(GetRow(r), _built[c].FieldName);
                SetCellValue(r, c, !(value is bool && (bool)value));
                grid.InvalidateCell(c, r);
            }
            else if (grid.CurrentCell != null && grid.CurrentCell.ColumnIndex == c && grid.CurrentCell.RowIndex == r)
            {
                grid.BeginEdit(true);
            }
        }

        #endregion

        #region Data source

        internal override void Attach(object dataSource)
        {
            _built = new List<GridColumn>();
            _kinds = new List<CellKind>();
            SetDataSource(dataSource);
        }

        internal override void SetDataSource(object dataSource)
        {
            if (!ReferenceEquals(dataSource, _dataSource))
            {
                if (_bindingList != null)
                {
                    _bindingList.ListChanged -= OnListChanged;
                }
                if (_bindingSource != null)
                {
                    _bindingSource.CurrentChanged -= OnSourceCurrentChanged;
                    _bindingSource.PositionChanged -= OnSourceCurrentChanged;
                }
                _dataSource = dataSource;
                var listSource = dataSource as IListSource;
                _list = dataSource as IList ?? (listSource != null ? listSource.GetList() : null);
                _bindingList = _list as IBindingList;
                _bindingSource = dataSource as BindingSource;
                if (_bindingList != null)
                {
                    _bindingList.ListChanged += OnListChanged;
                }
                if (_bindingSource != null)
                {
                    _bindingSource.CurrentChanged += OnSourceCurrentChanged;
                    _bindingSource.PositionChanged += OnSourceCurrentChanged;
                }
            }
            RefreshRows(true);
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && _sortColumn == null)
            {
                GridDataGridView grid = Grid;
                if (grid != null)
                {
                    grid.Invalidate();
                }
                return;
            }
            RefreshRows(e.ListChangedType != ListChangedType.ItemChanged);
        }

        private void OnSourceCurrentChanged(object sender, EventArgs e)
        {
            SyncCurrentFromSource();
        }

        /// <summary>
        /// Re-reads the rows from the list, sorts them and updates the grid.
        /// </summary>
        private void RefreshRows(bool structural)
        {
            _props = _list != null ? ListBindingHelper.GetListItemProperties(_list) : null;
            var rows = new List<object>();
            if (_list != null)
            {
                foreach (object item in _list)
                {
                    rows.Add(item);
                }
            }
            _rows = SortRows(rows);
            GridDataGridView grid = Grid;
            if (grid == null)
            {
                return;
            }
            _syncing++;
            try
            {
                if (structural && grid.IsCurrentCellInEditMode)
                {
                    grid.CancelEdit();
                }
                if (!UpdateStructure())
                {
                    SetRowCount(grid);
                }
                grid.Invalidate();
            }
            finally
            {
                _syncing--;
            }
            SyncCurrentFromSource();
            CheckSelectionChanged();
        }

        private void SetRowCount(DataGridView grid)
        {
            int count = grid.ColumnCount > 0 ? _rows.Count : 0;
            if (grid.RowCount != count)
            {
                grid.RowCount = count;
            }
        }

        /// <summary>
        /// Moves the grid's current cell to the BindingSource's current object.
        /// </summary>
        internal void SyncCurrentFromSource()
        {
            GridDataGridView grid = Grid;
            if (grid == null || _bindingSource == null || _syncing > 0 || grid.ColumnCount == 0)
            {
                return;
            }
            int position = _bindingSource.Position;
            if (position < 0 || position >= _bindingSource.Count)
            {
                return;
            }
            int row = IndexOfReference(_rows, _bindingSource[position]);
            if (row < 0 || row >= grid.RowCount || (grid.CurrentCell != null && grid.CurrentCell.RowIndex == row))
            {
                return;
            }
            int column = grid.CurrentCell != null ? grid.CurrentCell.ColumnIndex : 0;
            _syncing++;
            try
            {
                grid.CurrentCell = grid[column, row];
            }
            finally
            {
                _syncing--;
            }
            CheckSelectionChanged();
        }

        /// <summary>
        /// Moves the BindingSource position to the object on the grid's current row.
        /// </summary>
        internal void OnCurrentCellChanged()
        {
            GridDataGridView grid = Grid;
            if (_syncing > 0 || grid == null || grid.InHandleCreated || _bindingSource == null || grid.CurrentCell == null)
            {
                return;
            }
            object row = GetRow(grid.CurrentCell.RowIndex);
            int index = row == null ? -1 : IndexOfReference(_bindingSource, row);
            if (index < 0 || _bindingSource.Position == index)
            {
                return;
            }
            _syncing++;
            try
            {
                _bindingSource.Position = index;
            }
            finally
            {
                _syncing--;
            }
        }

        private static int IndexOfReference(IList list, object item)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (ReferenceEquals(list[i], item))
                {
                    return i;
                }
            }
            return -1;
        }

        private PropertyDescriptor FindProperty(object row, string fieldName)
        {
            if (row == null || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }
            PropertyDescriptor pd = _props != null ? _props.Find(fieldName, false) : null;
            if (pd != null && pd.ComponentType.IsInstanceOfType(row))
            {
                return pd;
            }
            return TypeDescriptor.GetProperties(row).Find(fieldName, false);
        }

        private object GetValue(object row, string fieldName)
        {
            PropertyDescriptor pd = FindProperty(row, fieldName);
            return pd != null ? pd.GetValue(row) : null;
        }

        private Type GetPropertyType(string fieldName)
        {
            PropertyDescriptor pd = null;
            if (_props != null && !string.IsNullOrEmpty(fieldName))
            {
                pd = _props.Find(fieldName, false);
            }
            if (pd == null && _rows.Count > 0)
            {
                pd = FindProperty(_rows[0], fieldName);
            }
            return pd != null ? pd.PropertyType : null;
        }

        #endregion

        #region Sorting

        private List<object> SortRows(List<object> rows)
        {
            if (_sortColumn != null && _sortColumn.View != this)
            {
                _sortColumn = null;
            }
            if (_sortColumn == null)
            {
                return rows;
            }
            GridColumn column = _sortColumn;
            var keyed = rows.Select((row, index) => new KeyValuePair<int, object>(index, GetValue(row, column.FieldName))).ToList();
            keyed.Sort((a, b) =>
            {
                int result = CompareValues(column, a.Value, b.Value);
                if (_sortDescending)
                {
                    result = -result;
                }
                return result != 0 ? result : a.Key.CompareTo(b.Key);
            });
            return keyed.Select(k => rows[k.Key]).ToList();
        }

        private int CompareValues(GridColumn column, object value1, object value2)
        {
            if (column.SortMode == ColumnSortMode.Custom && CustomColumnSort != null)
            {
                var args = new CustomColumnSortEventArgs(column, value1, value2);
                CustomColumnSort(this, args);
                if (args.Handled)
                {
                    return args.Result;
                }
            }
            if (value1 == null || value2 == null)
            {
                return value1 == null ? (value2 == null ? 0 : -1) : 1;
            }
            try
            {
                return Comparer.Default.Compare(value1, value2);
            }
            catch (ArgumentException)
            {
                return string.Compare(value1.ToString(), value2.ToString(), StringComparison.CurrentCulture);
            }
        }

        /// <summary>
        /// A header click sorts by the column, toggling ascending and descending.
        /// </summary>
        internal void OnColumnHeaderClick(DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !OptionsView.ShowColumnHeaders || e.ColumnIndex < 0 || e.ColumnIndex >= _built.Count)
            {
                return;
            }
            GridColumn column = _built[e.ColumnIndex];
            if (column.OptionsColumn.AllowSort == DefaultBoolean.False)
            {
                return;
            }
            // Each click replaces the single sort column, and only the column's own AllowSort is
            // checked. DevExpress also honours the view's OptionsCustomization.AllowSort and adds
            // a column to a multi-column sort on Shift+click.
            _sortDescending = column == _sortColumn && !_sortDescending;
            _sortColumn = column;
            RefreshRows(false);
            LayoutChanged();
        }

        #endregion

        #region Columns and layout

        internal virtual GridColumnCollection CreateColumnCollection()
        {
            return new GridColumnCollection(this);
        }

        internal virtual GridOptionsView CreateOptionsView()
        {
            return new GridOptionsView(this);
        }

        /// <summary>
        /// The columns the grid shows, in display order.
        /// </summary>
        internal virtual List<GridColumn> GetShownColumns()
        {
            return _columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
        }

        internal virtual string GetHeaderText(GridColumn column)
        {
            string caption = string.IsNullOrEmpty(column.Caption) ? column.FieldName : column.Caption;
            return (caption ?? "").Replace("\n", " ");
        }

        internal virtual bool HeadersVisible
        {
            get { return OptionsView.ShowColumnHeaders; }
        }

        internal void OnColumnAdded(GridColumn column)
        {
            if (column.VisibleIndexRaw >= 0)
            {
                SetColumnVisibleIndex(column, column.VisibleIndexRaw);
            }
            else
            {
                LayoutChanged();
            }
        }

        /// <summary>
        /// Puts the column at the position among the visible columns (a negative index hides it)
        /// and renumbers the others.
        /// </summary>
        internal void SetColumnVisibleIndex(GridColumn column, int index)
        {
            List<GridColumn> visible = _columns.Where(c => c != column && c.VisibleIndexRaw >= 0).OrderBy(c => c.VisibleIndexRaw).ToList();
            if (index >= 0)
            {
                visible.Insert(Math.Min(index, visible.Count), column);
            }
            else
            {
                column.VisibleIndexRaw = -1;
            }
            for (int i = 0; i < visible.Count; i++)
            {
                visible[i].VisibleIndexRaw = i;
            }
            LayoutChanged();
        }

        internal override void OnViewCaptionChanged()
        {
            LayoutChanged();
        }

        internal override void BeginInitCore()
        {
            _layoutLock++;
        }

        internal override void EndInitCore()
        {
            _layoutLock--;
            LayoutChanged();
        }

        /// <summary>
        /// Applies the columns and options to the grid: rebuilds the grid columns when the shown
        /// columns or their kinds changed, otherwise updates them in place.
        /// </summary>
        internal void LayoutChanged()
        {
            GridDataGridView grid = Grid;
            if (grid == null || _layoutLock > 0)
            {
                return;
            }
            bool rebuilt;
            _syncing++;
            try
            {
                rebuilt = UpdateStructure();
                if (!rebuilt)
                {
                    ApplyColumnProperties();
                }
            }
            finally
            {
                _syncing--;
            }
            if (rebuilt)
            {
                SyncCurrentFromSource();
            }
        }

        private bool UpdateStructure()
        {
            GridDataGridView grid = Grid;
            List<GridColumn> shown = GetShownColumns();
            List<CellKind> kinds = shown.Select(GetKind).ToList();
            if (grid.ColumnCount == _built.Count && shown.SequenceEqual(_built) && kinds.SequenceEqual(_kinds))
            {
                return false;
            }
            if (grid.IsCurrentCellInEditMode)
            {
                grid.CancelEdit();
            }
            grid.RowCount = 0;
            grid.Columns.Clear();
            _built = shown;
            _kinds = kinds;
            for (int i = 0; i < shown.Count; i++)
            {
                grid.Columns.Add(CreateGridColumn(shown[i], kinds[i]));
            }
            ApplyColumnProperties();
            SetRowCount(grid);
            return true;
        }

        private CellKind GetKind(GridColumn column)
        {
            if (column.ColumnEdit is RepositoryItemLookUpEdit)
            {
                return CellKind.LookUp;
            }
            if (column.ColumnEdit is RepositoryItemImageComboBox)
            {
                return CellKind.Image;
            }
            Type type = GetPropertyType(column.FieldName);
            return type == typeof(bool) || type == typeof(bool?) ? CellKind.Check : CellKind.Text;
        }

        private static DataGridViewColumn CreateGridColumn(GridColumn column, CellKind kind)
        {
            DataGridViewCell template;
            switch (kind)
            {
                case CellKind.Check:
                    template = new GridCheckCell();
                    break;
                case CellKind.LookUp:
                    template = new GridLookUpCell();
                    break;
                // Image columns get a plain text cell here, so only their display text is drawn. A
                // DevExpress image combo box editor also draws the item's image.
                default:
                    template = new GridTextCell();
                    break;
            }
            return new DataGridViewColumn(template)
            {
                Tag = column,
                Name = column.Name ?? column.FieldName ?? "",
                SortMode = DataGridViewColumnSortMode.Programmatic
            };
        }

        private void ApplyColumnProperties()
        {
            GridDataGridView grid = Grid;
            grid.ColumnHeadersVisible = HeadersVisible;
            grid.RowHeadersVisible = OptionsView.ShowIndicator;
            grid.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            grid.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;
            grid.ColumnHeadersHeight = 3 * grid.Font.Height + 6;
            grid.MultiSelect = OptionsSelection.MultiSelect;
            DataGridViewSelectionMode mode = OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect;
            if (grid.SelectionMode != mode)
            {
                grid.SelectionMode = mode;
            }
            for (int i = 0; i < _built.Count; i++)
            {
                GridColumn column = _built[i];
                DataGridViewColumn gridColumn = grid.Columns[i];
                gridColumn.HeaderText = GetHeaderText(column);
                gridColumn.ReadOnly = !CanEdit(i);
                gridColumn.ToolTipText = column.ToolTip ?? "";
                int minWidth = Math.Max(2, column.MinWidth);
                int width = column.Width > 0 ? column.Width : 75;
                if (column.MaxWidth > 0)
                {
                    width = Math.Min(width, column.MaxWidth);
                }
                gridColumn.MinimumWidth = minWidth;
                gridColumn.Width = Math.Max(width, minWidth);
                gridColumn.FillWeight = gridColumn.Width;
                gridColumn.DefaultCellStyle.Alignment = ToCellAlignment(column.AppearanceCell.TextOptions.HAlignment);
                gridColumn.HeaderCell.SortGlyphDirection = column != _sortColumn ? SortOrder.None : (_sortDescending ? SortOrder.Descending : SortOrder.Ascending);
            }
            GridControl.UpdateCaption(OptionsView.ShowViewCaption, ViewCaption);
        }

        private static DataGridViewContentAlignment ToCellAlignment(HorzAlignment alignment)
        {
            switch (alignment)
            {
                case HorzAlignment.Center:
                    return DataGridViewContentAlignment.MiddleCenter;
                case HorzAlignment.Far:
                    return DataGridViewContentAlignment.MiddleRight;
                default:
                    return DataGridViewContentAlignment.MiddleLeft;
            }
        }

        private bool CanEdit(int columnIndex)
        {
            GridColumn column = _built[columnIndex];
            // Image combo columns can never be edited here. In DevExpress an image combo box
            // column is editable like other columns.
            if (!OptionsBehavior.Editable || !column.OptionsColumn.AllowEdit || column.OptionsColumn.ReadOnly || _kinds[columnIndex] == CellKind.Image)
            {
                return false;
            }
            PropertyDescriptor pd = _props != null && !string.IsNullOrEmpty(column.FieldName) ? _props.Find(column.FieldName, false) : null;
            return pd == null || !pd.IsReadOnly;
        }

        internal void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            if (_syncing == 0 && e.Column.Index < _built.Count)
            {
                _built[e.Column.Index].WidthRaw = e.Column.Width;
            }
        }

        /// <summary>
        /// Writes the columns' widths, visibility and order, keyed by column Name.
        /// </summary>
        public void SaveLayoutToXml(string xmlFile)
        {
            // Writes only each column's name, field, width, visibility and visible index, in an
            // element format of this view's own. DevExpress layout files use its own serializer
            // and also store settings such as sorting. A file from DevExpress therefore does not
            // restore here, and sorting is not saved or restored.
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("GridLayout");
            doc.AppendChild(root);
            foreach (GridColumn column in _columns)
            {
                XmlElement element = doc.CreateElement("Column");
                element.SetAttribute("Name", column.Name ?? "");
                element.SetAttribute("FieldName", column.FieldName ?? "");
                element.SetAttribute("Width", column.Width.ToString(CultureInfo.InvariantCulture));
                element.SetAttribute("Visible", column.Visible ? "true" : "false");
                element.SetAttribute("VisibleIndex", column.VisibleIndex.ToString(CultureInfo.InvariantCulture));
                root.AppendChild(element);
            }
            doc.Save(xmlFile);
        }

        /// <summary>
        /// Applies a layout written by SaveLayoutToXml to the columns that exist now.
        /// </summary>
        public void RestoreLayoutFromXml(string xmlFile)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(xmlFile);
            if (doc.DocumentElement == null)
            {
                return;
            }
            var order = new List<KeyValuePair<GridColumn, int>>();
            _layoutLock++;
            try
            {
                foreach (XmlElement element in doc.DocumentElement.SelectNodes("Column"))
                {
                    string name = element.GetAttribute("Name");
                    string field = element.GetAttribute("FieldName");
                    GridColumn column = _columns.FirstOrDefault(c => name.Length > 0 ? c.Name == name : c.FieldName == field);
                    if (column == null)
                    {
                        continue;
                    }
                    int width;
                    if (int.TryParse(element.GetAttribute("Width"), NumberStyles.Integer, CultureInfo.InvariantCulture, out width))
                    {
                        column.Width = width;
                    }
                    int index;
                    if (!int.TryParse(element.GetAttribute("VisibleIndex"), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                    {
                        index = 0;
                    }
                    order.Add(new KeyValuePair<GridColumn, int>(column, element.GetAttribute("Visible") == "true" ? Math.Max(0, index) : -1));
                }
                foreach (KeyValuePair<GridColumn, int> pair in order.OrderBy(p => p.Value))
                {
                    pair.Key.VisibleIndex = pair.Value;
                }
            }
            finally
            {
                _layoutLock--;
            }
            LayoutChanged();
        }

        #endregion

        #region Cell values and painting

        internal void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex >= _rows.Count || e.ColumnIndex >= _built.Count)
            {
                return;
            }
            object value = GetValue(_rows[e.RowIndex], _built[e.ColumnIndex].FieldName);
            if (value == null && _kinds[e.ColumnIndex] == CellKind.Check)
            {
                value = false;
            }
            e.Value = value;
        }

        internal void OnCellValuePushed(DataGridViewCellValueEventArgs e)
        {
            SetCellValue(e.RowIndex, e.ColumnIndex, e.Value);
        }

        internal void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _rows.Count || e.ColumnIndex < 0 || e.ColumnIndex >= _built.Count || _kinds[e.ColumnIndex] == CellKind.Check)
            {
                return;
            }
            GridColumn column = _built[e.ColumnIndex];
            var lookUp = column.ColumnEdit as RepositoryItemLookUpEdit;
            var imageCombo = column.ColumnEdit as RepositoryItemImageComboBox;
            if (lookUp != null)
            {
                e.Value = lookUp.GetDisplayText(e.Value);
            }
            else if (imageCombo != null)
            {
                e.Value = imageCombo.GetDisplayText(e.Value);
            }
            else
            {
                e.Value = column.DisplayFormat.GetDisplayText(e.Value);
            }
            e.FormattingApplied = true;
        }

        internal void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            if (CustomDrawCell == null || e.RowIndex < 0 || e.RowIndex >= _rows.Count || e.ColumnIndex < 0 || e.ColumnIndex >= _built.Count)
            {
                return;
            }
            var args = new RowCellCustomDrawEventArgs(e.RowIndex, _built[e.ColumnIndex], new AppearanceObject());
            CustomDrawCell(this, args);
            // Only a non-empty BackColor set by the handler is applied, and the cell is then
            // painted as usual. DevExpress also applies the other appearance settings, and lets
            // the handler draw the cell itself and set Handled.
            if (!args.Appearance.BackColor.IsEmpty)
            {
                e.CellStyle.BackColor = args.Appearance.BackColor;
            }
        }

        /// <summary>
        /// Converts an edited value to the property type and writes it through the setter.
        /// </summary>
        private void SetCellValue(int rowHandle, int columnIndex, object value)
        {
            object row = GetRow(rowHandle);
            if (row == null || columnIndex < 0 || columnIndex >= _built.Count)
            {
                return;
            }
            PropertyDescriptor pd = FindProperty(row, _built[columnIndex].FieldName);
            if (pd == null || pd.IsReadOnly)
            {
                return;
            }
            object converted;
            if (!TryConvert(value, pd.PropertyType, out converted))
            {
                return;
            }
            var validate = new BaseContainerValidateEditorEventArgs(converted);
            ValidatingEditor?.Invoke(this, validate);
            // An invalid value is dropped silently here, with no error text and no editor kept
            // open. DevExpress by default shows the error and keeps the editor active until the
            // value is corrected or the edit is cancelled.
            if (!validate.Valid)
            {
                return;
            }
            if (Equals(pd.GetValue(row), validate.Value))
            {
                return;
            }
            pd.SetValue(row, validate.Value);
            // Raised right after each single cell write. DevExpress raises RowUpdated when the
            // row's changes are committed, such as when focus leaves the modified row.
            RowUpdated?.Invoke(this, new RowObjectEventArgs(rowHandle, row));
            GridDataGridView grid = Grid;
            if (grid != null)
            {
                grid.Invalidate();
            }
        }

        private static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            Type underlying = Nullable.GetUnderlyingType(type);
            Type target = underlying ?? type;
            bool nullable = underlying != null || !type.IsValueType;
            if (value is DBNull)
            {
                value = null;
            }
            var text = value as string;
            if (text != null && target != typeof(string))
            {
                text = text.Trim();
                value = text.Length == 0 ? null : text;
            }
            if (value == null)
            {
                return nullable;
            }
            try
            {
                if (target.IsInstanceOfType(value))
                {
                    result = value;
                }
                else if (target == typeof(string))
                {
                    result = Convert.ToString(value, CultureInfo.CurrentCulture);
                }
                else if (target.IsEnum)
                {
                    result = text != null ? Enum.Parse(target, text, true) : Enum.ToObject(target, value);
                }
                else if (text != null && IsNumeric(target))
                {
                    decimal number;
                    NumberStyles styles = NumberStyles.Float | NumberStyles.AllowThousands;
                    if (!decimal.TryParse(text, styles, CultureInfo.CurrentCulture, out number) && !decimal.TryParse(text, styles, CultureInfo.InvariantCulture, out number))
                    {
                        return false;
                    }
                    result = Convert.ChangeType(number, target, CultureInfo.InvariantCulture);
                }
                else if (text != null)
                {
                    result = TypeDescriptor.GetConverter(target).ConvertFromString(null, CultureInfo.CurrentCulture, text);
                }
                else
                {
                    result = Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
                }
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }

        private static bool IsNumeric(Type type)
        {
            return (type.IsPrimitive && type != typeof(bool) && type != typeof(char) && type != typeof(IntPtr) && type != typeof(UIntPtr)) || type == typeof(decimal);
        }

        #endregion
    }

    /// <summary>
    /// A text cell whose edited text is handed to the view unparsed (the view converts it).
    /// </summary>
    internal class GridTextCell : DataGridViewTextBoxCell
    {
        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            return formattedValue;
        }
    }

    /// <summary>
    /// A cell of a RepositoryItemLookUpEdit column: shows the display text and edits through a
    /// drop-down list of the repository item's DataSource (Mono's combo box cell ignores
    /// DisplayMember, so this one is made from a text cell).
    /// </summary>
    internal class GridLookUpCell : GridTextCell
    {
        public override Type EditType
        {
            get { return typeof(LookUpEditingControl); }
        }

        private RepositoryItemLookUpEdit LookUp
        {
            get
            {
                var column = OwningColumn != null ? OwningColumn.Tag as GridColumn : null;
                return column != null ? column.ColumnEdit as RepositoryItemLookUpEdit : null;
            }
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            var control = DataGridView.EditingControl as LookUpEditingControl;
            if (control != null)
            {
                control.Fill(LookUp, GetValue(rowIndex));
            }
        }

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            RepositoryItemLookUpEdit lookUp = LookUp;
            return lookUp != null ? lookUp.GetValueByDisplayText(formattedValue as string) : formattedValue;
        }
    }

    /// <summary>
    /// A check box cell that the view toggles on click (Mono's own toggling is switched off).
    /// </summary>
    internal class GridCheckCell : DataGridViewCheckBoxCell
    {
        protected override void OnContentClick(DataGridViewCellEventArgs e)
        {
        }
    }

    internal class LookUpEditingControl : ComboBox, IDataGridViewEditingControl
    {
        public LookUpEditingControl()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            SelectionChangeCommitted += (s, e) =>
            {
                EditingControlValueChanged = true;
                DataGridView grid = EditingControlDataGridView;
                if (grid != null && IsHandleCreated)
                {
                    BeginInvoke((Action)(() => grid.EndEdit()));
                }
            };
        }

        public DataGridView EditingControlDataGridView { get; set; }

        public object EditingControlFormattedValue
        {
            get { return GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Formatting); }
            set
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].ToString() == value as string)
                    {
                        SelectedIndex = i;
                    }
                }
            }
        }

        public int EditingControlRowIndex { get; set; }

        public bool EditingControlValueChanged { get; set; }

        public Cursor EditingPanelCursor
        {
            get { return Cursors.Default; }
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        internal void Fill(RepositoryItemLookUpEdit lookUp, object value)
        {
            Items.Clear();
            if (lookUp == null)
            {
                return;
            }
            foreach (KeyValuePair<object, string> pair in lookUp.GetItems())
            {
                int index = Items.Add(new LookUpEntry(pair.Key, pair.Value));
                if (Equals(pair.Key, value))
                {
                    SelectedIndex = index;
                }
            }
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
        }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            Keys key = keyData & Keys.KeyCode;
            return key == Keys.Up || key == Keys.Down || key == Keys.Home || key == Keys.End || !dataGridViewWantsInputKey;
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return SelectedItem != null ? SelectedItem.ToString() : "";
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }
    }
}
