/*
 * Hosts the point grid and the setpoint grid in the two panels of a split container, and turns
 * menu commands into calls on the shared AppInfrastructure instance. On load it hands itself to
 * the infrastructure, records the horizontal DPI, creates both grid controllers, places their
 * views and refreshes them. On close it saves the settings before notifying the infrastructure.
 * UpdateTools ties the enabled state of the model commands and the title mark to the
 * infrastructure's ServerModel and IsModified.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TallaNix.Forms;

namespace TallaNix
{
	/// <summary>
	/// Main window: the point grid on the left, the setpoints of the current point on the right,
	/// and the commands over the loaded model.
	/// </summary>
	public class MainForm : XtraForm
	{
		const string TitleText = "Редактор уставок";

		MenuStrip menuStrip1;
		ToolStripMenuItem fileMenuItem;
		ToolStripMenuItem openMenuItem;
		ToolStripMenuItem loadFromServerMenuItem;
		ToolStripMenuItem saveAsMenuItem;
		ToolStripMenuItem sendToServerMenuItem;
		ToolStripMenuItem exitMenuItem;
		ToolStripMenuItem alarmMenuItem;
		ToolStripMenuItem addAlarmMenuItem;
		ToolStripMenuItem editAlarmMenuItem;
		ToolStripMenuItem fillCellsMenuItem;
		SplitContainer splitContainer1;
		IContainer components = null;

		public MainForm()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			AppInfrastructure infr = AppInfrastructure.Instance;
			// The infrastructure gets the form before DpiX is set and before either controller is
			// created.
			infr.OnMainFormLoad(this);
			using (Graphics g = CreateGraphics())
			{
				// Read from a temporary Graphics of this form, which is disposed at once; it is
				// stored before the controllers are ensured.
				infr.DpiX = g.DpiX;
			}

			// The Ensure calls create the controllers; ApplyMainLayout then reads
			// TitCollectionController and AlarmCollectionController directly, so it needs them to
			// exist first.
			splitContainer1.Panel1.SetContent(infr.EnsureTitCollectionController().View);
			splitContainer1.Panel2.SetContent(infr.EnsureAlarmCollectionController().View);
			ApplyMainLayout();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			IoUtils.WriteSettings();
			AppInfrastructure.Instance.OnMainFormClose();
			base.OnFormClosed(e);
		}

		/// <summary>
		/// Shows the current model, or empty grids when there is none.
		/// </summary>
		public void ApplyMainLayout()
		{
			AppInfrastructure infr = AppInfrastructure.Instance;
			infr.TitCollectionController.WriteUi();
			infr.AlarmCollectionController.WriteUi();
			UpdateTools();
		}

		/// <summary>
		/// Commands that work on a model are enabled only with one; a modified model shows "*" in
		/// the title.
		/// </summary>
		public void UpdateTools()
		{
			AppInfrastructure infr = AppInfrastructure.Instance;
			// Open, load from server and exit are not touched here, so they stay enabled with no
			// model.
			bool hasModel = infr.ServerModel != null;
			saveAsMenuItem.Enabled = hasModel;
			sendToServerMenuItem.Enabled = hasModel;
			addAlarmMenuItem.Enabled = hasModel;
			editAlarmMenuItem.Enabled = hasModel;
			fillCellsMenuItem.Enabled = hasModel;
			// For example, a modified model gives the title "Редактор уставок *".
			Text = infr.IsModified ? TitleText + " *" : TitleText;
		}

		private void openMenuItem_Click(object sender, EventArgs e)
		{
			AppInfrastructure infr = AppInfrastructure.Instance;
			using (var dialog = new OpenFileDialog { Filter = "XML (*.xml)|*.xml|Все файлы (*.*)|*.*", InitialDirectory = infr.IoDirPath })
			{
				if (dialog.ShowDialog(this) != DialogResult.OK) return;
				// The folder is remembered before loading, so the next open or save dialog starts
				// there even if loading fails.
				infr.IoDirPath = Path.GetDirectoryName(dialog.FileName);
				infr.LoadFromFile(dialog.FileName);
			}
		}

		private void loadFromServerMenuItem_Click(object sender, EventArgs e)
		{
			AppInfrastructure.Instance.LoadFromServer();
		}

		private void saveAsMenuItem_Click(object sender, EventArgs e)
		{
			AppInfrastructure infr = AppInfrastructure.Instance;
			using (var dialog = new SaveFileDialog { Filter = "XML (*.xml)|*.xml|Все файлы (*.*)|*.*", InitialDirectory = infr.IoDirPath })
			{
				if (dialog.ShowDialog(this) != DialogResult.OK) return;
				infr.IoDirPath = Path.GetDirectoryName(dialog.FileName);
				infr.SaveModelAs(dialog.FileName);
			}
		}

		private void sendToServerMenuItem_Click(object sender, EventArgs e)
		{
			AppInfrastructure.Instance.SaveModelAndSendToServer();
		}

		private void exitMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void addAlarmMenuItem_Click(object sender, EventArgs e)
		{
			AppInfrastructure.Instance.AlarmCollectionController.AddItem();
		}

		private void editAlarmMenuItem_Click(object sender, EventArgs e)
		{
			AppInfrastructure.Instance.AlarmCollectionController.EditItem();
		}

		private void fillCellsMenuItem_Click(object sender, EventArgs e)
		{
			// Hands the setpoint grid's banded view, an internal field of AlarmGrid.View, to the
			// fill dialog.
			GridMenuForm.TryDialog(AppInfrastructure.Instance.AlarmCollectionController.View.bandedGridView1);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Shortcuts are Ctrl+O open, Ctrl+S save as, Ctrl+N add, Ctrl+E schedule and F4 fill; the
		/// server commands have none. Disabled items ignore their shortcuts, so the model commands
		/// do nothing until a model is loaded.
		/// </summary>
		void InitializeComponent()
		{
			menuStrip1 = new MenuStrip();
			fileMenuItem = new ToolStripMenuItem();
			openMenuItem = new ToolStripMenuItem();
			loadFromServerMenuItem = new ToolStripMenuItem();
			saveAsMenuItem = new ToolStripMenuItem();
			sendToServerMenuItem = new ToolStripMenuItem();
			exitMenuItem = new ToolStripMenuItem();
			alarmMenuItem = new ToolStripMenuItem();
			addAlarmMenuItem = new ToolStripMenuItem();
			editAlarmMenuItem = new ToolStripMenuItem();
			fillCellsMenuItem = new ToolStripMenuItem();
			splitContainer1 = new SplitContainer();
			menuStrip1.SuspendLayout();
			((ISupportInitialize)splitContainer1).BeginInit();
			splitContainer1.SuspendLayout();
			SuspendLayout();
			// menuStrip1
			menuStrip1.Items.AddRange(new ToolStripItem[] { fileMenuItem, alarmMenuItem });
			menuStrip1.Name = "menuStrip1";
			// fileMenuItem
			fileMenuItem.DropDownItems.AddRange(new ToolStripItem[] { openMenuItem, loadFromServerMenuItem, saveAsMenuItem, sendToServerMenuItem, new ToolStripSeparator(), exitMenuItem });
			fileMenuItem.Name = "fileMenuItem";
			fileMenuItem.Text = "Файл";
			// openMenuItem
			openMenuItem.Name = "openMenuItem";
			openMenuItem.ShortcutKeys = Keys.Control | Keys.O;
			openMenuItem.Text = "Открыть файл...";
			openMenuItem.Click += openMenuItem_Click;
			// loadFromServerMenuItem
			loadFromServerMenuItem.Name = "loadFromServerMenuItem";
			loadFromServerMenuItem.Text = "Загрузить с сервера...";
			loadFromServerMenuItem.Click += loadFromServerMenuItem_Click;
			// saveAsMenuItem
			saveAsMenuItem.Name = "saveAsMenuItem";
			saveAsMenuItem.ShortcutKeys = Keys.Control | Keys.S;
			saveAsMenuItem.Text = "Сохранить как...";
			saveAsMenuItem.Click += saveAsMenuItem_Click;
			// sendToServerMenuItem
			sendToServerMenuItem.Name = "sendToServerMenuItem";
			sendToServerMenuItem.Text = "Сохранить и отправить на сервер...";
			sendToServerMenuItem.Click += sendToServerMenuItem_Click;
			// exitMenuItem
			exitMenuItem.Name = "exitMenuItem";
			exitMenuItem.Text = "Выход";
			exitMenuItem.Click += exitMenuItem_Click;
			// alarmMenuItem
			alarmMenuItem.DropDownItems.AddRange(new ToolStripItem[] { addAlarmMenuItem, editAlarmMenuItem, fillCellsMenuItem });
			alarmMenuItem.Name = "alarmMenuItem";
			alarmMenuItem.Text = "Уставки";
			// addAlarmMenuItem
			addAlarmMenuItem.Name = "addAlarmMenuItem";
			addAlarmMenuItem.ShortcutKeys = Keys.Control | Keys.N;
			addAlarmMenuItem.Text = "Добавить уставку...";
			addAlarmMenuItem.Click += addAlarmMenuItem_Click;
			// editAlarmMenuItem
			editAlarmMenuItem.Name = "editAlarmMenuItem";
			editAlarmMenuItem.ShortcutKeys = Keys.Control | Keys.E;
			editAlarmMenuItem.Text = "Расписание уставки...";
			editAlarmMenuItem.Click += editAlarmMenuItem_Click;
			// fillCellsMenuItem
			fillCellsMenuItem.Name = "fillCellsMenuItem";
			fillCellsMenuItem.ShortcutKeys = Keys.F4;
			fillCellsMenuItem.Text = "Изменить значения в выделенных ячейках...";
			fillCellsMenuItem.Click += fillCellsMenuItem_Click;
			// splitContainer1
			splitContainer1.Dock = DockStyle.Fill;
			splitContainer1.Name = "splitContainer1";
			splitContainer1.Size = new Size(1400, 776);
			splitContainer1.SplitterDistance = 420;
			// MainForm
			AutoScaleDimensions = new SizeF(7f, 16f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(1400, 800);
			Controls.Add(splitContainer1);
			Controls.Add(menuStrip1);
			MainMenuStrip = menuStrip1;
			Name = "MainForm";
			StartPosition = FormStartPosition.CenterScreen;
			Text = TitleText;
			menuStrip1.ResumeLayout(false);
			menuStrip1.PerformLayout();
			((ISupportInitialize)splitContainer1).EndInit();
			splitContainer1.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
