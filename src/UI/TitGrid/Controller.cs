/*
 * Binds the shared server model's Tit collection to a DevExpress grid and reports changes of the
 * current row through the CurrItemChanged event. CreateView must run before Initialize, because
 * Initialize configures the grid through the view it made, and WriteUi then binds the data.
 * Current-row changes from the binding source are not raised directly: they are ordered through a
 * lagged execution manager whose callback posts OnCurrItemChanged to the main form. A right-click
 * builds a context menu that can assign the clicked Tit to one of the shared bookmark slots, and
 * the bookmark column's custom sort puts unbookmarked rows last.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using TallaNix.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Menu;
using DevExpress.Utils.Menu;
using TallaNix.UI.Services;

namespace TallaNix.UI.TitGrid
{
    public partial class Controller : IContentController, IItemsViewImplementation
    {
        /// <summary>
        /// Shared application singleton, taken once in the constructor; it supplies the server
        /// model, the grid modes, the bookmark array and the refresh and settings notifications.
        /// </summary>
        private readonly AppInfrastructure _infr;
        private View _view;
        /// <summary>
        /// While true, OnCurrItemChanged returns without raising CurrItemChanged; WriteUi sets it
        /// around rebinding and clears it in a finally block.
        /// </summary>
        private bool _lockEvents;

        /// <summary>
        /// Built with UiInvokeOnCurrItemChanged as its callback, so each ordered execution ends in
        /// a posted call to OnCurrItemChanged on the UI thread.
        /// </summary>
        private readonly LaggedExecutionManager _currentItemChangedExecutionManager;
        /// <summary>
        /// Kept so the custom sort handler can recognise the bookmark column by reference; it is
        /// assigned in BuildColumns.
        /// </summary>
        private GridColumn _bookmarkColumn;

        public Controller()
        {
            _infr = AppInfrastructure.Instance;
            _currentItemChangedExecutionManager = new LaggedExecutionManager(UiInvokeOnCurrItemChanged);
        }

        public View View { get { return _view; } }
        Control IContentController.View { get { return _view; } }

        public ServerModel ServerModel { get; private set; }

        public event EventHandler CurrItemChanged;

        public void CreateView()
        {
            View view = new View();
            SetView(view);
            view.SetController(this);
        }

        private void SetView(View view)
        {
            _view = view;
        }

        public void Initialize()
        {
            // The view must be initialized before its gridView1 and binding source are configured
            // here.
            _view.Initialize();

            var gv = _view.gridView1;

            // Options
            gv.OptionsBehavior.Editable = false;
            gv.OptionsBehavior.AllowAddRows = DefaultBoolean.False;
            gv.OptionsBehavior.AllowDeleteRows = DefaultBoolean.False;
            gv.OptionsBehavior.AutoPopulateColumns = false; // !! Иначе выдает дубликаты столбцов
            gv.OptionsBehavior.EditorShowMode = EditorShowMode.Click;

            // Selection
            gv.OptionsSelection.MultiSelect = true;
            gv.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect; // Режим выбора: RowSelect - выбора целой строки

            // View
            gv.OptionsView.ShowGroupPanel = false;
            gv.OptionsView.ColumnAutoWidth = true;
            gv.OptionsView.AllowHtmlDrawHeaders = true;
            gv.OptionsView.EnableAppearanceEvenRow = true;
            gv.OptionsView.RowAutoHeight = true;
            gv.OptionsView.ShowAutoFilterRow = true;

            gv.OptionsCustomization.AllowColumnMoving = false;
            gv.OptionsCustomization.AllowQuickHideColumns = false;

            gv.OptionsDetail.EnableMasterViewMode = false;

            gv.OptionsHint.ShowColumnHeaderHints = true;

            gv.MouseDown += gridView_MouseDown;

            // Runs after the fixed options, so the infrastructure's multi-select and editor-show
            // modes replace the two set above; the settings listener reapplies them on every
            // settings change.
            ApplyGlobalSettings();

            // Bindings
            _view.itemsBindingSource.CurrentChanged += itemsBindingSource_CurrentChanged;
            _infr.SettingsChanged.AddListener((x1, x2) => ApplyGlobalSettings());
            _infr.RefreshViews += OnRefreshViews;

            // Columns
            BuildColumns();

            gv.CustomDrawCell += gridView_CustomDrawCell;
            gv.CustomColumnSort += GridView_CustomColumnSort; // Сортировка по закладке: пустые позиции отправляются на дно
        }

        /// <summary>
        /// Only the bookmark column is handled, and only when at least one value is null. Null
        /// versus 3 gives 1 and 3 versus null gives -1, so empty slots sort after numbered ones;
        /// two nulls give 0; two numbers are left to the grid's default comparison.
        /// </summary>
        private void GridView_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column == _bookmarkColumn)
            {
                if (e.Value1 == null)
                {
                    e.Result = e.Value2 == null ? 0 : 1;
                    e.Handled = true;
                }
                else if (e.Value2 == null)
                {
                    e.Result = -1;
                    e.Handled = true;
                }
            }
        }

        private void OnRefreshViews(object sender, EventArgs e)
        {
            // A global refresh request rereads the bound items without rebinding the data source.
            ResetItems();
        }

        private void ApplyGlobalSettings()
        {
            var gv = _view.gridView1;

            gv.OptionsSelection.MultiSelectMode = _infr.GridMultiSelectMode;
            gv.OptionsBehavior.EditorShowMode = _infr.GridEditorShowMode;
        }

        public void WriteUi()
        {
            _lockEvents = true;
            try
            {
                // The model is read once, stored in ServerModel and used through the local copy
                // for the rest of the method.
                ServerModel sm = ServerModel = _infr.ServerModel;

                _view.itemsBindingSource.DataSource = null; // сброс
                // With no model the binding source stays empty, and the grid keeps its previous
                // data source.
                if (sm == null) return;
                _view.itemsBindingSource.DataSource = sm.TitCollection;
                _view.gridControl.DataSource = _view.itemsBindingSource;

                // Установить текущий элемент и отыграть логику в текущем контроллере
                CurrItem = sm.TitCollection.Count > 0 ? sm.TitCollection[0] : null;
                OnCurrItemChanged();
            }
            finally
            {
                _lockEvents = false;
            }
        }

        /// <summary>
        /// Reads and moves the binding source's Position; the getter yields null when there is no
        /// current object or it is not a Tit.
        /// </summary>
        public Tit CurrItem
        {
            get { return _view.itemsBindingSource.Current as Tit; }
            set
            {
                Tit tit = _view.itemsBindingSource.Current as Tit;
                // Assigning the current item again does nothing. Null leaves the position
                // unchanged, and an item not in the list (IndexOf gives -1) is ignored.
                if (value == tit) return;

                if (value != null)
                {
                    int index = _view.itemsBindingSource.IndexOf(value);
                    if (index >= 0) _view.itemsBindingSource.Position = index;
                }
            }
        }

        internal void OnCurrItemChanged()
        {
            if (_lockEvents) return;
            var handler = CurrItemChanged;
            // The event is raised with a null sender.
            if (!ReferenceEquals(handler, null)) handler(null, EventArgs.Empty);
        }

        private void itemsBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            // Position changes from the binding source are deferred instead of raised inline.
            OrderOnCurrItemChanged();
        }

        // Отложенное событие, чтобы debug оказался в ui-потоке
        internal void OrderOnCurrItemChanged()
        {
            _currentItemChangedExecutionManager.OrderExecution();
        }

        private void UiInvokeOnCurrItemChanged()
        {
            UiInvoke(OnCurrItemChanged);
        }

        protected void UiInvoke(Action action)
        {
            // BeginInvoke queues the action on the main form's thread and returns without waiting
            // for it.
            _infr.MainForm.BeginInvoke(action);
        }

        // ---
        DevExpress.XtraGrid.Views.Grid.GridView IItemsViewImplementation.GridView { get { return _view.gridView1; } }
        void IItemsViewImplementation.ResetView() { ResetItems(); }

        /// <summary>
        /// Unlike ResetCurrentItem alone, this also raises CurrItemChanged at once, unless events
        /// are locked.
        /// </summary>
        public void ResetCurrentItemAndDependentUi()
        {
            ResetCurrentItem();
            OnCurrItemChanged();
        }

        public void ResetCurrentItem()
        {
            _view.itemsBindingSource.ResetCurrentItem();
        }

        // ---

        internal void ResetItems()
        {
            // The false argument tells bound controls that only values changed and the schema is
            // the same, so rows are reread and the columns are kept.
            _view.itemsBindingSource.ResetBindings(false);
        }

        // ---
        private void BuildColumns()
        {
            var gv = _view.gridView1;
            // Clearing first means that calling this again rebuilds the columns instead of adding
            // them twice.
            gv.Columns.Clear();

            // Bookmark
            GridColumn col = _bookmarkColumn = gv.Columns.AddVisible("BookmarkNum");
            col.Name = "BookmarkNum";
            col.Caption = "#";
            col.Width = 30;
            col.MaxWidth = 30;
            col.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            col.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
            // A custom sort mode is what makes the grid consult GridView_CustomColumnSort for this
            // column.
            col.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            col.ToolTip = "Закладка";

            // Icon
            RepositoryItemImageComboBox cb = _view.repositoryItemImageComboBox1;
            col = gv.Columns.AddVisible("IsModified");
            col.Name = "IsModified";
            col.Caption = "Статус";
            col.Width = 25;
            col.ColumnEdit = cb;
            col.ImageIndex = 36;
            col.ImageAlignment = StringAlignment.Center;
            col.OptionsColumn.ShowCaption = false;
            col.OptionsColumn.FixedWidth = true;
            col.OptionsColumn.AllowSize = false;
            col.OptionsColumn.AllowSort = DefaultBoolean.True;
            col.ToolTip = "Статус: Данные отредактированы";

            col = gv.Columns.AddVisible("AlarmCount");
            col.Name = "AlarmCount";
            col.Caption = "Количество уставок";
            col.Width = 40;
            col.MaxWidth = 60;

            col = gv.Columns.AddVisible("ObjectName");
            col.Name = "ObjectName";
            col.Caption = "Наименование объекта";
            col.Width = 200;

            // The column's Name differs from its bound field, so a lookup by name needs "TitAdr".
            col = gv.Columns.AddVisible("AdrPresentation");
            col.Name = "TitAdr";
            col.Caption = "К:КП:Об";
            col.Width = 80;
            col.MaxWidth = 100;
        }


        // ----------------------------------------------------------------------------
        private void gridView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            GridView gv = _view.gridView1;
            GridHitInfo hi = gv.CalcHitInfo(new Point(e.X, e.Y));
            var selectedRowsCount = gv.SelectedRowsCount;
            int rowHandle = hi.RowHandle;
            // Clicks outside data rows give a negative handle, and then item is null.
            var item = gv.GetRow(rowHandle) as Tit;

            // This batch reselection runs only for a click on a data row while several rows are
            // selected in check-box selection mode.
            if (rowHandle >= 0 && selectedRowsCount > 1 && gv.OptionsSelection.MultiSelectMode == GridMultiSelectMode.CheckBoxRowSelect)
            {
                // для ускорения процесса, выполняем массовый SelectRow
                gv.BeginSelection();
                try
                {
                    int[] rows = gv.GetSelectedRows();
                    foreach (int i in rows)
                        gv.SelectRow(i);
                }
                finally
                {
                    gv.EndSelection();
                }
            }

            GridViewMenu menu = CreateMenu(hi, item, selectedRowsCount);
            // If there is no menu to show, focus and selection are left untouched.
            if (menu == null || menu.Items.Count == 0) return;

            gv.FocusedRowHandle = rowHandle;
            if (!ReferenceEquals(hi.Column, null))
                gv.FocusedColumn = hi.Column;

            // With at most one row selected, selection collapses to the clicked row so the menu
            // acts on it; a multi-row selection is kept.
            if (selectedRowsCount <= 1)
            {
                gv.ClearSelection();
                gv.SelectRow(rowHandle);
            }

            menu.Show(hi.HitPoint);
        }

        private GridViewMenu CreateMenu(GridHitInfo hi, Tit item, int selectedRowsCount)
        {
            GridView gv = _view.gridView1;

            int rowHandle = hi.RowHandle;
            GridColumn col = hi.Column;

            // A column whose Tag holds a helper may supply its own menu, and the bookmark items
            // are appended to it.
            GridColumnHelperBase mh = col == null ? null : col.Tag as GridColumnHelperBase;

            GridViewMenu menu = null;
            if (mh != null)
            {
                menu = mh.TryCreateMenu(item, rowHandle);
            }
            // Falls back to an empty grid menu when the column has no helper or the helper returns
            // null.
            menu = menu ?? new GridViewMenu(gv);
            menu.Init(hi);

            if (rowHandle >= 0)
            {
                // Bookmark items are added only for a single data row, because each click assigns
                // exactly one Tit.
                if (selectedRowsCount <= 1)
                {
                    // One item per slot in the shared array, so with 10 slots the captions run
                    // from "Закладка #0" to "Закладка #9".
                    for (int i = 0; i < _infr.TitBookmarks.Length; i++)
                    {
                        DXMenuItem mi = new DXMenuItem {Caption = "Закладка #" + i};
                        // The for loop shares one i, so j gives each click handler its own slot
                        // index instead of the final value of i.
                        int j = i;
                        mi.Click += (s, ea) =>
                        {
                            // Assigning a slot first empties the slot the item already held and
                            // clears BookmarkNum on the Tit that held the new slot, so a slot never
                            // points to two objects and an object never holds two slots.
                            if (item.BookmarkNum.HasValue) _infr.TitBookmarks[item.BookmarkNum.Value] = null;
                            Tit oldTit = _infr.TitBookmarks[j];
                            if (!ReferenceEquals(oldTit, null))
                            {
                                oldTit.BookmarkNum = null;
                            }
                            // Example: the item holds slot 2 and slot 5 belongs to another Tit;
                            // slot 2 is emptied, the other Tit's number is cleared, slot 5 gets
                            // the item and its BookmarkNum becomes 5.
                            _infr.TitBookmarks[j] = item;
                            item.BookmarkNum = j;
                        };
                        menu.Items.Add(mi);
                    }
                }
            }
            return menu;
        }

        public void Dispose()
        {
            // Stops the deferred notifier and detaches from the global refresh event so the shared
            // infrastructure no longer calls into this controller.
            _currentItemChangedExecutionManager.Dispose();
            _infr.RefreshViews -= OnRefreshViews;
        }
    }
}
