/*
 * Holds the point grid, its plain grid view, a binding source for the point rows and one image
 * combo editor, all internal so the controller can set them up. SetController only stores the
 * controller. Initialize binds the grid to itemsBindingSource; before that call the grid shows
 * nothing.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace TallaNix.UI.TitGrid
{
    /// <summary>
    /// The point grid; its Controller builds the columns and drives it.
    /// </summary>
    public class View : XtraUserControl
    {
        Controller _controller;

        internal GridControl gridControl;
        internal GridView gridView1;
        internal BindingSource itemsBindingSource;
        /// <summary>
        /// Editor for a boolean column: false shows an empty item and true shows "*" with image
        /// index 0. It is registered in the grid's repository so that columns can use it.
        /// </summary>
        internal RepositoryItemImageComboBox repositoryItemImageComboBox1;
        IContainer components = null;

        public View()
        {
            InitializeComponent();
        }

        public void SetController(Controller controller)
        {
            _controller = controller;
        }

        public void Initialize()
        {
            gridControl.DataSource = itemsBindingSource;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            components = new Container();
            gridControl = new GridControl();
            gridView1 = new GridView();
            repositoryItemImageComboBox1 = new RepositoryItemImageComboBox();
            itemsBindingSource = new BindingSource(components);
            ((ISupportInitialize)gridControl).BeginInit();
            ((ISupportInitialize)gridView1).BeginInit();
            ((ISupportInitialize)repositoryItemImageComboBox1).BeginInit();
            ((ISupportInitialize)itemsBindingSource).BeginInit();
            SuspendLayout();
            // gridControl
            gridControl.Dock = DockStyle.Fill;
            gridControl.MainView = gridView1;
            gridControl.Name = "gridControl";
            gridControl.RepositoryItems.AddRange(new RepositoryItem[] { repositoryItemImageComboBox1 });
            gridControl.TabIndex = 0;
            gridControl.ViewCollection.AddRange(new BaseView[] { gridView1 });
            // gridView1
            gridView1.GridControl = gridControl;
            gridView1.Name = "gridView1";
            gridView1.OptionsView.ShowViewCaption = true;
            gridView1.ViewCaption = "Телеизмерения";
            // repositoryItemImageComboBox1
            repositoryItemImageComboBox1.Items.AddRange(new ImageComboBoxItem[] { new ImageComboBoxItem("", false, -1), new ImageComboBoxItem("*", true, 0) });
            // View
            AutoScaleDimensions = new System.Drawing.SizeF(7f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(gridControl);
            Name = "View";
            Size = new System.Drawing.Size(400, 500);
            ((ISupportInitialize)gridControl).EndInit();
            ((ISupportInitialize)gridView1).EndInit();
            ((ISupportInitialize)repositoryItemImageComboBox1).EndInit();
            ((ISupportInitialize)itemsBindingSource).EndInit();
            ResumeLayout(false);
        }
    }
}
