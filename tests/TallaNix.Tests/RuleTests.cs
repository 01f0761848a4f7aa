/*
 * The tests drive the grids of a TestApp with simulated mouse clicks and menu picks, then check
 * bookmark slots, the sort order, menu captions and the values a fill writes. MenuCaptions opens
 * the setpoint grid's context menu and returns its item texts. Fill selects cells in one column
 * and answers GridMenuForm with a sample and a button, so each call is one fill job.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TallaNix.Data;
using TallaNix.Forms;
using Xunit;

namespace TallaNix.Tests
{
    /// <summary>The rules the grid jobs rest on: bookmarks, their sort, menus and the fill dialog.</summary>
    public class RuleTests
    {
        static string[] MenuCaptions(DevExpress.XtraGrid.GridControl gridControl, int row)
        {
            // A right-click raises the grid's context menu; the strip is closed at once, and only
            // menu item texts are returned, so separators are skipped.
            TestApp.Mouse(gridControl, "OnMouseDown", MouseButtons.Right, row, "Name");
            ContextMenuStrip strip = DevExpress.XtraGrid.Menu.GridViewMenu.LastShownStrip;
            strip.Close();
            return strip.Items.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void ABookmarkSlotHoldsOnePointAndEmptySlotsSortLast()
        {
            using (var app = new TestApp())
            {
                var gridControl = app.Tits.View.gridControl;
                TestApp.Menu(gridControl, 0, "ObjectName", "Закладка #5");
                TestApp.Menu(gridControl, 2, "ObjectName", "Закладка #1");
                // A slot holds one point: giving slot 5 to point 1 takes it away from point 0.
                TestApp.Menu(gridControl, 1, "ObjectName", "Закладка #5");
                Assert.Null(app.Tit(0).BookmarkNum);
                Assert.Same(app.Tit(1), app.Infr.TitBookmarks[5]);
                // A point moved to another slot empties its old one; that slot given to another
                // point leaves the moved point's "#" as it is.
                TestApp.Menu(gridControl, 1, "ObjectName", "Закладка #1");
                // Moving point 1 to slot 1 empties slot 5 and takes slot 1 from point 2.
                Assert.Null(app.Infr.TitBookmarks[5]);
                Assert.Null(app.Tit(2).BookmarkNum);
                TestApp.Menu(gridControl, 2, "ObjectName", "Закладка #5");
                // Giving slot 5 to point 2 leaves point 1 at number 1.
                Assert.Equal(1, app.Tit(1).BookmarkNum);

                DataGridView grid = gridControl.Grid;
                // OnColumnHeaderMouseClick is protected, so reflection raises the header click
                // that sorts by the bookmark column.
                typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(grid.Columns["BookmarkNum"].Index, -1, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)) });
                // Ascending: point 1 (#1), then point 2 (#5), then point 0, which has no slot and
                // sorts last.
                Assert.Equal(new[] { "Насос 2", "Пустой", "Насос 1" }, Enumerable.Range(0, 3).Select(r => TestApp.Row(gridControl, r)[3]).ToArray());

                app.Infr.LoadFromFile(TestApp.WriteFile(TestApp.Sample));
                // Loading a file empties every slot.
                Assert.All(app.Infr.TitBookmarks, Assert.Null);
            }
        }

        [Fact]
        public void SetpointMenusDependOnTheClickAndTheSelection()
        {
            using (var app = new TestApp())
            {
                // Slot 2 holds the current point itself, and the expected menus offer only slot 4.
                app.Infr.TitBookmarks[2] = app.Tit(0);
                app.Infr.TitBookmarks[4] = app.Tit(1);
                var gridControl = app.Alarms.View.gridControl;
                Assert.Equal(new[] { "Добавить уставку", "Добавить уставки из закладки #4" }, MenuCaptions(gridControl, -1));
                // A click on a row offers copy-of-current and delete-row in place of plain add.
                Assert.Equal(new[] { "Добавить уставку по образцу текущей записи", "Добавить уставки из закладки #4", "Удалить строку" }, MenuCaptions(gridControl, 0));

                gridControl.Grid.ClearSelection();
                gridControl.Grid.Rows[0].Cells["Id"].Selected = true;
                gridControl.Grid.Rows[1].Cells["Name"].Selected = true;
                // With cells in two rows selected, only delete-selected is offered.
                Assert.Equal(new[] { "Удалить выделенные строки" }, MenuCaptions(gridControl, 1));
                // Each selected cell counts as its whole row, ColumnCount cells per row.
                Assert.Equal(gridControl.Grid.ColumnCount * 2, app.Alarms.View.bandedGridView1.GetSelectedCells().Length);
            }
        }

        static void Fill(TestApp app, string column, int rows, string sample, string button)
        {
            var grid = app.Alarms.View.gridControl.Grid;
            grid.ClearSelection();
            for (int row = 0; row < rows; row++)
                grid.Rows[row].Cells[column].Selected = true;
            TestApp.OnDialog<GridMenuForm>(f =>
            {
                TestApp.Field<TextEdit>(f, "firstTextEdit").EditValue = sample;
                TestApp.Click(f, button);
            });
            // Fill and Fill-like tests reach the dialog through TryDialog on the banded view, as
            // the grid menu does.
            GridMenuForm.TryDialog(app.Alarms.View.bandedGridView1);
        }

        [Fact]
        public void FillConvertsToTheColumnTypeAndClears()
        {
            using (var app = new TestApp())
            {
                app.Alarms.AddItemAsDefault();
                var alarms = app.Tit(0).AlarmCollection;
                Fill(app, "P1Value", 3, "1,5", "toListButton");
                // "1,5" is read with the comma as decimal mark and counted up by 1 per row: 1.5,
                // 2.5, 3.5.
                Assert.Equal(new float?[] { 1.5f, 2.5f, 3.5f }, alarms.Select(a => a.P1Value).ToArray());
                Fill(app, "PeriodInSec", 3, "15", "toValueButton");
                Assert.Equal(new[] { 15, 15, 15 }, alarms.Select(a => a.PeriodInSec).ToArray());
                Fill(app, "P1Value", 2, "", "toNullButton");
                // Clearing touches only the first two selected rows, and the third keeps 3.5.
                Assert.Equal(new float?[] { null, null, 3.5f }, alarms.Select(a => a.P1Value).ToArray());
                Fill(app, "Name", 2, "Насос 9", "toListButton");
                // Counting past 9 gives 10 and keeps the text before the number.
                Assert.Equal(new[] { "Насос 9", "Насос 10" }, alarms.Take(2).Select(a => a.Name).ToArray());
            }
        }

        [Fact]
        public void FillAsksForASampleWithANumberAndNeedsOneColumn()
        {
            using (var app = new TestApp())
            {
                string message = null;
                TestApp.OnDialog<GridMenuForm>(f =>
                {
                    // A sample with no digit in it cannot be counted up.
                    TestApp.Field<TextEdit>(f, "firstTextEdit").EditValue = "нет числа";
                    TestApp.OnDialog<MessageBoxForm>(m =>
                    {
                        message = m.Label.Text;
                        m.Close();
                    });
                    TestApp.Click(f, "toListButton");
                    // After the message is closed, Cancel closes the form without filling.
                    TestApp.Click(f, "cancelButton");
                });
                var grid = app.Alarms.View.gridControl.Grid;
                grid.ClearSelection();
                grid.Rows[0].Cells["Name"].Selected = true;
                grid.Rows[1].Cells["Name"].Selected = true;
                GridMenuForm.TryDialog(app.Alarms.View.bandedGridView1);
                Assert.Equal("Образцовое значение?", message);
                // The first name keeps its loaded value.
                Assert.Equal("Давление", app.Tit(0).AlarmCollection[0].Name);

                // A cell in a second column makes the selection span two columns, and then
                // TryDialog is expected not to open the form.
                grid.Rows[1].Cells["P2Name"].Selected = true;
                bool opened = false;
                using (TestApp.OnDialog<GridMenuForm>(f => { opened = true; f.Close(); }))
                    GridMenuForm.TryDialog(app.Alarms.View.bandedGridView1);
                Assert.False(opened);
            }
        }
    }
}
