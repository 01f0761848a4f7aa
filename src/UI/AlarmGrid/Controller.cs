/*
 * Shows and edits, in a DevExpress banded grid, the alarm records of the item that the
 * infrastructure's Tit collection controller has as current. CreateView must run before
 * Initialize, which configures the grid, builds the columns and restores any saved layout, and
 * WriteUi then binds the current Tit's AlarmCollection through the view's itemsBindingSource.
 * Every CurrentChanged of that binding source is passed to a LaggedExecutionManager, which calls
 * back into a BeginInvoke on the main form so that CurrItemChanged is raised on the UI thread. A
 * right click builds a context menu for adding, copying or removing alarms, and every edit that
 * changes the list ends by resetting the binding source's bindings. The _lockEvents flag is shared
 * by WriteUi and OnCurrItemChanged to silence the event while the data source is being swapped.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TallaNix.Data;
using TallaNix.Forms;
using TallaNix.UI.Services;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using SharedResources;
using EnumTranslator = SSH.Eula.Util.EnumTranslator;

namespace TallaNix.UI.AlarmGrid
{
    /// <summary>
    /// Implements IContentController, so the host gets the grid as a plain Control, and
    /// IItemsViewImplementation, so the banded view can be reached and reset from outside.
    /// </summary>
    public class Controller : IContentController, IItemsViewImplementation
    {
        /// <summary>
        /// Shared application services such as settings, bookmarks, the main form and the current
        /// Tit source, taken from the singleton when the controller is constructed.
        /// </summary>
        readonly AppInfrastructure _infr;
        View _view;

        /// <summary>
        /// True only while WriteUi runs; OnCurrItemChanged drops any call made while it is set.
        /// </summary>
        bool _lockEvents;
        /// <summary>
        /// Turns binding-source CurrentChanged notifications into deferred calls of
        /// UiInvokeOnCurrItemChanged; it is released in Dispose.
        /// </summary>
        readonly LaggedExecutionManager _currentItemChangedExecutionManager;
        public Controller()
        {
            _infr = AppInfrastructure.Instance;
            // The callback handed to the manager ends in UiInvoke, so whatever thread the manager
            // runs it on, the CurrItemChanged handlers still run on the UI thread.
            _currentItemChangedExecutionManager = new LaggedExecutionManager(UiInvokeOnCurrItemChanged);
        }

        public View View { get { return _view; } }

        Control IContentController.View { get { return _view; } }

        /// <summary>
        /// Copied from the infrastructure on every WriteUi and not read anywhere else in this
        /// class.
        /// </summary>
        public ServerModel ServerModel { get; private set; }
        /// <summary>
        /// The Tit whose alarms are bound; it is null when no Tit is current, and every add or
        /// remove action checks it or depends on it.
        /// </summary>
        public Tit Tit { get; private set; }

        public event EventHandler CurrItemChanged;

        /// <summary>
        /// The view is stored before it is handed the controller, so calls the view makes back into
        /// this controller during SetController already find _view set.
        /// </summary>
        public void CreateView()
        {
            var view = new View();
            SetView(view);
            view.SetController(this);
        }

        /// <summary>
        /// Kept so that gridView_CustomDrawCell can spot the importance column by reference,
        /// without looking it up by name for each cell.
        /// </summary>
        private BandedGridColumn _importanceColumn;

        private void SetView(View view)
        {
            _view = view;
        }

        /// <summary>
        /// The view must already exist from CreateView, because every step below reaches the grid
        /// through _view.
        /// </summary>
        public void Initialize()
        {
            _view.Initialize();

            var gridView = _view.bandedGridView1;
            // Rows can be neither added nor deleted through the grid's own UI, so the context menu
            // built in CreateMenu is the only path for adding and removing alarms.
            gridView.OptionsBehavior.AllowAddRows = DefaultBoolean.False;
            gridView.OptionsBehavior.AllowDeleteRows = DefaultBoolean.False;
            // Columns come only from BuildColumns; automatic population would add a column for
            // every public property of TitAlarm.
            gridView.OptionsBehavior.AutoPopulateColumns = false;
            // The EditorShowMode and MultiSelectMode set here are defaults only, because
            // ApplyGlobalSettings replaces both a few lines below.
            gridView.OptionsBehavior.EditorShowMode = EditorShowMode.Click;
            gridView.OptionsSelection.MultiSelect = true;
            gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ColumnAutoWidth = true;
            gridView.OptionsView.AllowHtmlDrawHeaders = true;
            gridView.OptionsView.RowAutoHeight = true;
            gridView.OptionsCustomization.AllowColumnMoving = false;
            gridView.OptionsCustomization.AllowQuickHideColumns = false;
            gridView.OptionsDetail.EnableMasterViewMode = false;
            gridView.OptionsHint.ShowColumnHeaderHints = true;
            gridView.MouseDown += gridView_MouseDown;
            gridView.RowUpdated += gridView_RowUpdated;
            gridView.ValidatingEditor += gridView_ValidatingEditor;

            // Runs once now and again on every SettingsChanged notification, so later changes to
            // the user's grid settings reach an open grid.
            ApplyGlobalSettings();

            _view.itemsBindingSource.CurrentChanged += itemsBindingSource_CurrentChanged;

            _infr.SettingsChanged.AddListener((o,v) => ApplyGlobalSettings());
            _infr.RefreshViews += OnRefreshViews;

            // The columns have to exist before the saved layout is restored, because a restored
            // layout can only be applied to columns that the view already contains.
            BuildColumns();
            // The layout is read from the common directory under the setpoint grid file name; when
            // that file is missing, the layout built in code is kept unchanged.
            string viewSettingsPath = Path.Combine(_infr.CommonDirPath, _infr.SetpointGridSettingsFileName);
            if (File.Exists(viewSettingsPath))
            {
                gridView.RestoreLayoutFromXml(viewSettingsPath);
            }

            gridView.CustomDrawCell += gridView_CustomDrawCell;
        }

        /// <summary>
        /// Raised by the infrastructure when every view must redraw its data; here it only
        /// refreshes the bindings and leaves the bound list and current row in place.
        /// </summary>
        private void OnRefreshViews(object sender, EventArgs e)
        {
            ResetItems();
        }

        /// <summary>
        /// После добавления строки
        /// </summary>
        void gridView_RowUpdated(object sender, DevExpress.XtraGrid.Views.Base.RowObjectEventArgs e)
        {
        }

        void gridView_ValidatingEditor(object sender, DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventArgs e)
        {
        }

        /// <summary>
        /// Only the multi-select mode and the editor show mode follow the global settings; all
        /// other grid options stay as Initialize set them.
        /// </summary>
        private void ApplyGlobalSettings()
        {
            var gridView = _view.bandedGridView1;
            gridView.OptionsSelection.MultiSelectMode = _infr.GridMultiSelectMode;
            gridView.OptionsBehavior.EditorShowMode = _infr.GridEditorShowMode;
        }

        /// <summary>
        /// Rebinds the grid to the alarms of the Tit that is current now, and keeps the previously
        /// selected alarm selected if it is still in the new list.
        /// </summary>
        public void WriteUi()
        {
            _lockEvents = true;
            try
            {
                // This must be read before the data source changes, because clearing the data
                // source moves the binding source's Current.
                var currItem = CurrItem;            // запоминаем текущий элемент в гриде, чтоб потом его переустановить

                ServerModel = _infr.ServerModel;
                var tit = Tit = _infr.TitCollectionController.CurrItem;
                // When no Tit is current the grid is bound to null and shows no rows.
                var items = tit != null ? tit.AlarmCollection : null;

                // происходит обновление селекции и становится неизбежным сброс CurrItem в 0-ой элемент, т.к. ссылка на itemsBindingSource.DataSource изменяется.
                // это необходимо для корректного принудительного обновления данных грида, в комбинации с AllowRemove = false.
                _view.itemsBindingSource.DataSource = null;
                // Example: if the previous selection was the third alarm of the same Tit, the
                // rebind moves Position to 0, and the block below puts it back on that alarm; if
                // the previous alarm is not in the new list, the first alarm becomes current.
                _view.itemsBindingSource.DataSource = items;
                // The grid is bound to the binding source rather than to the collection, so
                // CurrItem, ResetItems and ResetCurrentItem all act through that single binding
                // source.
                _view.gridControl.DataSource = _view.itemsBindingSource;

                if (items != null && items.Count > 0)
                {
                    if (currItem != null  &&  items.Contains(currItem))
                        CurrItem = currItem;
                    else
                        CurrItem = items[0];
                }

                // всегда возникает событие текуший элемент изменился !!!
                OnCurrItemChanged();
            }
            finally { _lockEvents = false; }
        }

        /// <summary>
        /// The alarm in the binding source's current position, or null when the list is empty,
        /// unbound, or its current object is not a TitAlarm.
        /// </summary>
        public TitAlarm CurrItem
        {
            get
            {
                return _view.itemsBindingSource.Current as TitAlarm;
            }
            // Setting the value moves the binding source's Position, which raises CurrentChanged
            // and then the deferred CurrItemChanged; setting the same object, null, or an alarm
            // that is not in the list changes nothing.
            set
            {
                var cti = _view.itemsBindingSource.Current as TitAlarm;
                // Compares by reference, so an equal but different TitAlarm instance still counts
                // as a change.
                if (ReferenceEquals(value, cti)) return;
                if (value == null)
                {
                    return;
                }
                var pos = _view.itemsBindingSource.IndexOf(value);
                // IndexOf gives -1 for an alarm that is not in the bound list, and in that case
                // the position is left where it is.
                if (pos >= 0) _view.itemsBindingSource.Position = pos;
            }
        }

        /// <summary>
        /// Raises CurrItemChanged synchronously with a null sender; callers that need the deferred
        /// path go through OrderOnCurrItemChanged instead.
        /// </summary>
        internal void OnCurrItemChanged()
        {
            if (!_lockEvents)
            {
                var handler = CurrItemChanged;
                if (handler != null) handler(null, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The handler does not notify directly; it only orders a deferred notification, so the
        /// work is left to the LaggedExecutionManager.
        /// </summary>
        void itemsBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            OrderOnCurrItemChanged();
        }

        /// <summary>
        /// Asks the lagged manager to run UiInvokeOnCurrItemChanged; when and how often it runs
        /// after several orders is decided by that manager.
        /// </summary>
        internal void OrderOnCurrItemChanged()
        {
            _currentItemChangedExecutionManager.OrderExecution();
        }

        void UiInvokeOnCurrItemChanged()
        {
            UiInvoke(OnCurrItemChanged);
        }

        /// <summary>
        /// BeginInvoke posts the action to the main form's UI thread and returns without waiting,
        /// so the action runs later, once that thread processes its message queue.
        /// </summary>
        protected void UiInvoke(Action action)
        {
            _infr.MainForm.BeginInvoke(action);
        }

        /// <summary>
        /// Returns the banded view, which is a GridView, so outside code can use it through the
        /// IItemsViewImplementation interface.
        /// </summary>
        GridView IItemsViewImplementation.GridView
        {
            get { return _view.bandedGridView1; }
        }

        void IItemsViewImplementation.ResetView()
        {
            ResetItems();
        }

        /// <summary>
        /// Refreshes the current row and then raises CurrItemChanged directly, so dependent UI
        /// updates without waiting for the lagged path.
        /// </summary>
        public void ResetCurrentItemAndDependentUi()
        {
            ResetCurrentItem();
            OnCurrItemChanged();
        }

        public void ResetCurrentItem()
        {
            // Tells bound controls that only the current item changed, so the grid repaints that
            // one row and the list and position stay as they are.
            _view.itemsBindingSource.ResetCurrentItem();
        }

        internal void ResetItems()
        {
            // Passing false signals that the list's contents changed but its schema did not, so
            // the grid reloads its rows and keeps its columns.
            _view.itemsBindingSource.ResetBindings(false);
        }

        /// <summary>
        /// The grid shows band headers and hides column headers, so each column gets a band of its
        /// own that carries its caption, and a few bands group their child bands under one shared
        /// caption.
        /// </summary>
        void BuildColumns()
        {
            var gridControl = _view.gridControl;
            var bandedGridView = _view.bandedGridView1;
            var ri = gridControl.RepositoryItems;
            bandedGridView.OptionsView.ShowBands = true;
            bandedGridView.OptionsView.ShowColumnHeaders = false;
            bandedGridView.Bands.Clear();
            // Clearing first lets this method build from an empty view; it is called once, from
            // Initialize.
            bandedGridView.Columns.Clear();

#region Id
            var idCol = bandedGridView.Columns.AddField("Id");
            idCol.Visible = true;
            idCol.OptionsColumn.ReadOnly = true;
            idCol.OptionsColumn.AllowEdit = false;
            idCol.Name = "Id";
            
            idCol.Width = 20;

            // Each column's Tag holds a helper for the TitAlarm property the column shows;
            // CreateMenu reads this Tag to let the column supply its own context menu.
            var idColHelper = new PropDescrGridColumnHelper(this, idCol, typeof(TitAlarm), "Id");
            idCol.Tag = idColHelper;

            var idBand = bandedGridView.Bands.AddBand("№");
            idBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            idBand.Columns.Add(idCol);
#endregion

#region InUse
            var inUseCol = bandedGridView.Columns.AddField("InUse");
            inUseCol.Visible = true;
            inUseCol.OptionsColumn.ReadOnly = false;
            inUseCol.Name = "InUse";
            
            inUseCol.Width = 60;

            var inUseColHelper = new PropDescrGridColumnHelper(this, inUseCol, typeof(TitAlarm), "InUse");
            inUseCol.Tag = inUseColHelper;

            var inUseBand = bandedGridView.Bands.AddBand("Используется");
            inUseBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            inUseBand.Columns.Add(inUseCol);
#endregion

#region Name
            var nameCol = bandedGridView.Columns.AddField("Name");
            nameCol.Visible = true;
            nameCol.OptionsColumn.ReadOnly = false;
            nameCol.Name = "Name";
            
            nameCol.Width = 100;

            var nameColHelper = new PropDescrGridColumnHelper(this, nameCol, typeof(TitAlarm), "Name");
            nameCol.Tag = nameColHelper;

            var nameBand = bandedGridView.Bands.AddBand("Наименование");
            nameBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            nameBand.Columns.Add(nameCol);
#endregion

#region Importance
            // The lookup editors below all follow one pattern: the list's Key member is the stored
            // value, its Value member is the text shown, the popup has a single Value column with
            // no header, and DropDownRows equals the list count, so the whole list shows without
            // scrolling.
            var importanceDict = EnumTranslator.Instance.CreateList<AlarmImportance>();
            var importanceEdit = new RepositoryItemLookUpEdit()
            {
                DataSource = importanceDict,
                ValueMember = "Key",
                DisplayMember = "Value",
                ShowHeader = false,
                PopupFormMinSize = new Size(50, 50),
                DropDownRows = importanceDict.Count
            };
            importanceEdit.Columns.Clear();
            importanceEdit.Columns.Add(new LookUpColumnInfo("Value"));
            // A repository item is added to the grid control's RepositoryItems and also set as the
            // column's ColumnEdit, so the grid both holds it and uses it to edit that column.
            ri.Add(importanceEdit);

            // The column is also saved in _importanceColumn for the cell coloring in
            // gridView_CustomDrawCell.
            var importanceColumn = _importanceColumn = bandedGridView.Columns.AddField("Importance");
            importanceColumn.Visible = true;
            importanceColumn.OptionsColumn.ReadOnly = false;
            importanceColumn.Name = "Importance";
            
            importanceColumn.Width = 100;
            importanceColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
            importanceColumn.ColumnEdit = importanceEdit;

            var importanceColumnHelper = new PropDescrGridColumnHelper(this, importanceColumn, typeof(TitAlarm), "Importance");
            importanceColumn.Tag = importanceColumnHelper;

            var importanceBand = bandedGridView.Bands.AddBand("Важность");
            importanceBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            importanceBand.Columns.Add(importanceColumn);
#endregion

#region PeriodInSec
            var intEdit = new RepositoryItemTextEdit();
            // With the "n0" numeric mask the editor accepts whole numbers only and shows them with
            // group separators and no fraction digits.
            intEdit.Mask.MaskType = MaskType.Numeric;
            intEdit.Mask.EditMask = "n0";
            ri.Add(intEdit);

            var periodInSecColumn = bandedGridView.Columns.AddField("PeriodInSec");
            periodInSecColumn.Visible = true;
            periodInSecColumn.OptionsColumn.ReadOnly = false;
            periodInSecColumn.Name = "PeriodInSec";
            
            periodInSecColumn.Width = 40;
            periodInSecColumn.ColumnEdit = intEdit;

            var periodInSecColumnHelper = new PropDescrGridColumnHelper(this, periodInSecColumn, typeof(TitAlarm), "PeriodInSec");
            periodInSecColumn.Tag = periodInSecColumnHelper;

            var periodInSecBand = bandedGridView.Bands.AddBand("Период\n(с)");
            periodInSecBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            periodInSecBand.Columns.Add(periodInSecColumn);
#endregion

            #region AlgType
            var alarmAlgTypeDict = EnumTranslator.Instance.CreateList<AlarmAlgType>();
            var algTypeEdit = new RepositoryItemLookUpEdit()
            {
                DataSource = alarmAlgTypeDict,
                ValueMember = "Key",
                DisplayMember = "Value",
                ShowHeader = false,
                PopupFormMinSize = new Size(50, 50),
                DropDownRows = alarmAlgTypeDict.Count
            };
            algTypeEdit.Columns.Clear();
            algTypeEdit.Columns.Add(new LookUpColumnInfo("Value"));
            ri.Add(algTypeEdit);

            var algTypeColumn = bandedGridView.Columns.AddField("AlgType");
            algTypeColumn.Visible = true;
            algTypeColumn.OptionsColumn.ReadOnly = false;
            algTypeColumn.Name = "AlgType";
            
            algTypeColumn.Width = 100;
            algTypeColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
            algTypeColumn.ColumnEdit = algTypeEdit;

            var algTypeColumnHelper = new PropDescrGridColumnHelper(this, algTypeColumn, typeof(TitAlarm), "AlgType");
            algTypeColumn.Tag = algTypeColumnHelper;

            var algTypeBand = bandedGridView.Bands.AddBand("Алгоритм");
            algTypeBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            algTypeBand.Columns.Add(algTypeColumn);

            // This band holds no columns of its own; it spans the operation, operand type and
            // value bands added below as its children.
            var titAlarmCondition = bandedGridView.Bands.AddBand("Условие срабатывания уставки");
            titAlarmCondition.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;

            var operationDict = EnumTranslator.Instance.CreateList<AlarmFireOperationType>();
            var operationEdit = new RepositoryItemLookUpEdit()
            {
                DataSource = operationDict,
                ValueMember = "Key",
                DisplayMember = "Value",
                ShowHeader = false,
                PopupFormMinSize = new Size(50, 50),
                DropDownRows = operationDict.Count
            };
            operationEdit.Columns.Clear();
            operationEdit.Columns.Add(new LookUpColumnInfo("Value"));
            ri.Add(operationEdit);

            var operationColumn = bandedGridView.Columns.AddField("FireOperationType");
            operationColumn.Visible = true;
            operationColumn.OptionsColumn.ReadOnly = false;
            operationColumn.Name = "FireOperationType";
            
            operationColumn.Width = 30;
            operationColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
            operationColumn.ColumnEdit = operationEdit;

            var operationColumnHelper = new PropDescrGridColumnHelper(this, operationColumn, typeof(TitAlarm), "FireOperationType");
            operationColumn.Tag = operationColumnHelper;

            var operationBand = titAlarmCondition.Children.AddBand("Операция");
            operationBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            operationBand.Columns.Add(operationColumn);

            var operandDict = EnumTranslator.Instance.CreateList<AlarmFireOperandType>();
            var operandEdit = new RepositoryItemLookUpEdit()
            {
                DataSource = operandDict,
                ValueMember = "Key",
                DisplayMember = "Value",
                ShowHeader = false,
                PopupFormMinSize = new Size(50, 50),
                DropDownRows = operandDict.Count
            };
            operandEdit.Columns.Clear();
            operandEdit.Columns.Add(new LookUpColumnInfo("Value"));
            ri.Add(operandEdit);
            var operandColumn = bandedGridView.Columns.AddField("FireOperandType");
            operandColumn.Visible = true;
            operandColumn.OptionsColumn.ReadOnly = false;
            operandColumn.Name = "FireOperandType";
            
            operandColumn.Width = 60;
            operandColumn.ColumnEdit = operandEdit;

            var operandColumnHelper = new PropDescrGridColumnHelper(this, operandColumn, typeof(TitAlarm), "FireOperandType");
            operandColumn.Tag = operandColumnHelper;

            var operandBand = titAlarmCondition.Children.AddBand("Тип значения");
            operandBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            operandBand.Columns.Add(operandColumn);

            // No ColumnEdit is set for the operand value, so the grid uses its default editor for
            // the property's type.
            var operandValueColumn = bandedGridView.Columns.AddField("FireOperandText");
            operandValueColumn.Visible = true;
            operandValueColumn.OptionsColumn.ReadOnly = false;
            operandValueColumn.Name = "FireOperandText";
            
            operandValueColumn.Width = 200;

            var operandValueColumnHelper = new PropDescrGridColumnHelper(this, operandValueColumn, typeof(TitAlarm), "FireOperandText");
            operandValueColumn.Tag = operandValueColumnHelper;

            var operandValueBand = titAlarmCondition.Children.AddBand("Значение");
            operandValueBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            operandValueBand.Columns.Add(operandValueColumn);

            #endregion
            #region P1
            // Like the condition band, it only groups the name and value bands of the first
            // parameter.
            var p1Band = bandedGridView.Bands.AddBand("Параметр 1");
            p1Band.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            
            var p1NameColumn = bandedGridView.Columns.AddField("P1Name");
            p1NameColumn.Visible = true;
            p1NameColumn.OptionsColumn.ReadOnly = false;
            p1NameColumn.Name = "P1Name";
            
            p1NameColumn.Width = 30;

            var p1NameColumnHelper = new PropDescrGridColumnHelper(this, p1NameColumn, typeof(TitAlarm), "P1Name");
            p1NameColumn.Tag = p1NameColumnHelper;

            var p1NameBand = p1Band.Children.AddBand("Имя");
            p1NameBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            p1NameBand.Columns.Add(p1NameColumn);

            var doubleEdit = new RepositoryItemTextEdit();
            doubleEdit.Mask.MaskType = MaskType.Numeric;
            // The mask groups the integer part and allows up to six fraction digits.
            doubleEdit.Mask.EditMask = "#,#######0.######";
            ri.Add(doubleEdit);

            var p1ValueColumn = bandedGridView.Columns.AddField("P1Value");
            p1ValueColumn.ColumnEdit = doubleEdit;
            p1ValueColumn.Visible = true;
            p1ValueColumn.OptionsColumn.ReadOnly = false;
            p1ValueColumn.Name = "P1Value";
            
            p1ValueColumn.Width = 30;

            var p1ValueColumnHelper = new PropDescrGridColumnHelper(this, p1ValueColumn, typeof(TitAlarm), "P1Value");
            p1ValueColumn.Tag = p1ValueColumnHelper;

            var p1ValueBand = p1Band.Children.AddBand("Значение");
            p1ValueBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            p1ValueBand.Columns.Add(p1ValueColumn);

            #endregion
            #region P2
            var p2Band = bandedGridView.Bands.AddBand("Параметр 2");
            p2Band.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;

            var p2NameColumn = bandedGridView.Columns.AddField("P2Name");
            p2NameColumn.Visible = true;
            p2NameColumn.OptionsColumn.ReadOnly = false;
            p2NameColumn.Name = "P2Name";

            p2NameColumn.Width = 30;

            var p2NameColumnHelper = new PropDescrGridColumnHelper(this, p2NameColumn, typeof(TitAlarm), "P2Name");
            p2NameColumn.Tag = p2NameColumnHelper;

            var p2NameBand = p2Band.Children.AddBand("Имя");
            p2NameBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            p2NameBand.Columns.Add(p2NameColumn);

            // The second parameter gets its own editor instance with the same mask rather than
            // sharing doubleEdit.
            var p2doubleEdit = new RepositoryItemTextEdit();
            p2doubleEdit.Mask.MaskType = MaskType.Numeric;
            p2doubleEdit.Mask.EditMask = "#,#######0.######";
            ri.Add(p2doubleEdit);

            var p2ValueColumn = bandedGridView.Columns.AddField("P2Value");
            p2ValueColumn.ColumnEdit = p2doubleEdit;
            p2ValueColumn.Visible = true;
            p2ValueColumn.OptionsColumn.ReadOnly = false;
            p2ValueColumn.Name = "P2Value";

            p2ValueColumn.Width = 30;

            var p2ValueColumnHelper = new PropDescrGridColumnHelper(this, p2ValueColumn, typeof(TitAlarm), "P2Value");
            p2ValueColumn.Tag = p2ValueColumnHelper;

            var p2ValueBand = p2Band.Children.AddBand("Значение");
            p2ValueBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            p2ValueBand.Columns.Add(p2ValueColumn);

            #endregion
            #region Weekmap
            var weekmapColumn = bandedGridView.Columns.AddField("Weekmap");
            weekmapColumn.Visible = true;
            weekmapColumn.OptionsColumn.ReadOnly = false;
            // AllowEdit false makes the cell read-only in the grid, even though ReadOnly is set to
            // false on the line above.
            weekmapColumn.OptionsColumn.AllowEdit = false;
            weekmapColumn.Name = "Weekmap";
            
            weekmapColumn.Width = 20;
            weekmapColumn.DisplayFormat.FormatType = FormatType.Numeric;
            // The "X2" format shows the number as uppercase hex padded to at least two digits; for
            // example 5 shows as 05 and 127 as 7F.
            weekmapColumn.DisplayFormat.FormatString = "X2";

            var weekmapColumnHelper = new PropDescrGridColumnHelper(this, weekmapColumn, typeof(TitAlarm), "Weekmap");
            weekmapColumn.Tag = weekmapColumnHelper;

            var weekmapBand = bandedGridView.Bands.AddBand("Дни недели\n(hex)");
            weekmapBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            weekmapBand.Columns.Add(weekmapColumn);
            #endregion

            #region Yearmap
            var yearmapColumn = bandedGridView.Columns.AddField("Yearmap");
            yearmapColumn.Visible = true;
            yearmapColumn.OptionsColumn.ReadOnly = false;
            yearmapColumn.OptionsColumn.AllowEdit = false;
            yearmapColumn.Name = "Yearmap";
            
            yearmapColumn.Width = 40;
            yearmapColumn.DisplayFormat.FormatType = FormatType.Custom;
            // No helper is stored in this column's Tag, so for a right click here CreateMenu gets
            // no column menu and falls back to a plain GridViewMenu; the same holds for the Daymap
            // column below.
            yearmapColumn.DisplayFormat.Format = new CustomFormatter();

            var yearmapBand = bandedGridView.Bands.AddBand("Декады\n(hex)");
            yearmapBand.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            yearmapBand.Columns.Add(yearmapColumn);
            #endregion

            #region Daymap
            var daymapColumn = bandedGridView.Columns.AddField("Daymap");
            daymapColumn.Visible = true;
            daymapColumn.OptionsColumn.ReadOnly = false;
            daymapColumn.OptionsColumn.AllowEdit = false;
            daymapColumn.Name = "Daymap";
            
            daymapColumn.Width = 40;
            daymapColumn.DisplayFormat.FormatType = FormatType.Custom;
            daymapColumn.DisplayFormat.Format = new CustomFormatter();

            var daymapHeader = bandedGridView.Bands.AddBand("Часы действия\n(hex)");
            daymapHeader.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            daymapHeader.Columns.Add(daymapColumn);
            #endregion
        }

        /// <summary>
        /// Only the Importance cell is colored, and only for the four levels named in the switch;
        /// every other column and any other importance value is drawn with its normal appearance.
        /// </summary>
        void gridView_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            var gridView = (GridView)sender;

            if (e.RowHandle == GridControl.InvalidRowHandle) return;    // пустая строка под гридом имеет такой номер

            // Rows whose object is not a TitAlarm are skipped, so the switch below never has to
            // handle a missing item.
            if (!(gridView.GetRow(e.RowHandle) is TitAlarm item)) return;

            if (e.Column == _importanceColumn)
            {
                switch (item.Importance)
                {
                    case AlarmImportance.Info:
                        e.Appearance.BackColor = Color.Green;
                        break;
                    case AlarmImportance.Warn2:
                        e.Appearance.BackColor = Color.Yellow;
                        break;
                    case AlarmImportance.Warn1:
                        e.Appearance.BackColor = Color.Orange;
                        break;
                    case AlarmImportance.Emergency:
                        e.Appearance.BackColor = Color.Red;
                        break;
                }
            }
        }

        /// <summary>
        /// Only the right button is handled; it works out the clicked row and column, builds a menu
        /// for them and shows it at the click point.
        /// </summary>
        void gridView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            var gridView = _view.bandedGridView1;
            var hi = gridView.CalcHitInfo(new Point(e.X, e.Y));

            var selectedRowsCount = gridView.SelectedRowsCount;
            var rowHandle = hi.RowHandle;
            // For a click outside any data row the handle is negative, GetRow returns no TitAlarm,
            // and item stays null; CreateMenu then offers only the actions that need no row.
            var item = gridView.GetRow(rowHandle) as TitAlarm;

            // In cell-select mode a multi-row selection may cover only some cells; selecting each
            // selected row turns it into whole-row selection before the bulk-remove menu acts on
            // it.
            if (rowHandle >= 0 && selectedRowsCount > 1 && gridView.OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect)
            {
                gridView.BeginSelection();
                try
                {
                    var selectedRows = gridView.GetSelectedRows();
                    foreach (var rh in selectedRows)
                        gridView.SelectRow(rh);
                }
                finally
                {
                    gridView.EndSelection();
                }
            }

            // selectedRowsCount was read before the reselection above, so the choice between the
            // bulk and the single-row menu uses the count the user made.
            var menu = CreateMenu(hi, item, selectedRowsCount);
            // The menu is shown only when it has items; in that case focus and selection are also
            // left unchanged.
            if (menu == null || menu.Items.Count == 0) return;

            gridView.FocusedRowHandle = rowHandle;
            if (hi.Column != null)
                gridView.FocusedColumn = hi.Column;

            // With one row or none selected, the selection is narrowed to the clicked row, so the
            // single-row actions act on the row under the pointer.
            if (!(selectedRowsCount > 1))
            {
                gridView.ClearSelection();
                gridView.SelectRow(rowHandle);
            }


            menu.Show(hi.HitPoint);
        }

        /// <summary>
        /// The column's helper may return a menu with column-specific items first; alarm actions
        /// are appended after it, and each first group starts with a separator only when items
        /// already exist.
        /// </summary>
        private GridViewMenu CreateMenu(GridHitInfo hi, TitAlarm item, int selectedRowsCount)
        {
            var gridView = _view.bandedGridView1;
            var rowHandle = hi.RowHandle;
            var col = hi.Column;
            var cellHelper = col?.Tag as GridColumnHelperBase;
            GridViewMenu menu = null;
            if (cellHelper != null)
            {
                menu = cellHelper.TryCreateMenu(item, rowHandle);
            }
            menu = menu ?? new GridViewMenu(gridView);
            menu.Init(hi);

            if (rowHandle >= 0)
            {
                // With several rows selected only bulk removal is offered; the add and bookmark
                // items appear only for a single row or for empty space.
                if (selectedRowsCount > 1)
                {
                    var removeMenuItem = new DXMenuItem
                    {
                        Caption = "Удалить выделенные строки",
                        Image = SharedImageCollectionComponent.Instance.BoxDel24,
                        BeginGroup = menu.Items.Count > 0
                    };
                    removeMenuItem.Click += (s, ea) =>
                    {
                        // The rows are turned into objects before any removal, because removing
                        // alarms changes the row handles of the rows that remain.
                        var rowHandleArr = gridView.GetSelectedRows();
                        var selectedItems = new TitAlarm[rowHandleArr.Length];
                        // Negative handles such as group rows are filtered out, so the array may
                        // end with unfilled null slots.
                        var itemsArr = rowHandleArr
                            .Where(xrowHandle => xrowHandle >= 0)
                            .Select(xrowHandle => gridView.GetRow(xrowHandle))
                            .OfType<TitAlarm>();
                        int i = 0;
                        foreach (var selectedRow in itemsArr)
                            selectedItems[i++] = selectedRow;

                        for (var j = 0; j < selectedItems.Length; j++)
                        {
                            var selectedItem = selectedItems[j];
                            // Slots are filled from the start, so the first null marks the end of
                            // the collected alarms.
                            if (selectedItem == null) break;
                            Tit.RemoveAlarm(selectedItem, true);
                        }
                        // Once the removals are done the bindings are reset a single time, so the
                        // grid reloads after the whole batch.
                        _view.itemsBindingSource.ResetBindings(false);
                    };
                    menu.Items.Add(removeMenuItem);
                }
                else
                {
                    var addMenuItem = new DXMenuItem
                    {
                        Caption = "Добавить уставку по образцу текущей записи",
                        Image = SharedImageCollectionComponent.Instance.BoxAdd24,
                        BeginGroup = menu.Items.Count > 0
                    };
                    // The new alarm copies the data of whatever CurrItem is at click time, and
                    // MouseDown has already focused the clicked row.
                    addMenuItem.Click += (s, ea) => AddItemAsCurrent();
                    menu.Items.Add(addMenuItem);

                    AddCommonMenuItems(menu);

                    var removeMenuItem = new DXMenuItem
                    {
                        Caption = "Удалить строку",
                        Image = SharedImageCollectionComponent.Instance.BoxDel24,
                        BeginGroup = true
                    };
                    // The item captured here is the one under the pointer when the menu was built,
                    // not whatever row is focused when the item is clicked.
                    removeMenuItem.Click += (s, ea) =>
                    {
                        Tit.RemoveAlarm(item, true);
                        _view.itemsBindingSource.ResetBindings(false);
                    };
                    menu.Items.Add(removeMenuItem);
                }
            }
            else
            {
                var addMenuItem = new DXMenuItem
                {
                    Caption = "Добавить уставку",
                    Image = SharedImageCollectionComponent.Instance.BoxAdd24,
                    BeginGroup = menu.Items.Count > 0
                };
                addMenuItem.Click += (s, ea) => AddItemAsDefault();
                menu.Items.Add(addMenuItem);

                AddCommonMenuItems(menu);
            }
            return menu;
        }

        /// <summary>
        /// Adds one "copy from bookmark" item per usable bookmark slot; the caption carries the
        /// slot index, so with the bookmarks [null, A, current Tit, B] it adds "#1" and "#3", with
        /// a separator before "#1" only.
        /// </summary>
        private void AddCommonMenuItems(GridViewMenu menu)
        {
            var isFirst = true;
            for (var i = 0; i < _infr.TitBookmarks.Length; i++)
            {
                var sourceTit = _infr.TitBookmarks[i];
                if (sourceTit == null) continue;
                // A bookmark pointing at the Tit being edited is skipped, since copying its alarms
                // into itself would only duplicate them.
                if (ReferenceEquals(sourceTit, Tit)) continue;
                var item = new DXMenuItem
                {
                    Caption = "Добавить уставки из закладки #" + i,
                    Image = SharedImageCollectionComponent.Instance.BoxAdd24
                };
                // sourceTit is declared inside the loop, so each closure keeps its own bookmark
                // rather than the last one.
                item.Click += (s, ea) => AddItemsFromTit(sourceTit);

                item.BeginGroup = isFirst;
                menu.Items.Add(item);
                isFirst = false;
            }
        }

        /// <summary>
        /// Does nothing without a current Tit; otherwise opens the add-alarm form, which takes no
        /// arguments here.
        /// </summary>
        public void AddItem()
        {
            if (Tit == null) return;
            AddAlarmForm.Execute();
        }

        public void AddItemAsDefault()
        {
            var tit = Tit;
            if (tit == null) return;
            // The new id is one more than the current maximum, so with alarms numbered up to 7 the
            // new alarm gets 8.
            var item = tit.AddAlarm(tit.GetAlarmMaxId() + 1);
            // New alarms start with InUse set to false.
            item.InUse = false;
            // The data source is set again to the Tit's collection before the reset, so the grid
            // is bound to that collection even if it was bound to null before.
            _view.itemsBindingSource.DataSource = tit.AlarmCollection;
            ResetItems();
        }

        public void AddItemAsCurrent()
        {
            var tit = Tit;
            if (tit == null) return;
            var item = tit.AddAlarm(tit.GetAlarmMaxId() + 1);
            item.InUse = false;
            var currItem = CurrItem;
            // With no current alarm the new alarm keeps the values AddAlarm gave it, as in
            // AddItemAsDefault.
            if (currItem != null)
                item.CopyDataFrom(currItem);
            _view.itemsBindingSource.DataSource = tit.AlarmCollection;
            ResetItems();
        }

        public void AddItemsFromTit(Tit sourceTit)
        {
            // An empty or missing source collection returns before anything is added, which also
            // leaves the binding source untouched.
            if (sourceTit?.AlarmCollection == null || sourceTit.AlarmCollection.Count == 0) return;
            var tit = Tit;
            if (tit == null) return;
            foreach (var srcAlarm in sourceTit.AlarmCollection)
            {
                // The maximum id is read again on each pass and not once before the loop, so every
                // alarm is numbered from the collection as it stands after the previous addition.
                var alarm = tit.AddAlarm(tit.GetAlarmMaxId() + 1);
                alarm.InUse = false;
                // Data is copied after InUse is set, so whatever CopyDataFrom writes is what the
                // copy ends with.
                alarm.CopyDataFrom(srcAlarm);
            }
            _view.itemsBindingSource.DataSource = tit.AlarmCollection;
            ResetItems();
        }

        public void EditItem()
        {
            var curItem = CurrItem;
            if (curItem == null) return;
            // Only the current row is refreshed, and only when the form reports that the alarm was
            // changed.
            if (EditAlarmForm.Execute(curItem))
            {
                ResetCurrentItem();
            }
        }

        /// <summary>
        /// Stops the lagged manager so no more deferred notifications are ordered, and unsubscribes
        /// from RefreshViews so the infrastructure's event no longer holds a reference to this
        /// controller.
        /// </summary>
        public void Dispose()
        {
            _currentItemChangedExecutionManager.Dispose();
            _infr.RefreshViews -= OnRefreshViews;
        }
    }
}
