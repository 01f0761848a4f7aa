/*
 * A modal dialog edits three schedule bit masks of a TitAlarm: 36 ten-day periods of the year, 7
 * weekdays and 48 half-hour slots. Execute builds the form and ExecuteCore fills one
 * BitArrayControl per mask from the model before showing the dialog. Only the OK handler writes
 * the three masks back to the same model, so Cancel leaves the model untouched and Execute returns
 * false.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using TallaNix.Data;
using TallaNix.UI.Controls;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace TallaNix.Forms
{
	public class EditAlarmForm : DevExpress.XtraEditors.XtraForm
	{
		TitAlarm _titAlarm;

		SimpleButton cancelButton;
		SimpleButton okButton;
		PanelControl panelControl1;
		BitArrayControl bitArrayView1;
		BitArrayControl bitArrayView2;
		BitArrayControl bitArrayView3;
		IContainer components = null;

		/// <summary>
		/// Returns true only when the user confirmed with OK; the form is disposed either way.
		/// </summary>
		public static bool Execute(TitAlarm model)
		{
			using (var form = new EditAlarmForm())
			{
				return form.ExecuteCore(model);
			}
		}

		EditAlarmForm()
		{
			InitializeComponent();
			Height = AppInfrastructure.Instance.ToScaledSize(1020);
		}

		bool ExecuteCore(TitAlarm titAlarm)
		{
			_titAlarm = titAlarm;
			// The caption shows the alarm's Id and Name.
			this.Text = string.Format("Уставка [ID:{0}] {1}", titAlarm.Id, titAlarm.Name);

			bitArrayView1.Initialize()
				.SetInverse(true);
			bitArrayView1.GridView.ViewCaption = "Декады";
			// Each month gets three items, so item i is month i / 3 and decade i % 3; for example,
			// i = 5 gives the second month's name plus "21-".
			bitArrayView1.SetItems(36, i => string.Format("{0} {1}", GetMonthString(i / 3), GetDecadeString(i % 3)));

			bitArrayView1.SetValues(titAlarm.Yearmap != null ? new BitArray(titAlarm.YearmapToCompact()) : null);

			bitArrayView2.Initialize()
				.SetInverse(true);
			bitArrayView2.GridView.ViewCaption = "Дни недели";
			bitArrayView2.SetItems(7, GetDayOfWeekString);

			// Weekmap is one byte, giving an eight-bit array of which only the first seven items
			// are labelled; bit 0 is the byte's lowest bit.
			bitArrayView2.SetValues(new BitArray(new byte[] { titAlarm.Weekmap }));

			bitArrayView3.Initialize()
				.SetInverse(true);
			bitArrayView3.GridView.ViewCaption = "Часы действия";
			bitArrayView3.SetItems(48, GetHalfHourString);
			bitArrayView3.SetValues(titAlarm.Daymap != null ? new BitArray(titAlarm.Daymap) : null);
			return ShowDialog() == DialogResult.OK;
		}

		static string GetMonthString(int i)
		{
			var dtf = CultureInfo.CurrentCulture.DateTimeFormat;
			return dtf.GetMonthName(i + 1);
		}

		static string GetDecadeString(int i)
		{
			switch (i)
			{
				case 0: return " 1-10";
				case 1: return "11-20";
				case 2: return "21-";
				default: return null;
			}
		}

		static string GetDayOfWeekString(int i)
		{
			// Shifts the week to start on Monday: i = 0 gives Monday and i = 6 gives (6 + 1) % 7 =
			// 0, which is Sunday.
			var dayOfWeek = (DayOfWeek)((i + 1) % 7);
			var dtf = CultureInfo.CurrentCulture.DateTimeFormat;
			return dtf.GetDayName(dayOfWeek);
		}

		/// <summary>
		/// Even i is the first half of hour i / 2 and odd i is the second half; i = 3 gives "01:30
		/// - 02:00" and i = 47 gives "23:30 - 24:00".
		/// </summary>
		static string GetHalfHourString(int i)
		{
			return i % 2 == 0
				? string.Format("{0:00}:00 - {0:00}:30", i / 2)
				: string.Format("{0:00}:30 - {1:00}:00", i / 2, i / 2 + 1);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			_titAlarm.WriteYearmapFromCompact(bitArrayView1.GetValues());

			var weekmapBytes = new byte[1];
			// Copies the weekday bits back into a single byte, keeping the same bit order as when
			// it was loaded.
			bitArrayView2.GetValues().CopyTo(weekmapBytes, 0);
			_titAlarm.Weekmap = weekmapBytes[0];

			_titAlarm.WriteDaymap(bitArrayView3.GetValues());

			// Setting DialogResult closes the modal dialog and makes ExecuteCore return true.
			DialogResult = DialogResult.OK;
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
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
			okButton = new SimpleButton();
			panelControl1 = new PanelControl();
			bitArrayView3 = new BitArrayControl();
			bitArrayView2 = new BitArrayControl();
			bitArrayView1 = new BitArrayControl();
			((ISupportInitialize)panelControl1).BeginInit();
			panelControl1.SuspendLayout();
			SuspendLayout();
			// cancelButton
			cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(676, 48);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(91, 30);
			cancelButton.TabIndex = 47;
			cancelButton.Text = "Отмена";
			cancelButton.Click += cancelButton_Click;
			// okButton
			okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			okButton.Location = new Point(676, 12);
			okButton.Name = "okButton";
			okButton.Size = new Size(91, 30);
			okButton.TabIndex = 46;
			okButton.Text = "Ок";
			okButton.Click += okButton_Click;
			// panelControl1
			panelControl1.BorderStyle = BorderStyles.NoBorder;
			panelControl1.Controls.Add(bitArrayView3);
			panelControl1.Controls.Add(bitArrayView2);
			panelControl1.Controls.Add(bitArrayView1);
			panelControl1.Dock = DockStyle.Left;
			panelControl1.Location = new Point(0, 0);
			panelControl1.Name = "panelControl1";
			panelControl1.Size = new Size(660, 716);
			panelControl1.TabIndex = 55;
			// bitArrayView3
			bitArrayView3.Dock = DockStyle.Fill;
			bitArrayView3.Location = new Point(423, 0);
			bitArrayView3.MinimumSize = new Size(100, 0);
			bitArrayView3.Name = "bitArrayView3";
			bitArrayView3.Size = new Size(237, 716);
			bitArrayView3.TabIndex = 58;
			// bitArrayView2
			bitArrayView2.Dock = DockStyle.Left;
			bitArrayView2.Location = new Point(229, 0);
			bitArrayView2.MinimumSize = new Size(100, 0);
			bitArrayView2.Name = "bitArrayView2";
			bitArrayView2.Size = new Size(194, 716);
			bitArrayView2.TabIndex = 57;
			// bitArrayView1
			bitArrayView1.Dock = DockStyle.Left;
			bitArrayView1.Location = new Point(0, 0);
			bitArrayView1.MinimumSize = new Size(100, 0);
			bitArrayView1.Name = "bitArrayView1";
			bitArrayView1.Size = new Size(229, 716);
			bitArrayView1.TabIndex = 56;
			// EditAlarmForm
			AcceptButton = okButton;
			AutoScaleDimensions = new SizeF(7f, 16f);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			ClientSize = new Size(779, 716);
			Controls.Add(panelControl1);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "EditAlarmForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Уставка";
			((ISupportInitialize)panelControl1).EndInit();
			panelControl1.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
