/*
 * Shows a modal list of ways to add a setpoint, remembers which button was clicked, and runs that
 * action on the setpoint grid's controller only after the dialog closes with OK. Execute creates
 * and disposes the form. ExecuteCore wires the default and copy-of-current buttons, adds one
 * button for each non-null bookmark other than the controller's own point, and grows the window by
 * one button height for each before showing it. AddChoice links every button to the shared _choice
 * field and closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TallaNix.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace TallaNix.Forms
{
	/// <summary>
	/// Dialog of the main window's add command: offers the choices of the setpoint grid's menu, a
	/// default setpoint, a copy of the current one and the setpoints of each filled bookmark.
	/// </summary>
	public class AddAlarmForm : XtraForm
	{
		const int ChoiceHeight = 36;

		/// <summary>
		/// Set by the clicked button and run only after ShowDialog returns, so the controller acts
		/// once the dialog has closed; Cancel or Esc leave it unrun.
		/// </summary>
		Action _choice;

		SimpleButton cancelButton;
		SimpleButton defaultButton;
		SimpleButton currentButton;
		PanelControl panelControl1;
		IContainer components = null;

		public static void Execute()
		{
			using (var form = new AddAlarmForm())
			{
				form.ExecuteCore();
			}
		}

		AddAlarmForm()
		{
			InitializeComponent();
		}

		void ExecuteCore()
		{
			AppInfrastructure infr = AppInfrastructure.Instance;
			UI.AlarmGrid.Controller controller = infr.AlarmCollectionController;

			AddChoice(defaultButton, controller.AddItemAsDefault);
			AddChoice(currentButton, controller.AddItemAsCurrent);
			// Copying needs a current setpoint, so with CurrItem null this choice is greyed out.
			currentButton.Enabled = controller.CurrItem != null;

			// One choice a filled bookmark, except the point being edited, as in the grid's menu.
			for (int i = 0; i < infr.TitBookmarks.Length; i++)
			{
				Tit sourceTit = infr.TitBookmarks[i];
				// sourceTit is declared inside the loop, so each lambda below captures its own
				// bookmark and not the last one.
				if (sourceTit == null || ReferenceEquals(sourceTit, controller.Tit)) continue;
				var button = new SimpleButton
				{
					Text = string.Format("Добавить уставки из закладки #{0} {1}", i, sourceTit.ObjectName),
					Dock = DockStyle.Top,
					Height = ChoiceHeight
				};
				AddChoice(button, () => controller.AddItemsFromTit(sourceTit));
				panelControl1.Controls.Add(button);
				// Moving the new button to the front of the z-order makes it dock last, so it
				// lands beneath the earlier buttons and the bookmarks keep their index order.
				button.BringToFront();
				// Every added button is 36 high, so two bookmarks grow the initial 36 * 3 + 12 =
				// 120 client height to 192.
				ClientSize = new Size(ClientSize.Width, ClientSize.Height + ChoiceHeight);
			}

			if (ShowDialog() == DialogResult.OK && _choice != null)
				_choice();
		}

		void AddChoice(SimpleButton button, Action action)
		{
			button.Click += (s, e) =>
			{
				_choice = action;
				DialogResult = DialogResult.OK;
			};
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
			defaultButton = new SimpleButton();
			currentButton = new SimpleButton();
			panelControl1 = new PanelControl();
			((ISupportInitialize)panelControl1).BeginInit();
			panelControl1.SuspendLayout();
			SuspendLayout();
			// defaultButton
			defaultButton.Dock = DockStyle.Top;
			defaultButton.Name = "defaultButton";
			defaultButton.Size = new Size(420, ChoiceHeight);
			defaultButton.TabIndex = 0;
			defaultButton.Text = "Добавить уставку";
			// currentButton
			currentButton.Dock = DockStyle.Top;
			currentButton.Name = "currentButton";
			currentButton.Size = new Size(420, ChoiceHeight);
			currentButton.TabIndex = 1;
			currentButton.Text = "Добавить уставку по образцу текущей записи";
			// cancelButton
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Dock = DockStyle.Bottom;
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(420, ChoiceHeight);
			cancelButton.TabIndex = 9;
			cancelButton.Text = "Отмена";
			// panelControl1
			panelControl1.BorderStyle = BorderStyles.NoBorder;
			panelControl1.Controls.Add(currentButton);
			panelControl1.Controls.Add(defaultButton);
			panelControl1.Dock = DockStyle.Fill;
			panelControl1.Name = "panelControl1";
			// AddAlarmForm
			AutoScaleDimensions = new SizeF(7f, 16f);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			ClientSize = new Size(420, ChoiceHeight * 3 + 12);
			Controls.Add(panelControl1);
			Controls.Add(cancelButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AddAlarmForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Добавить уставку";
			((ISupportInitialize)panelControl1).EndInit();
			panelControl1.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
