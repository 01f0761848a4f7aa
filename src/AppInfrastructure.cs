/*
 * Holds the application-wide state as a singleton that the constructor publishes: data
 * directories, connection settings, the loaded server model, bookmarks and the lazily created tit
 * and alarm grid controllers. Initialize must run first, because it derives the directory paths
 * that settings loading and the exchange file depend on. OnMainFormLoad must then supply the main
 * form, which SetModified, LoadFromCore and SaveModelAndSendToServer call into. Models are loaded
 * from a file or after a download, and saved by serializing to the exchange file before an upload.
 * The static InModelLoading flag makes SetModified do nothing while a load or save is running.
 */
using System;
using System.IO;
using SSH.Eula.Util;
using SSH.Eula.Util.Events;
using SSH.Eula.Util.Xml;
using TallaNix.Data;
using TallaNix.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;

namespace TallaNix
{
	public class AppInfrastructure : IDisposable
	{
		private bool _inOperation = false;
		private bool _disposed;
		private MainForm _mainForm;
		private ServerModel _serverModel;

		/// <summary>
		/// Set by the constructor, so the last constructed instance wins; IoUtils reads it, so
		/// construction must come before ReadSettings.
		/// </summary>
		public static AppInfrastructure Instance { get; private set; }

		public static bool InModelLoading { get; set; }

		public float DpiX { get; set; }

		public bool InOperation
		{
			get { return _inOperation; }
		}

		public bool IsTest001 { get; set; }

		public bool IsEmergencyEdit { get; set; }
		public GridMultiSelectMode GridMultiSelectMode { get; set; }
		public EditorShowMode GridEditorShowMode { get; set; }

		public bool IsModified { get; private set; }

		public ServerModel ServerModel
		{
			get { return _serverModel; }
		}

		/// <summary>
		/// Ten slots; LoadFromCore sets them all to null once the file is found, so bookmarks never
		/// outlive the model they came from.
		/// </summary>
		public Tit[] TitBookmarks { get; private set; } = new Tit[10];

		public string TmsLocation { get; set; }

		public string TmsName { get; set; }

		public string CfsUserName { get; set; }

		public string CfsUserPass { get; set; }

		public string IoDirPath { get; set; }

		public MainForm MainForm
		{
			get { return _mainForm; }
		}

		public UI.TitGrid.Controller TitCollectionController { get; private set; }

		public UI.AlarmGrid.Controller AlarmCollectionController { get; private set; }

		public string CommonCompanyDirPath
		{
			get;
			private set;
		}

		public string CommonDirPath
		{
			get;
			private set;
		}

		public string ExchangeFileName
		{
			get { return "_setpoints_#.xml"; }
		}

		public string SettingsFileName
		{
			get { return "settings.xml"; }
		}

		public string SetpointGridSettingsFileName
		{
			get { return "settings_grid2.xml"; }
		}

		public string ExchangeFilePath
		{
			// CommonDirPath is null until Initialize runs, and Path.Combine throws
			// ArgumentNullException for a null path.
			get { return Path.Combine(CommonDirPath, ExchangeFileName); }
		}

		public string SettingsFilePath
		{
			get { return Path.Combine(CommonDirPath, SettingsFileName); }
		}

		public event EventHandler UiTick;

		public EventManager<object, object> CompositionUpdate { get; private set; }
		public EventManager<object, object> SettingsChanged { get; private set; }

		protected static readonly object LockThis = 0;

		public AppInfrastructure()
		{
			Instance = this;
			this.CompositionUpdate = new EventManager<object, object>(isCaching: true);
			this.SettingsChanged = new EventManager<object, object>(isCaching: false);
			this.IsTest001 = true;
			this.GridMultiSelectMode = GridMultiSelectMode.CellSelect;
			this.GridEditorShowMode = EditorShowMode.MouseUp;

		}

		/// <summary>
		/// Skipped while a model is being loaded or saved, so changes made by that work don't mark
		/// the document as modified; otherwise the main form must already be set by OnMainFormLoad.
		/// </summary>
		internal void SetModified()
		{
			if (InModelLoading) return;
			this.IsModified = true;
			_mainForm.UpdateTools();
		}

		internal void Initialize()
		{
			Utils.ConsoleWriteLine("Initialize beg", true);
			// The paths are set before ReadSettings because it reads SettingsFilePath, which is
			// built from CommonDirPath.
			this.CommonCompanyDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelleNix");
			this.CommonDirPath = Path.Combine(CommonCompanyDirPath, "SetpointEditor");
			IoUtils.ReadSettings();
			RegisterNames();
		}

		internal static void CreateDirectoryIfNotExists(string path)
		{
			if (!Directory.Exists(path))
				CreateDirectory(path);
		}

		internal static void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		private void RegisterNames()
		{
			// Maps enum values to the texts shown to the user; only the operation and importance
			// enums get an explicit display order here.
			EnumTranslator etr = EnumTranslator.Instance;

			etr.Register(AlarmFireOperationType.More, ">");
			etr.Register(AlarmFireOperationType.Less, "<");
			etr.RegisterOrder<AlarmFireOperationType>(() => new Enum[] { AlarmFireOperationType.More, AlarmFireOperationType.Less });

			etr.Register(AlarmFireOperandType.Value, "Значение");
			etr.Register(AlarmFireOperandType.Expression, "ЯРД-выражение");
			etr.Register(AlarmFireOperandType.TitAdr, "Телеизмерение");
			etr.Register(AlarmFireOperandType.Zonal, "Зоны");

			etr.Register(AlarmAlgType.Avg, "Среднее за период");
			etr.Register(AlarmAlgType.FilterI, "Фильтр I порядка");
			etr.Register(AlarmAlgType.StableOn, "Стабильность взведения");
			etr.Register(AlarmAlgType.StableOnOff, "Стаб.взведения/снятия");

			etr.Register(AlarmImportance.Info, "оперативное состояние");
			etr.Register(AlarmImportance.Warn2, "предупредительный 2");
			etr.Register(AlarmImportance.Warn1, "предупредительный 1");
			etr.Register(AlarmImportance.Emergency, "авария");
			etr.RegisterOrder<AlarmImportance>(() => new Enum[] { AlarmImportance.Info, AlarmImportance.Warn2, AlarmImportance.Warn1, AlarmImportance.Emergency });
		}

		public void OnMainFormLoad(MainForm mainForm)
		{
			_mainForm = mainForm;

			IsEmergencyEdit = false;
		}

		internal void OnMainFormClose()
		{
			this.Close();
		}

		private void Close()
		{
			// Stops the controllers' delayed notifications, which would reach a closed main form.
			if (TitCollectionController != null) TitCollectionController.Dispose();
			if (AlarmCollectionController != null) AlarmCollectionController.Dispose();
		}

		public event EventHandler RefreshViews;

		internal void OnRefreshViews()
		{
			// Copying the handler to a local means an unsubscribe between the null check and the
			// call cannot leave a null to invoke.
			EventHandler eh = RefreshViews;
			if (eh != null) eh(null, EventArgs.Empty);
		}

		public void LoadFromServer()
		{
			// If the download reports failure or cancellation, nothing is loaded and the current
			// model stays.
			if (!ServerOperationForm.Execute(ServerOperationForm.OpType.Download))
			{
				return;
			}

			LoadFromCore(ExchangeFilePath);
		}

		public void LoadFromFile(string filePath)
		{
			LoadFromCore(filePath);
		}

		/// <summary>
		/// A missing file throws before any state changes. After that the old model is dropped
		/// first, so if Initialize or Load throws, ServerModel stays null; the finally still clears
		/// the loading flag and reapplies the main layout.
		/// </summary>
		private void LoadFromCore(string filePath)
		{
			if (!File.Exists(filePath))
				throw new GeneralException(string.Format("Файл [{0}] не найден.", filePath));

			try
			{
				_serverModel = null;

				for (int iColl = 0; iColl < TitBookmarks.Length; iColl++)
				{
					TitBookmarks[iColl] = null;
				}

				InModelLoading = true;
				ServerModel serverModel = new ServerModel();
				serverModel.Initialize();
				serverModel.Load(filePath);
				_serverModel = serverModel;
				this.IsModified = false;
			}
			finally
			{
				InModelLoading = false;
				_mainForm.ApplyMainLayout();
			}
		}

		public void SaveModelAs(string filePath)
		{
			// With no model loaded this does nothing, and a successful save leaves IsModified
			// unchanged.
			if (_serverModel == null) return;
			_serverModel.Serialize(filePath);
		}

		public void SaveModelAndSendToServer()
		{
			if (_serverModel == null) return;
			string filePath = ExchangeFilePath;

			try
			{
				InModelLoading = true;
				// The directory may not exist yet on a first save, and Serialize writes into it.
				CreateDirectoryIfNotExists(CommonDirPath);
				_serverModel.Serialize(filePath);
				// A cancelled or failed upload leaves the modified flags as they are.
				if (!ServerOperationForm.Execute(ServerOperationForm.OpType.Upload)) return;
				this.IsModified = false;
				foreach (var tit in _serverModel.TitCollection)
				{
					tit.IsModified = false;
				}
			}
			finally
			{
				InModelLoading = false;
				// Runs on success, on a cancelled upload and on an exception alike, so the tools
				// and views always reflect the final flags.
				_mainForm.UpdateTools();
				OnRefreshViews();
			}
		}

		#region TIT

		internal UI.TitGrid.Controller EnsureTitCollectionController()
		{
			if (TitCollectionController == null)
			{
				// The controller is created once on first request and reused; a change of current
				// item in the tit grid makes the alarm grid rewrite its UI.
				var viewController = TitCollectionController = new UI.TitGrid.Controller();

				// создание представления
				viewController.CreateView();

				// инициализация
				viewController.Initialize();

				// подписка на события
				viewController.CurrItemChanged += OnTitChanged;
			}

			return TitCollectionController;
		}

		internal UI.AlarmGrid.Controller EnsureAlarmCollectionController()
		{
			if (AlarmCollectionController == null)
			{
				// No subscription is made here; the alarm grid is refreshed through OnTitChanged.
				var viewController = AlarmCollectionController = new UI.AlarmGrid.Controller();

				// создание представления
				viewController.CreateView();

				// инициализация
				viewController.Initialize();
			}

			return AlarmCollectionController;
		}

		private void OnTitChanged(object sender, EventArgs e)
		{
			// If the alarm grid has not been created yet, the change is ignored.
			if (AlarmCollectionController != null) AlarmCollectionController.WriteUi();
		}

		#endregion

		/// <summary>
		/// Sizes are authored for 120 DPI; within 2 DPI of that they pass through unchanged.
		/// Example: at 96 DPI, 100 becomes 100 * 0.8 = 80. DpiX must be set and non-zero before
		/// this is called.
		/// </summary>
		public int ToScaledSize(int value)
		{
			if (Math.Abs(this.DpiX - 120) < 2) return value;

			// The cast truncates toward zero: at 144 DPI, 100 becomes 120; at 96 DPI, 7 becomes
			// 5.6 and then 5.
			return (int)(value * (this.DpiX / 120));
		}

		public void Dispose()
		{
			// The flag makes repeated Dispose calls dispose the controllers only once.
			if (_disposed) return;
			_disposed = true;
			Close();
		}
	}
}
