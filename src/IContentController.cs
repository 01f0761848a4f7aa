/*
 * Interfaces for a controller exposing a WinForms view, a DevExpress grid-backed items view with
 * reset operations, and a disposing callback.
 */
using System.Windows.Forms;

namespace TallaNix
{
    public interface IContentController
    {

        Control View { get; }
    }

    public interface IItemsViewImplementation
    {
        void ResetCurrentItem();
        void ResetCurrentItemAndDependentUi();
        void ResetView();
        DevExpress.XtraGrid.Views.Grid.GridView GridView { get; }
    }

    public interface IOnDisposing
    {
        void OnDisposing();
    }
}
