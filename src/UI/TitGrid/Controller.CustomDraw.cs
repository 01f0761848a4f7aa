using System.Drawing;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using TallaNix.Data;

namespace TallaNix.UI.TitGrid
{
    public partial class Controller
    {
        /// <summary>
        /// Marks the status cell of a modified point, as the setpoint grid colours importance.
        /// </summary>
        private void gridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            if (e.RowHandle == GridControl.InvalidRowHandle) return;

            var tit = _view.gridView1.GetRow(e.RowHandle) as Tit;
            if (tit == null || !tit.IsModified) return;

            if (e.Column.Name == "IsModified")
                e.Appearance.BackColor = Color.Orange;
        }
    }
}
