/*
 * Each test builds a TestApp, which opens the main window with a point grid (Tits) and a setpoint
 * grid (Alarms), usually with TestApp.Sample loaded, then drives one job through menus, grid
 * cells, dialogs or AppInfrastructure calls. It then checks both the grid text and the model
 * objects behind it. Dialogs are answered by actions registered with TestApp.OnDialog before the
 * call that opens them. The server tests point the process-wide TALLANIX_TMS_ROOT variable at a
 * fresh temporary folder, so each run reads and writes its own files.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using SSH.Eula.Util;
using TallaNix.Data;
using TallaNix.Forms;
using Xunit;

namespace TallaNix.Tests
{
    /// <summary>One short test a job of the program, through the main window and its grids.</summary>
    public class JobTests
    {
        [Fact]
        public void Start_OpensTheMainWindowWithEmptyGrids()
        {
            // load: false skips the sample file, so both grids start with no rows.
            using (var app = new TestApp(load: false))
            {
                Assert.True(app.Form.Visible);
                Assert.Equal("Редактор уставок", app.Form.Text);
                Assert.Equal(0, app.Tits.View.gridControl.Grid.RowCount);
                Assert.Equal(0, app.Alarms.View.gridControl.Grid.RowCount);
                // Only the end of the path is checked, because its root depends on the machine and
                // user.
                Assert.EndsWith(Path.Combine("TelleNix", "SetpointEditor", "settings.xml"), app.Infr.SettingsFilePath);
                // The expected captions fix both the translation of each importance and the order
                // CreateList returns them in.
                Assert.Equal(new[] { "оперативное состояние", "предупредительный 2", "предупредительный 1", "авария" },
                    EnumTranslator.Instance.CreateList<AlarmImportance>().Select(p => p.Value).ToArray());
            }
        }

        [Fact]
        public void OpenFile_ShowsThePoints()
        {
            // The default TestApp loads the sample, which holds three points.
            using (var app = new TestApp())
            {
                Assert.Equal(3, app.Tits.View.gridControl.Grid.RowCount);
                // A point row reads: bookmark slot, modified mark, setpoint count, object name,
                // address; the first two stay blank for an untouched point without a bookmark.
                Assert.Equal(new[] { "", "", "2", "Насос 1", "#TT:1:2:3" }, TestApp.Row(app.Tits.View.gridControl, 0));
                // A missing file surfaces as a GeneralException whose message quotes the path in
                // brackets.
                Assert.Equal("Файл [/nonexistent.xml] не найден.", Assert.Throws<GeneralException>(() => app.Infr.LoadFromFile("/nonexistent.xml")).Message);
            }
        }

        [Fact]
        public void LoadFromServer_ThroughTheConnectionDialog()
        {
            // A unique folder per run keeps repeated runs from reading each other's setpoints.xml.
            string root = Path.Combine(Path.GetTempPath(), "tallanix-tms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "local", "TMS"));
            File.WriteAllText(Path.Combine(root, "local", "TMS", "setpoints.xml"), TestApp.Sample);
            Environment.SetEnvironmentVariable("TALLANIX_TMS_ROOT", root);
            using (var app = new TestApp(load: false))
            {
                // With a blank location and name, the test expects the read to come from
                // root\local\TMS, where the sample was written.
                app.Infr.TmsLocation = "";
                app.Infr.TmsName = "";
                // OK accepts the connection dialog, so the load goes ahead.
                TestApp.OnDialog<ServerOperationForm>(f => TestApp.Click(f, "okButton"));
                app.Infr.LoadFromServer();
                // Pump is called before the checks so that pending UI work has run.
                TestApp.Pump();
                ServerModel model = app.Infr.ServerModel;
                Assert.Equal(3, model.TitCollection.Count);
                // The two rows are the setpoints of the first point, which is current after the
                // load.
                Assert.Equal(2, app.Alarms.View.gridControl.Grid.RowCount);

                // Cancel aborts the load, so the same ServerModel instance stays in place rather
                // than a new one.
                TestApp.OnDialog<ServerOperationForm>(f => TestApp.Click(f, "cancelButton"));
                app.Infr.LoadFromServer();
                Assert.Same(model, app.Infr.ServerModel);

                // A null name shows up as TMS in the message, so the expected connection falls
                // back to that name.
                Assert.Equal("Нет соединения с сервером nowhere\\TMS", Assert.Throws<GeneralException>(() => ServerFns.CreateConnection("nowhere", null, "u", "p")).Message);
            }
        }

        [Fact]
        public void Browse_ShowsTheSetpointsOfTheCurrentPoint()
        {
            using (var app = new TestApp())
            {
                // Selecting a row in the point grid makes that point the one the setpoint grid
                // shows.
                app.Select(1);
                Assert.Same(app.Tit(1), app.Alarms.Tit);
                // Sixteen columns; the last three are the weekmap as two hex digits and the
                // yearmap and daymap as twelve each, all zero for this setpoint.
                Assert.Equal(new[] { "2", "True", "Обратная связь", "предупредительный 1", "0", "Стабильность взведения", ">", "Телеизмерение", "#TT:1:2:3", "", "", "", "", "00", "000000000000", "000000000000" },
                    TestApp.Row(app.Alarms.View.gridControl, 0));
                // The second setpoint of point 1 has a zonal operand, so its operand text is the
                // zone list.
                Assert.Equal(new[] { "Зоны", "предупредительный 2", "Зоны", "z1;z2", "p", "-2" },
                    new[] { "Name", "Importance", "FireOperandType", "FireOperandText", "P2Name", "P2Value" }.Select(c => Convert.ToString(TestApp.Cell(app.Alarms.View.gridControl, 1, c).FormattedValue)).ToArray());
                Assert.Equal("Условие срабатывания уставки / Операция", app.Alarms.View.gridControl.Grid.Columns["FireOperationType"].HeaderText);

                app.Select(0);
                // Point 0's first setpoint shows weekmap 7F, yearmap 0F0000000000 and daymap all
                // FF, the same values ModelTests reads from the saved sample.
                Assert.Equal(new[] { "7F", "0F0000000000", "FFFFFFFFFFFF" }, TestApp.Row(app.Alarms.View.gridControl, 0).Skip(13).ToArray());
            }
        }

        [Fact]
        public void Edit_ReachesTheModelAndMarksItModified()
        {
            using (var app = new TestApp())
            {
                var gridControl = app.Alarms.View.gridControl;
                // Setting a cell's Value writes straight through to the bound TitAlarm, without
                // BeginEdit.
                TestApp.Cell(gridControl, 0, "Name").Value = "Новое";
                TitAlarm alarm = app.Tit(0).AlarmCollection[0];
                Assert.Equal("Новое", alarm.Name);
                // A single edit marks the point, adds "*" to the window title and shows "*" in the
                // point grid's second column.
                Assert.True(app.Tit(0).IsModified);
                Assert.EndsWith("*", app.Form.Text);
                Assert.Equal("*", TestApp.Row(app.Tits.View.gridControl, 0)[1]);

                DataGridView grid = gridControl.Grid;
                // The algorithm column edits through a combo box, so the test has to start an edit
                // to reach EditingControl.
                grid.CurrentCell = TestApp.Cell(gridControl, 0, "AlgType");
                grid.BeginEdit(false);
                var dropDown = (ComboBox)grid.EditingControl;
                Assert.Equal(new[] { "Среднее за период", "Фильтр I порядка", "Стабильность взведения", "Стаб.взведения/снятия" }, dropDown.Items.Cast<object>().Select(i => i.ToString()).ToArray());
                dropDown.SelectedIndex = 3;
                // Marking the cell dirty lets EndEdit push the new choice into the cell's value
                // and so into the model.
                grid.NotifyCurrentCellDirty(true);
                grid.EndEdit();
                // Index 3 is the fourth caption, which corresponds to StableOnOff.
                Assert.Equal(AlarmAlgType.StableOnOff, alarm.AlgType);

                TestApp.Cell(gridControl, 0, "P2Value").Value = "2.5";
                // An empty string gives a null P1Value, not 0.
                TestApp.Cell(gridControl, 0, "P1Value").Value = "";
                Assert.Equal(new float?[] { null, 2.5f }, new[] { alarm.P1Value, alarm.P2Value });
            }
        }

        [Fact]
        public void Add_FromTheGridMenuAndTheMainWindow()
        {
            using (var app = new TestApp())
            {
                var gridControl = app.Alarms.View.gridControl;
                // Row -1 clicks below the rows, where only plain add is offered. The new id is the
                // point's maximum plus one: point 0 holds ids 1 and 4, so the new id is 5, and the
                // new setpoint starts not in use.
                TestApp.Menu(gridControl, -1, "Name", "Добавить уставку");
                TitAlarm added = app.Tit(0).AlarmCollection.Last();
                Assert.Equal(5, added.Id);
                Assert.False(added.InUse);
                Assert.Equal(3, gridControl.Grid.RowCount);

                // The copy takes the current row's fields but gets its own id 6, InUse false and
                // no name.
                TestApp.Menu(gridControl, 0, "Name", "Добавить уставку по образцу текущей записи");
                TitAlarm copy = app.Tit(0).AlarmCollection.Last();
                Assert.Equal(new object[] { 6, false, null, AlarmImportance.Emergency, "12.5", (byte)0x7F }, new object[] { copy.Id, copy.InUse, copy.Name, copy.Importance, copy.FireOperandText, copy.Weekmap });

                // AddItem opens AddAlarmForm, and its default button adds one more setpoint with
                // id 7: 2 original rows plus 3 added gives 5.
                TestApp.OnDialog<AddAlarmForm>(f => TestApp.Click(f, "defaultButton"));
                app.Alarms.AddItem();
                Assert.Equal(7, app.Tit(0).AlarmCollection.Last().Id);
                Assert.Equal(5, gridControl.Grid.RowCount);
            }
        }

        [Fact]
        public void Bookmarks_PutAPointInASlotAndCopyItsSetpoints()
        {
            using (var app = new TestApp())
            {
                // The slot number is both the point's BookmarkNum and the index into TitBookmarks,
                // and the grid's first column shows it.
                TestApp.Menu(app.Tits.View.gridControl, 1, "ObjectName", "Закладка #3");
                Assert.Equal(3, app.Tit(1).BookmarkNum);
                Assert.Same(app.Tit(1), app.Infr.TitBookmarks[3]);
                Assert.Equal("3", TestApp.Row(app.Tits.View.gridControl, 1)[0]);

                app.Select(2);
                // Point 2 has no setpoints, so the two copied from point 1 are renumbered 1 and 2
                // from its maximum of 0. The source's first setpoint has id 2, as the Browse test
                // shows.
                TestApp.Menu(app.Alarms.View.gridControl, -1, "Name", "Добавить уставки из закладки #3");
                Assert.Equal(new[] { 1, 2 }, app.Tit(2).AlarmCollection.Select(a => a.Id).ToArray());
                Assert.Equal(new[] { "#TT:1:2:3", "z1;z2" }, app.Tit(2).AlarmCollection.Select(a => a.FireOperandText).ToArray());
                Assert.Equal(2, app.Alarms.View.gridControl.Grid.RowCount);
            }
        }

        [Fact]
        public void Remove_OneRowAndTheSelectedRows()
        {
            using (var app = new TestApp())
            {
                var gridControl = app.Alarms.View.gridControl;
                // Row 1 of point 0 is id 4, so only id 1 is left.
                TestApp.Menu(gridControl, 1, "Name", "Удалить строку");
                Assert.Equal(new[] { 1 }, app.Tit(0).AlarmCollection.Select(a => a.Id).ToArray());

                app.Select(1);
                gridControl.Grid.ClearSelection();
                // One selected cell per row is enough to count that row as selected.
                gridControl.Grid.Rows[0].Cells["Name"].Selected = true;
                gridControl.Grid.Rows[1].Cells["Name"].Selected = true;
                // Both of point 1's setpoints go, and the removal marks the point modified.
                TestApp.Menu(gridControl, 1, "Name", "Удалить выделенные строки");
                Assert.Equal(0, app.Tit(1).AlarmCount);
                Assert.Equal(0, gridControl.Grid.RowCount);
                Assert.True(app.Tit(1).IsModified);
            }
        }

        [Fact]
        public void Schedule_OkWritesTheMapsAndCancelKeepsThem()
        {
            using (var app = new TestApp())
            {
                TitAlarm alarm = app.Tit(0).AlarmCollection[0];
                // Cancel must leave the weekmap at 0x7F and the point unmodified.
                TestApp.OnDialog<EditAlarmForm>(f => TestApp.Click(f, "cancelButton"));
                app.Alarms.EditItem();
                Assert.Equal((byte)0x7F, alarm.Weekmap);
                Assert.False(app.Tit(0).IsModified);

                TestApp.OnDialog<EditAlarmForm>(f =>
                {
                    // A set bit shows unchecked: a click on Monday's box checks it and clears bit 0,
                    // a drag over decades 3-5 with "= 0" unchecks them and sets their bits.
                    var days = TestApp.Field<UI.Controls.BitArrayControl>(f, "bitArrayView2").GridView.GridControl;
                    // Monday's row shows False while bit 0 of 0x7F is set.
                    Assert.Equal(new[] { System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(DayOfWeek.Monday), "False" }, TestApp.Row(days, 0));
                    TestApp.Mouse(days, "OnMouseDown", MouseButtons.Left, 0, "Checked");
                    TestApp.Mouse(days, "OnMouseUp", MouseButtons.Left, 0, "Checked");
                    var decades = TestApp.Field<UI.Controls.BitArrayControl>(f, "bitArrayView1").GridView.GridControl;
                    TestApp.Mouse(decades, "OnMouseDown", MouseButtons.Left, 3, "Caption");
                    TestApp.Mouse(decades, "OnMouseMove", MouseButtons.Left, 5, "Caption");
                    TestApp.Mouse(decades, "OnMouseUp", MouseButtons.Left, 5, "Caption");
                    // The mouse-up that ends the drag is expected to have shown a menu whose items
                    // act on the dragged rows.
                    ContextMenuStrip strip = DevExpress.XtraGrid.Menu.GridViewMenu.LastShownStrip;
                    strip.Items.Cast<ToolStripItem>().First(i => i.Text == "выделенные строки: = 0").PerformClick();
                    TestApp.Click(f, "okButton");
                });
                app.Alarms.EditItem();
                // 0x7F with bit 0 cleared is 0x7E.
                Assert.Equal((byte)0x7E, alarm.Weekmap);
                // Worked: yearmap byte 0 starts at 0x0F. Decade bits sit three to a nibble (see
                // ModelTests), so bits 0-2 are decades 0-2 and bit 3 is no decade and drops out on
                // rewrite. Decades 3-5 set bits 4-6 (0x70), and 0x07 | 0x70 = 0x77.
                Assert.Equal(new byte[] { 0x77, 0, 0, 0, 0, 0 }, alarm.Yearmap);
                // The untouched daymap keeps all bits set.
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, alarm.Daymap);
                Assert.True(app.Tit(0).IsModified);
            }
        }

        [Fact]
        public void Fill_SelectedCellsCountUpFromTheSample()
        {
            using (var app = new TestApp())
            {
                // A third setpoint is added so that three rows can be filled.
                app.Alarms.AddItemAsDefault();
                var grid = app.Alarms.View.gridControl.Grid;
                grid.ClearSelection();
                for (int row = 0; row < 3; row++)
                    grid.Rows[row].Cells["Name"].Selected = true;
                TestApp.OnDialog<GridMenuForm>(f =>
                {
                    // The number 5 in the sample counts up by one per selected row, and the text
                    // around it stays: A5x, A6x, A7x.
                    TestApp.Field<TextEdit>(f, "firstTextEdit").EditValue = "A5x";
                    TestApp.Click(f, "toListButton");
                });
                // TryDialog takes the selection from the banded view and opens GridMenuForm for
                // it.
                GridMenuForm.TryDialog(app.Alarms.View.bandedGridView1);
                Assert.Equal(new[] { "A5x", "A6x", "A7x" }, app.Tit(0).AlarmCollection.Select(a => a.Name).ToArray());
            }
        }

        [Fact]
        public void SaveAs_WritesAFileThatLoadsBack()
        {
            using (var app = new TestApp())
            {
                app.Tit(0).AlarmCollection[0].Name = "Сохранено";
                // WriteFile("") gives the path of a fresh temporary file to save into.
                string path = TestApp.WriteFile("");
                app.Infr.SaveModelAs(path);
                app.Infr.LoadFromFile(path);
                Assert.Equal("Сохранено", app.Tit(0).AlarmCollection[0].Name);
                // Loading the saved file leaves the infrastructure unmodified.
                Assert.False(app.Infr.IsModified);
                // The per-point counts show the save kept every setpoint and the empty third
                // point.
                Assert.Equal(new[] { 2, 2, 0 }, app.Infr.ServerModel.TitCollection.Select(t => t.AlarmCount).ToArray());
            }
        }

        [Fact]
        public void SendToServer_UploadsTheModelAndClearsTheMarksUnlessCancelled()
        {
            string root = Path.Combine(Path.GetTempPath(), "tallanix-tms-" + Guid.NewGuid().ToString("N"));
            // The server folder srv\TMS1 matches the TmsLocation and TmsName set below.
            Directory.CreateDirectory(Path.Combine(root, "srv", "TMS1"));
            Environment.SetEnvironmentVariable("TALLANIX_TMS_ROOT", root);
            using (var app = new TestApp())
            {
                app.Infr.TmsLocation = "srv";
                app.Infr.TmsName = "TMS1";
                app.Tit(1).AlarmCollection[0].Name = "Отправлено";
                // A cancelled send leaves the marks.
                TestApp.OnDialog<ServerOperationForm>(f => TestApp.Click(f, "cancelButton"));
                // A cancelled send clears nothing: both flags and the " *" in the title stay.
                app.Infr.SaveModelAndSendToServer();
                Assert.True(app.Infr.IsModified);
                Assert.True(app.Tit(1).IsModified);
                Assert.Equal("Редактор уставок *", app.Form.Text);

                TestApp.OnDialog<ServerOperationForm>(f => TestApp.Click(f, "okButton"));
                app.Infr.SaveModelAndSendToServer();
                Assert.False(app.Infr.IsModified);
                Assert.False(app.Tit(1).IsModified);
                Assert.Equal("Редактор уставок", app.Form.Text);
                // After OK, the server copy holds the same text as the local exchange file, and
                // that file carries the edit.
                Assert.Equal(File.ReadAllText(app.Infr.ExchangeFilePath), File.ReadAllText(Path.Combine(root, "srv", "TMS1", "setpoints.xml")));
                Assert.Contains("Отправлено", File.ReadAllText(app.Infr.ExchangeFilePath));
            }
        }

        [Fact]
        public void Errors_AGeneralExceptionShowsOnlyItsMessage()
        {
            using (var app = new TestApp(load: false))
            {
                string shown = null;
                TestApp.OnDialog<MessageBoxForm>(f =>
                {
                    shown = f.Label.Text;
                    f.Close();
                });
                // Application_ThreadException is private and static, so it is reached by
                // reflection, with a null sender.
                typeof(Program).GetMethod("Application_ThreadException", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    .Invoke(null, new object[] { null, new System.Threading.ThreadExceptionEventArgs(new GeneralException("Файл [x] не найден.", new IOException("inner"))) });
                // The label holds only the outer message: no inner message, type name or stack
                // trace.
                Assert.Equal("Файл [x] не найден.", shown);
                // ParseException without details still lists inner messages, one per line.
                Assert.Contains("inner", ExceptionFns.ParseException(new InvalidOperationException("outer", new IOException("inner")), false));
            }
        }
    }
}
