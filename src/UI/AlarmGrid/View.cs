/*
 * Holds the DevExpress grid, its banded view and a binding source for the setpoint rows. The
 * fields are internal so the controller in the same assembly can build bands and columns on them.
 * SetController only stores the controller. Until Initialize is called, the grid has no data
 * source.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;

namespace TallaNix.UI.AlarmGrid
{
    /// <summary>
    /// The banded setpoint grid of the current point; its Controller builds the bands and drives it.
    /// </summary>
    public class View : XtraUserControl
    {
        Controller _controller;

        internal GridControl gridControl;
        internal BandedGridView bandedGridView1;
        internal BindingSource itemsBindingSource;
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
            bandedGridView1 = new BandedGridView();
            itemsBindingSource = new BindingSource(components);
            ((ISupportInitialize)gridControl).BeginInit();
            ((ISupportInitialize)bandedGridView1).BeginInit();
            ((ISupportInitialize)itemsBindingSource).BeginInit();
            SuspendLayout();
            // gridControl
            gridControl.Dock = DockStyle.Fill;
            gridControl.MainView = bandedGridView1;
            gridControl.Name = "gridControl";
            gridControl.TabIndex = 0;
            gridControl.ViewCollection.AddRange(new BaseView[] { bandedGridView1 });
            // bandedGridView1
            bandedGridView1.GridControl = gridControl;
            bandedGridView1.Name = "bandedGridView1";
            bandedGridView1.OptionsView.ShowViewCaption = true;
            bandedGridView1.ViewCaption = "Уставки";
            // View
            AutoScaleDimensions = new System.Drawing.SizeF(7f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(gridControl);
            Name = "View";
            Size = new System.Drawing.Size(800, 500);
            ((ISupportInitialize)gridControl).EndInit();
            ((ISupportInitialize)bandedGridView1).EndInit();
            ((ISupportInitialize)itemsBindingSource).EndInit();
            ResumeLayout(false);
        }
    }
}
