// Stand-in for DevExpress WinForms (XtraGrid BandedGridView): only what TallaNix calls, built on System.Windows.Forms.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Views.BandedGrid
{
    /// <summary>
    /// A grid view whose columns sit in bands. The grid has one header row, so each column's
    /// header is its band captions joined (parent first), followed by the column caption when
    /// column headers are shown; columns appear in band order.
    /// </summary>
    public class BandedGridView : GridView
    {
        public BandedGridView()
        {
            Bands = new GridBandCollection(this, null);
        }

        public new BandedGridColumnCollection Columns
        {
            get { return (BandedGridColumnCollection)base.Columns; }
        }

        public new BandedGridOptionsView OptionsView
        {
            get { return (BandedGridOptionsView)base.OptionsView; }
        }

        public GridBandCollection Bands { get; }

        internal override GridColumnCollection CreateColumnCollection()
        {
            return new BandedGridColumnCollection(this);
        }

        internal override GridOptionsView CreateOptionsView()
        {
            return new BandedGridOptionsView(this);
        }

        /// <summary>
        /// In DevExpress, band headers and column headers each have their own switch and header
        /// row; here either switch turns on the one shared header row.
        /// </summary>
        internal override bool HeadersVisible
        {
            get { return OptionsView.ShowColumnHeaders || (OptionsView.ShowBands && Bands.Count > 0); }
        }

        internal override List<GridColumn> GetShownColumns()
        {
            if (Bands.Count == 0)
            {
                return base.GetShownColumns();
            }
            var shown = new List<GridColumn>();
            AddBandColumns(Bands, shown);
            return shown;
        }

        private void AddBandColumns(GridBandCollection bands, List<GridColumn> shown)
        {
            foreach (GridBand band in bands)
            {
                shown.AddRange(band.Columns.Where(c => c.Visible && c.View == this && !shown.Contains(c)));
                AddBandColumns(band.Children, shown);
            }
        }

        /// <summary>
        /// DevExpress draws bands as header rows above their columns; this stub has no band row and
        /// instead prefixes each column header with its band chain, with line breaks in captions
        /// turned into spaces. For example, band A holding band B holding column C gives "A / B /
        /// C".
        /// </summary>
        internal override string GetHeaderText(GridColumn column)
        {
            var banded = column as BandedGridColumn;
            if (!OptionsView.ShowBands || banded == null || banded.OwnerBand == null)
            {
                return base.GetHeaderText(column);
            }
            var parts = new List<string>();
            for (GridBand band = banded.OwnerBand; band != null; band = band.ParentBand)
            {
                parts.Insert(0, (band.Caption ?? "").Replace("\n", " "));
            }
            if (OptionsView.ShowColumnHeaders)
            {
                parts.Add(base.GetHeaderText(column));
            }
            return string.Join(" / ", parts);
        }
    }

    public class BandedGridColumn : GridColumn
    {
        public GridBand OwnerBand { get; internal set; }
    }

    public class BandedGridColumnCollection : GridColumnCollection
    {
        internal BandedGridColumnCollection(GridView view)
            : base(view)
        {
        }

        public new BandedGridColumn AddField(string fieldName)
        {
            return (BandedGridColumn)base.AddField(fieldName);
        }

        internal override GridColumn CreateColumn()
        {
            return new BandedGridColumn();
        }
    }

    public class BandedGridOptionsView : GridOptionsView
    {
        private bool _showBands = true;

        internal BandedGridOptionsView(GridView view)
            : base(view)
        {
        }

        public bool ShowBands
        {
            get { return _showBands; }
            set { _showBands = value; View.LayoutChanged(); }
        }
    }

    public class GridBand
    {
        private string _caption;

        /// <summary>
        /// Unlike DevExpress, where a GridBand can be created with new and then added, bands here
        /// come only from AddBand.
        /// </summary>
        internal GridBand(BandedGridView view, GridBand parent, string caption)
        {
            View = view;
            ParentBand = parent;
            _caption = caption;
            Children = new GridBandCollection(view, this);
            Columns = new GridBandColumnCollection(this);
            AppearanceHeader = new AppearanceObject();
        }

        internal BandedGridView View { get; }

        public GridBand ParentBand { get; }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; View.LayoutChanged(); }
        }

        public GridBandCollection Children { get; }

        public GridBandColumnCollection Columns { get; }

        public AppearanceObject AppearanceHeader { get; }
    }

    public class GridBandCollection : IEnumerable<GridBand>
    {
        private readonly List<GridBand> _items = new List<GridBand>();
        private readonly BandedGridView _view;
        private readonly GridBand _parent;

        internal GridBandCollection(BandedGridView view, GridBand parent)
        {
            _view = view;
            _parent = parent;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public GridBand this[int index]
        {
            get { return _items[index]; }
        }

        public GridBand AddBand(string caption)
        {
            var band = new GridBand(_view, _parent, caption);
            _items.Add(band);
            _view.LayoutChanged();
            return band;
        }

        public void Clear()
        {
            _items.Clear();
            _view.LayoutChanged();
        }

        public IEnumerator<GridBand> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class GridBandColumnCollection : IEnumerable<BandedGridColumn>
    {
        private readonly List<BandedGridColumn> _items = new List<BandedGridColumn>();
        private readonly GridBand _band;

        internal GridBandColumnCollection(GridBand band)
        {
            _band = band;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public BandedGridColumn this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Moves the column into this band.
        /// </summary>
        public void Add(BandedGridColumn column)
        {
            if (column.OwnerBand != null)
            {
                column.OwnerBand.Columns._items.Remove(column);
            }
            _items.Add(column);
            column.OwnerBand = _band;
            _band.View.LayoutChanged();
        }

        public IEnumerator<BandedGridColumn> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
