/*
 * Builds a running program for UI tests. The constructor initializes the infrastructure, snapshots
 * the two settings files, shows the main form and can load the sample configuration from a temp
 * file. Static helpers then drive the UI: Pump drains the message queue, OnDialog polls for a
 * shown form, and Mouse and Menu call protected mouse handlers by reflection and click
 * context-menu items. Dispose closes the form and the infrastructure, then restores or deletes
 * each snapshotted file. The assembly attribute turns off parallel tests, so no two instances
 * touch those files at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TallaNix.Tests
{
    /// <summary>
    /// The program as Program.RunCore joins it: AppInfrastructure initialized, then a shown
    /// MainForm, optionally with the sample configuration loaded through LoadFromFile.
    /// </summary>
    sealed class TestApp : IDisposable
    {
        /// <summary>
        /// Three points: two have two alarms each, covering a plain value, an expression, a "#TT"
        /// address value in the form TitAdr formats, and a zonal expression; the third point has no
        /// alarms.
        /// </summary>
        public const string Sample = @"<?xml version=""1.0"" encoding=""utf-8""?>
<InterfaceSSHConfig xmlns:g=""urn:1"">
 <OPTIONS delunused=""1"" />
 <ANALOG ch=""1"" rtu=""2"" pt=""3"" name=""Насос 1"">
  <ALARM id=""1"" inuse=""1"" imp=""3"" filt=""0"" per=""10"" grp=""0"" a.2EName=""Давление"" mzonal=""0"" indr=""0"" sign=""0"" cval=""12.5"" weekmap=""7F"" yearmap=""0F0000000000"" daymap=""FFFFFFFFFFFF"" a.2EP1=""k"" param1=""1.5"" />
  <ALARM id=""4"" inuse=""0"" imp=""0"" filt=""1"" per=""5"" grp=""0"" a.2EName=""Выражение"" mzonal=""0"" indr=""0"" sign=""1"" cval=""Expr"" a.2EExpr=""x+1"" weekmap=""01"" yearmap=""000000000000"" daymap=""000000000000"" />
 </ANALOG>
 <ANALOG ch=""1"" rtu=""2"" pt=""4"" name=""Насос 2"">
  <ALARM id=""2"" inuse=""1"" imp=""2"" filt=""2"" per=""0"" grp=""1"" a.2EName=""Обратная связь"" mzonal=""0"" indr=""1"" sign=""0"" cval=""#TT:1:2:3"" weekmap=""00"" yearmap=""000000000000"" daymap=""000000000000"" />
  <ALARM id=""3"" inuse=""1"" imp=""1"" filt=""3"" per=""0"" grp=""1"" a.2EName=""Зоны"" mzonal=""1"" indr=""0"" sign=""0"" cval=""Expr"" a.2EExpr=""z1;z2"" weekmap=""00"" yearmap=""000000000000"" daymap=""000000000000"" a.2EP2=""p"" param2=""-2"" />
 </ANALOG>
 <ANALOG ch=""2"" rtu=""1"" pt=""1"" name=""Пустой"" />
</InterfaceSSHConfig>";

        public readonly AppInfrastructure Infr = new AppInfrastructure();
        public readonly MainForm Form;

        readonly string[] _settingsPaths;
        /// <summary>
        /// Matches _settingsPaths by index; null means the file did not exist before the test, so
        /// Dispose deletes it.
        /// </summary>
        readonly byte[][] _settings;

        public TestApp(bool load = true)
        {
            Infr.Initialize();
            // The machine's own settings are put back when the test ends.
            _settingsPaths = new[] { Infr.SettingsFilePath, Path.Combine(Infr.CommonDirPath, Infr.SetpointGridSettingsFileName) };
            _settings = _settingsPaths.Select(p => File.Exists(p) ? File.ReadAllBytes(p) : null).ToArray();
            Form = new MainForm();
            // Pumping after Show lets the form's queued messages run before any configuration is
            // loaded.
            Form.Show();
            Pump();
            if (load)
            {
                Infr.LoadFromFile(WriteFile(Sample));
                Pump();
            }
        }

        public UI.TitGrid.Controller Tits { get { return Infr.TitCollectionController; } }

        public UI.AlarmGrid.Controller Alarms { get { return Infr.AlarmCollectionController; } }

        public Data.Tit Tit(int index)
        {
            return Infr.ServerModel.TitCollection[index];
        }

        /// <summary>Makes the point current as a click would, and waits for the setpoint grid.</summary>
        public void Select(int titIndex)
        {
            Tits.CurrItem = Tit(titIndex);
            Pump();
        }

        public static string WriteFile(string text)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a new file
            // name.
            string path = Path.Combine(Path.GetTempPath(), "tallanix-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Handles the UI's pending messages for a while, delayed notifications included.</summary>
        public static void Pump(int ms = 300)
        {
            // The loop runs for the full period even after the queue empties, so notifications
            // posted with a delay still get handled; the default 300 ms gives about 30 passes of
            // DoEvents.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Acts on the first shown form of type T, such as a modal dialog opened next.</summary>
        public static IDisposable OnDialog<T>(Action<T> act) where T : Form
        {
            // A WinForms timer ticks on the UI thread, so the check runs only while messages are
            // pumped, for example inside a modal dialog's own loop.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                // The timer is stopped and disposed before act runs, so act runs once even if it
                // pumps messages or opens another dialog.
                timer.Stop();
                timer.Dispose();
                act(form);
            };
            timer.Start();
            // Returning the timer lets the caller dispose it if no matching form ever appears.
            return timer;
        }

        public static TField Field<TField>(object owner, string name)
        {
            // Only non-public instance fields of the runtime type are searched; for an unknown
            // name GetField returns null and the GetValue call throws.
            return (TField)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Click(Form form, string buttonField)
        {
            Field<Button>(form, buttonField).PerformClick();
        }

        /// <summary>The displayed texts of a grid row.</summary>
        public static string[] Row(DevExpress.XtraGrid.GridControl gridControl, int row)
        {
            // Convert.ToString turns a null formatted value into an empty string.
            return gridControl.Grid.Rows[row].Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.FormattedValue)).ToArray();
        }

        public static DataGridViewCell Cell(DevExpress.XtraGrid.GridControl gridControl, int row, string columnName)
        {
            return gridControl.Grid.Rows[row].Cells[columnName];
        }

        /// <summary>Presses a mouse button over a cell (row -1: below the rows) as the user would.</summary>
        public static void Mouse(DevExpress.XtraGrid.GridControl gridControl, string handler, MouseButtons button, int row, string columnName)
        {
            DataGridView grid = gridControl.Grid;
            // For row -1 this is a 2-pixel strip starting 4 pixels above the grid's bottom edge; a
            // 200-pixel-high grid is hit at y 197. Otherwise it is the cell's display rectangle,
            // hit at its centre.
            Rectangle r = row < 0 ? new Rectangle(0, grid.Height - 4, grid.Width, 2) : grid.GetCellDisplayRectangle(grid.Columns[columnName].Index, row, false);
            var args = new MouseEventArgs(button, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
            // The protected handler is looked up on Control and invoked on the grid, so the grid's
            // own override runs without real mouse input.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { args });
        }

        /// <summary>Right-clicks a cell and clicks the item of the context menu that appears.</summary>
        public static void Menu(DevExpress.XtraGrid.GridControl gridControl, int row, string columnName, string caption)
        {
            Mouse(gridControl, "OnMouseDown", MouseButtons.Right, row, columnName);
            // The right-click above is what causes this strip to be shown.
            ContextMenuStrip strip = DevExpress.XtraGrid.Menu.GridViewMenu.LastShownStrip;
            // First throws if no item has the caption.
            strip.Items.Cast<ToolStripItem>().First(i => i.Text == caption).PerformClick();
            strip.Close();
            Pump();
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            // The infrastructure is disposed only after the form is closed and disposed.
            Infr.Dispose();
            for (int i = 0; i < _settingsPaths.Length; i++)
            {
                // Files that existed are written back byte for byte; files the test created are
                // removed.
                if (_settings[i] != null)
                    File.WriteAllBytes(_settingsPaths[i], _settings[i]);
                else
                    File.Delete(_settingsPaths[i]);
            }
        }
    }
}
