// Stand-in for DevExpress WinForms (XtraGrid): only what TallaNix calls, built on System.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode
    {
        Default,
        Value,
        DisplayText,
        Custom
    }

    /// <summary>
    /// Hosts the grid of its MainView: a caption label on top and a virtual-mode DataGridView whose
    /// row index is the row handle.
    /// </summary>
    public class GridControl : Control, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;

        private BaseView _mainView;
        private object _dataSource;

        public GridControl()
        {
            ViewCollection = new List<BaseView>();
            RepositoryItems = new List<RepositoryItem>();
            Grid = new GridDataGridView(this);
            CaptionLabel = new Label { Dock = DockStyle.Top, Height = 22, TextAlign = ContentAlignment.MiddleCenter, Visible = false, BorderStyle = BorderStyle.FixedSingle };
            Controls.Add(Grid);
            Controls.Add(CaptionLabel);
            Size = new Size(400, 200);
        }

        internal GridDataGridView Grid { get; }

        internal Label CaptionLabel { get; }

        public List<BaseView> ViewCollection { get; }

        public List<RepositoryItem> RepositoryItems { get; }

        public BaseView MainView
        {
            get { return _mainView; }
            set
            {
                if (ReferenceEquals(_mainView, value))
                {
                    return;
                }
                _mainView = value;
                if (value != null)
                {
                    if (value.GridControl == null)
                    {
                        value.GridControl = this;
                    }
                    value.Attach(_dataSource);
                }
            }
        }

        /// <summary>
        /// Usually a BindingSource; assigning the same source again just refreshes the rows.
        /// </summary>
        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                if (_mainView != null)
                {
                    _mainView.SetDataSource(value);
                }
            }
        }

        internal void UpdateCaption(bool show, string text)
        {
            CaptionLabel.Text = text ?? "";
            CaptionLabel.Visible = show && !string.IsNullOrEmpty(text);
        }

        void ISupportInitialize.BeginInit()
        {
        }

        /// <summary>
        /// BeginInit and EndInit do nothing here, so changes apply at once, unlike DevExpress's
        /// GridControl, which defers updates until EndInit.
        /// </summary>
        void ISupportInitialize.EndInit()
        {
        }
    }

    /// <summary>
    /// The DataGridView inside GridControl. Mouse handling is routed through the main view: the
    /// view's MouseDown fires first, a right click leaves the selection alone, and a left drag
    /// selects a range (Mono's grid has no drag selection of its own).
    /// </summary>
    internal class GridDataGridView : DataGridView
    {
        private readonly GridControl _owner;

        public GridDataGridView(GridControl owner)
        {
            _owner = owner;
            Dock = DockStyle.Fill;
            VirtualMode = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            AllowUserToOrderColumns = false;
            RowHeadersWidth = 24;
            BackgroundColor = SystemColors.Window;
            CellValueNeeded += (s, e) => Call(v => v.OnCellValueNeeded(e));
            CellValuePushed += (s, e) => Call(v => v.OnCellValuePushed(e));
            CellFormatting += (s, e) => Call(v => v.OnCellFormatting(e));
            CellPainting += (s, e) => Call(v => v.OnCellPainting(e));
            CurrentCellChanged += (s, e) => Call(v => v.OnCurrentCellChanged());
            SelectionChanged += (s, e) => Call(v => v.CheckSelectionChanged());
            ColumnHeaderMouseClick += (s, e) => Call(v => v.OnColumnHeaderClick(e));
            ColumnWidthChanged += (s, e) => Call(v => v.OnColumnWidthChanged(e));
            DataError += (s, e) => e.ThrowException = false;
        }

        internal bool InHandleCreated { get; private set; }

        private GridView View
        {
            get { return _owner.MainView as GridView; }
        }

        private void Call(Action<GridView> action)
        {
            GridView view = View;
            if (view != null)
            {
                action(view);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            InHandleCreated = true;
            try
            {
                base.OnHandleCreated(e);
            }
            finally
            {
                InHandleCreated = false;
            }
            Call(v => v.SyncCurrentFromSource());
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            GridView view = View;
            if (view == null)
            {
                base.OnMouseDown(e);
                return;
            }
            view.RaiseMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                base.OnMouseDown(e);
                view.BeginDrag(e.Location);
            }
            else
            {
                EndEdit();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left)
            {
                Call(v => v.DragTo(e.Location));
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            GridView view = View;
            if (view != null && e.Button == MouseButtons.Left)
            {
                view.DragTo(e.Location);
            }
            base.OnMouseUp(e);
            if (view != null)
            {
                view.RaiseMouseUp(e);
                if (e.Button == MouseButtons.Left)
                {
                    view.EndDrag(e.Location);
                }
            }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        private string _caption;
        private string _name;
        private string _fieldName;
        private int _visibleIndex = -1;
        private int _width = 75;
        private int _minWidth;
        private int _maxWidth;
        private string _toolTip;
        private RepositoryItem _columnEdit;

        public GridColumn()
        {
            OptionsColumn = new OptionsColumn(this);
            // Only AppearanceCell is wired to Changed, so a change to AppearanceHeader calls no
            // LayoutChanged by itself, whereas DevExpress repaints on a change to either
            // appearance.
            AppearanceHeader = new AppearanceObject();
            AppearanceCell = new AppearanceObject();
            AppearanceCell.Changed += (s, e) => Changed();
            DisplayFormat = new FormatInfo();
            ImageIndex = -1;
        }

        internal GridView View { get; set; }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; Changed(); }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; Changed(); }
        }

        /// <summary>
        /// The name of the row object's property shown in this column.
        /// </summary>
        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; Changed(); }
        }

        public bool Visible
        {
            get { return _visibleIndex >= 0; }
            set
            {
                if (value == Visible)
                {
                    return;
                }
                VisibleIndex = value ? int.MaxValue : -1;
            }
        }

        /// <summary>
        /// Position among the visible columns; -1 hides the column.
        /// </summary>
        public int VisibleIndex
        {
            get { return _visibleIndex; }
            set
            {
                if (View != null)
                {
                    View.SetColumnVisibleIndex(this, value);
                }
                else
                {
                    _visibleIndex = value;
                }
            }
        }

        internal int VisibleIndexRaw
        {
            get { return _visibleIndex; }
            set { _visibleIndex = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; Changed(); }
        }

        internal int WidthRaw
        {
            set { _width = value; }
        }

        public int MinWidth
        {
            get { return _minWidth; }
            set { _minWidth = value; Changed(); }
        }

        public int MaxWidth
        {
            get { return _maxWidth; }
            set { _maxWidth = value; Changed(); }
        }

        public object Tag { get; set; }

        public string ToolTip
        {
            get { return _toolTip; }
            set { _toolTip = value; Changed(); }
        }

        public ColumnSortMode SortMode { get; set; }

        public OptionsColumn OptionsColumn { get; }

        public RepositoryItem ColumnEdit
        {
            get { return _columnEdit; }
            set { _columnEdit = value; Changed(); }
        }

        public int ImageIndex { get; set; }

        public StringAlignment ImageAlignment { get; set; }

        public AppearanceObject AppearanceHeader { get; }

        public AppearanceObject AppearanceCell { get; }

        public FormatInfo DisplayFormat { get; }

        internal void Changed()
        {
            if (View != null)
            {
                View.LayoutChanged();
            }
        }
    }

    public class OptionsColumn
    {
        private readonly GridColumn _owner;
        private bool _readOnly;
        private bool _allowEdit = true;

        internal OptionsColumn(GridColumn owner)
        {
            _owner = owner;
            ShowCaption = true;
            AllowSize = true;
            AllowSort = DefaultBoolean.Default;
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; _owner.Changed(); }
        }

        public bool AllowEdit
        {
            get { return _allowEdit; }
            set { _allowEdit = value; _owner.Changed(); }
        }

        public bool ShowCaption { get; set; }

        public bool FixedWidth { get; set; }

        public bool AllowSize { get; set; }

        public DefaultBoolean AllowSort { get; set; }
    }

    public class GridColumnCollection : IEnumerable<GridColumn>
    {
        private readonly List<GridColumn> _items = new List<GridColumn>();

        internal GridColumnCollection(GridView view)
        {
            View = view;
        }

        internal GridView View { get; }

        public int Count
        {
            get { return _items.Count; }
        }

        public GridColumn this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Adds a hidden column bound to the property fieldName.
        /// </summary>
        public GridColumn AddField(string fieldName)
        {
            GridColumn column = CreateColumn();
            column.FieldName = fieldName;
            Add(column);
            return column;
        }

        public GridColumn AddVisible(string fieldName)
        {
            GridColumn column = AddField(fieldName);
            column.Visible = true;
            return column;
        }

        public void Add(GridColumn column)
        {
            _items.Add(column);
            column.View = View;
            View.OnColumnAdded(column);
        }

        public void AddRange(GridColumn[] columns)
        {
            foreach (GridColumn column in columns)
            {
                Add(column);
            }
        }

        public void Clear()
        {
            foreach (GridColumn column in _items)
            {
                column.View = null;
            }
            _items.Clear();
            View.LayoutChanged();
        }

        internal virtual GridColumn CreateColumn()
        {
            return new GridColumn();
        }

        public IEnumerator<GridColumn> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode
    {
        Default,
        ShowAlways,
        Never
    }

    public abstract class BaseView : Component, ISupportInitialize
    {
        private string _viewCaption;

        public string Name { get; set; }

        public string ViewCaption
        {
            get { return _viewCaption; }
            set { _viewCaption = value; OnViewCaptionChanged(); }
        }

        public GridControl GridControl { get; set; }

        internal abstract void Attach(object dataSource);

        internal abstract void SetDataSource(object dataSource);

        internal abstract void OnViewCaptionChanged();

        internal abstract void BeginInitCore();

        internal abstract void EndInitCore();

        void ISupportInitialize.BeginInit()
        {
            BeginInitCore();
        }

        void ISupportInitialize.EndInit()
        {
            EndInitCore();
        }
    }

    public class GridCell
    {
        public GridCell(int rowHandle, GridColumn column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }

        public GridColumn Column { get; }
    }

    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(int rowHandle, GridColumn column, AppearanceObject appearance)
        {
            RowHandle = rowHandle;
            Column = column;
            Appearance = appearance;
        }

        public int RowHandle { get; }

        public GridColumn Column { get; }

        /// <summary>
        /// BackColor set here colours the painted cell.
        /// </summary>
        public AppearanceObject Appearance { get; }
    }

    public class CustomColumnSortEventArgs : EventArgs
    {
        public CustomColumnSortEventArgs(GridColumn column, object value1, object value2)
        {
            Column = column;
            Value1 = value1;
            Value2 = value2;
        }

        public GridColumn Column { get; }

        public object Value1 { get; }

        public object Value2 { get; }

        public int Result { get; set; }

        public bool Handled { get; set; }
    }

    public class RowObjectEventArgs : EventArgs
    {
        public RowObjectEventArgs(int rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }

        public int RowHandle { get; }

        public object Row { get; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        internal GridHitInfo(Point hitPoint)
        {
            HitPoint = hitPoint;
            RowHandle = GridControl.InvalidRowHandle;
        }

        /// <summary>
        /// The data row under the point, or GridControl.InvalidRowHandle.
        /// </summary>
        public int RowHandle { get; internal set; }

        public GridColumn Column { get; internal set; }

        public Point HitPoint { get; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum GridMultiSelectMode
    {
        RowSelect,
        CellSelect,
        CheckBoxRowSelect
    }

    public class GridOptionsBehavior
    {
        private readonly GridView _view;
        private bool _editable = true;

        internal GridOptionsBehavior(GridView view)
        {
            _view = view;
            AllowAddRows = DefaultBoolean.Default;
            AllowDeleteRows = DefaultBoolean.Default;
            AutoPopulateColumns = true;
        }

        public bool Editable
        {
            get { return _editable; }
            set { _editable = value; _view.LayoutChanged(); }
        }

        public DefaultBoolean AllowAddRows { get; set; }

        public DefaultBoolean AllowDeleteRows { get; set; }

        public bool AutoPopulateColumns { get; set; }

        public EditorShowMode EditorShowMode { get; set; }
    }

    public class GridOptionsSelection
    {
        private readonly GridView _view;
        private bool _multiSelect;
        private GridMultiSelectMode _multiSelectMode;

        internal GridOptionsSelection(GridView view)
        {
            _view = view;
        }

        public bool MultiSelect
        {
            get { return _multiSelect; }
            set { _multiSelect = value; _view.LayoutChanged(); }
        }

        public GridMultiSelectMode MultiSelectMode
        {
            get { return _multiSelectMode; }
            set { _multiSelectMode = value; _view.LayoutChanged(); }
        }
    }

    public class GridOptionsView
    {
        private readonly GridView _view;
        private bool _showColumnHeaders = true;
        private bool _showIndicator = true;
        private bool _showViewCaption;

        internal GridOptionsView(GridView view)
        {
            _view = view;
            ShowGroupPanel = true;
        }

        internal GridView View
        {
            get { return _view; }
        }

        public bool ShowColumnHeaders
        {
            get { return _showColumnHeaders; }
            set { _showColumnHeaders = value; _view.LayoutChanged(); }
        }

        public bool ShowIndicator
        {
            get { return _showIndicator; }
            set { _showIndicator = value; _view.LayoutChanged(); }
        }

        public bool ShowViewCaption
        {
            get { return _showViewCaption; }
            set { _showViewCaption = value; _view.LayoutChanged(); }
        }

        public bool ShowGroupPanel { get; set; }

        /// <summary>
        /// Starts false here; in DevExpress ColumnAutoWidth defaults to true.
        /// </summary>
        public bool ColumnAutoWidth { get; set; }

        public bool AllowHtmlDrawHeaders { get; set; }

        public bool EnableAppearanceEvenRow { get; set; }

        public bool RowAutoHeight { get; set; }

        public bool ShowAutoFilterRow { get; set; }

        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
    }

    public class GridOptionsCustomization
    {
        /// <summary>
        /// Both options start false here, while DevExpress defaults AllowColumnMoving and
        /// AllowQuickHideColumns to true.
        /// </summary>
        public bool AllowColumnMoving { get; set; }

        public bool AllowQuickHideColumns { get; set; }
    }

    public class GridOptionsDetail
    {
        /// <summary>
        /// Starts false here; DevExpress defaults EnableMasterViewMode to true.
        /// </summary>
        public bool EnableMasterViewMode { get; set; }
    }

    public class GridOptionsHint
    {
        /// <summary>
        /// Starts false here; DevExpress defaults ShowColumnHeaderHints to true.
        /// </summary>
        public bool ShowColumnHeaderHints { get; set; }
    }
}
