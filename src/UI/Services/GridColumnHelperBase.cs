using DevExpress.XtraGrid.Menu;

namespace TallaNix.UI.Services
{
    /// <summary>
    /// Kept in a grid column's Tag; a column may offer a menu of its own for a row.
    /// </summary>
    public class GridColumnHelperBase
    {
        /// <summary>
        /// The column's own menu for the row, or null when it has none.
        /// </summary>
        public virtual GridViewMenu TryCreateMenu(object item, int rowHandle)
        {
            return null;
        }
    }
}
