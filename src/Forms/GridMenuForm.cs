/*
 * A dialog fills several selected cells of one grid column in a single step. TryDialog opens it
 * only for a cell selection of two or more data cells in one column that carries a
 * PropDescrGridColumnHelper. It passes the cells sorted by row handle. ExecuteCore works out the
 * column's value type from the first cell and shows the sample value. Each button handler then
 * writes through the helper into the row objects: the same value, null, or an incrementing
 * sequence. Each handler refreshes the form's view in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using TallaNix.UI.Services;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using SSH.Eula.Util.Xml;

namespace TallaNix.Forms
{
	public class GridMenuForm : XtraForm
	{
		GridView _gridView;
		PropDescrGridColumnHelper _columnHelper;
		GridCell[] _sortedCells;
		Type _valueType;
		/// <summary>
		/// This field is static, so it is shared by every instance of the dialog. It seeds the step
		/// spin edit, and the list fill resets it to 1.
		/// </summary>
		static decimal _step = 1;

		SimpleButton cancelButton;
		TextEdit firstTextEdit;
		LabelControl label;
		LabelControl labelControl1;
		SpinEdit stepSpinEdit;
		SimpleButton toListButton;
		SimpleButton toNullButton;
		SimpleButton toValueButton;
		IContainer components = null;

		public static void TryDialog(GridView gridView)
		{
			// Returns silently without showing anything when the selection does not qualify: not
			// cell mode, fewer than two cells, no helper tag, a negative row handle, or a cell in
			// another column.
			if (gridView.OptionsSelection.MultiSelectMode != GridMultiSelectMode.CellSelect)
				return;
			var selectedCells = gridView.GetSelectedCells();
			if (selectedCells.Length < 2)
				return;
			GridColumn column = selectedCells[0].Column;
			var helper = column.Tag as PropDescrGridColumnHelper;
			if (helper == null)
				return;
			int begin = selectedCells[0].RowHandle;
			if (begin < 0)
				return;
			for (int i = 1; i < selectedCells.Length; i++)
			{
				GridCell gridCell = selectedCells[i];
				if (gridCell.RowHandle < 0)
					return;
				if (gridCell.Column != column)
					return;
				if (gridCell.RowHandle < begin)
					begin = gridCell.RowHandle;
			}
			// Sorting by row handle makes sortedCells[0] the topmost cell. That cell supplies the
			// sample value, and the list fill counts up from it downward.
			GridCell[] sortedCells = selectedCells.OrderBy(it => it.RowHandle).ToArray();
			using (var form = new GridMenuForm())
			{
				form.ExecuteCore(gridView, sortedCells, helper);
			}
		}

		GridMenuForm()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		void ExecuteCore(GridView gridView, GridCell[] sortedCells, PropDescrGridColumnHelper columnHelper)
		{
			_gridView = gridView;
			_columnHelper = columnHelper;
			_sortedCells = sortedCells;
			GridCell cell = sortedCells[0];
			object row = _gridView.GetRow(cell.RowHandle);
			object sourceValue = _columnHelper.GetSourceValue(row);

			// определить значимый тип
			_valueType = null;
			if (sourceValue != null)
			{
				_valueType = sourceValue.GetType();
				_valueType = Nullable.GetUnderlyingType(_valueType) ?? _valueType;
			}
			else
			{
				_valueType = columnHelper.PropertyDescriptor.PropertyType;
				_valueType = Nullable.GetUnderlyingType(_valueType) ?? _valueType;
			}

			firstTextEdit.EditValue = sourceValue;

			RepositoryItemSpinEdit spinEdit = stepSpinEdit.Properties;
			spinEdit.Mask.MaskType = MaskType.Numeric;
			spinEdit.IsFloatValue = true;
			stepSpinEdit.EditValue = _step;
			firstTextEdit.Select();

			base.ShowDialog();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		void toListButton_Click(object sender, EventArgs e)
		{
			_step = 1;
			object value = firstTextEdit.EditValue;

			decimal d;
			string leftString;
			string rightString;
			// The sample must split into left text, a decimal number and right text; otherwise a
			// message is shown and nothing is changed.
			if (!value.TryGetIncrementFormat(out d, out leftString, out rightString))
			{
				XtraMessageBox.Show(this, "Образцовое значение?");
				return;
			}
			try
			{
				// The first cell receives the sample itself, converted to the column type. Each
				// following cell gets left + (d + step) + right. For example, if the sample splits
				// as "K", 5, "", the next cells receive "K6" and "K7". The invariant culture keeps
				// a dot as the decimal separator.
				value = XmlFns.ChangeType(value, _valueType, value);
				_columnHelper.SetSourceValue(_gridView.GetRow(_sortedCells[0].RowHandle), value);
				decimal current = d;
				for (int i = 1; i < _sortedCells.Length; i++)
				{
					current += _step;
					var cell = _sortedCells[i];
					var row = _gridView.GetRow(cell.RowHandle);
					string str = leftString + current.ToString(CultureInfo.InvariantCulture) + rightString;
					object v = XmlFns.ChangeType(str, _valueType, null);
					_columnHelper.SetSourceValue(row, v);
				}
			}
			finally
			{
				// The view is refreshed even if a conversion throws partway through. In that case
				// the cells already written keep their new values.
				_columnHelper.Form.ResetView();
			}
			DialogResult = DialogResult.OK;
		}

		void toValueButton_Click(object sender, EventArgs e)
		{
			object value = firstTextEdit.EditValue;
			// The sample is converted once and the same object is assigned to every selected row.
			if (_valueType != null)
				value = XmlFns.ChangeType(value, _valueType, value);
			try
			{
				foreach (GridCell cell in _sortedCells)
				{
					object row = _gridView.GetRow(cell.RowHandle);
					_columnHelper.SetSourceValue(row, value);
				}
			}
			finally
			{
				_columnHelper.Form.ResetView();
			}
			DialogResult = DialogResult.OK;
		}

		void toNullButton_Click(object sender, EventArgs e)
		{
			try
			{
				foreach (GridCell cell in _sortedCells)
				{
					object row = _gridView.GetRow(cell.RowHandle);
					_columnHelper.SetSourceValue(row, null);
				}
			}
			finally
			{
				_columnHelper.Form.ResetView();
			}
			DialogResult = DialogResult.OK;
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
			cancelButton = new SimpleButton();
			firstTextEdit = new TextEdit();
			label = new LabelControl();
			labelControl1 = new LabelControl();
			stepSpinEdit = new SpinEdit();
			toListButton = new SimpleButton();
			toNullButton = new SimpleButton();
			toValueButton = new SimpleButton();
			((ISupportInitialize)firstTextEdit.Properties).BeginInit();
			((ISupportInitialize)stepSpinEdit.Properties).BeginInit();
			SuspendLayout();
			// cancelButton
			cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(13, 169);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(315, 30);
			cancelButton.TabIndex = 49;
			cancelButton.TabStop = false;
			cancelButton.Text = "Отмена";
			cancelButton.Click += cancelButton_Click;
			// firstTextEdit
			firstTextEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			firstTextEdit.Location = new Point(154, 11);
			firstTextEdit.Name = "firstTextEdit";
			firstTextEdit.Size = new Size(96, 22);
			firstTextEdit.TabIndex = 1;
			// label
			label.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			label.Location = new Point(15, 14);
			label.Name = "label";
			label.Size = new Size(130, 16);
			label.TabIndex = 50;
			label.Text = "Образцовое значение";
			// labelControl1
			labelControl1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			labelControl1.Location = new Point(15, 37);
			labelControl1.Name = "labelControl1";
			labelControl1.Size = new Size(24, 16);
			labelControl1.TabIndex = 50;
			labelControl1.Text = "Шаг";
			labelControl1.Visible = false;
			// stepSpinEdit
			stepSpinEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			stepSpinEdit.EditValue = new decimal(new int[] { 1, 0, 0, 0 });
			stepSpinEdit.Location = new Point(154, 34);
			stepSpinEdit.Name = "stepSpinEdit";
			stepSpinEdit.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton() });
			stepSpinEdit.Properties.EditValueChangedFiringMode = EditValueChangedFiringMode.Buffered;
			stepSpinEdit.Properties.Mask.MaskType = MaskType.None;
			stepSpinEdit.Size = new Size(96, 22);
			stepSpinEdit.TabIndex = 2;
			stepSpinEdit.Visible = false;
			// toListButton
			toListButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			toListButton.Appearance.Options.UseTextOptions = true;
			toListButton.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
			toListButton.Location = new Point(13, 80);
			toListButton.Name = "toListButton";
			toListButton.Size = new Size(315, 30);
			toListButton.TabIndex = 48;
			toListButton.TabStop = false;
			toListButton.Text = " = Образцовое значение с нарастанием +1 ";
			toListButton.Click += toListButton_Click;
			// toNullButton
			toNullButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			toNullButton.Location = new Point(13, 116);
			toNullButton.Name = "toNullButton";
			toNullButton.Size = new Size(315, 30);
			toNullButton.TabIndex = 48;
			toNullButton.TabStop = false;
			toNullButton.Text = "Очистить";
			toNullButton.Click += toNullButton_Click;
			// toValueButton
			toValueButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			toValueButton.Appearance.Options.UseTextOptions = true;
			toValueButton.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
			toValueButton.Location = new Point(13, 44);
			toValueButton.Name = "toValueButton";
			toValueButton.Size = new Size(315, 30);
			toValueButton.TabIndex = 48;
			toValueButton.TabStop = false;
			toValueButton.Text = " = Образцовое значение";
			toValueButton.Click += toValueButton_Click;
			// GridMenuForm
			AutoScaleDimensions = new SizeF(7f, 16f);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			ClientSize = new Size(340, 214);
			Controls.Add(labelControl1);
			Controls.Add(firstTextEdit);
			Controls.Add(label);
			Controls.Add(cancelButton);
			Controls.Add(toValueButton);
			Controls.Add(toNullButton);
			Controls.Add(toListButton);
			Controls.Add(stepSpinEdit);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "GridMenuForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Изменить значения в выделенных ячейках";
			((ISupportInitialize)firstTextEdit.Properties).EndInit();
			((ISupportInitialize)stepSpinEdit.Properties).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
