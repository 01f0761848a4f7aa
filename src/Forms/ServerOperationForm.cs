/*
 * Asks for the server location, name, user and password, filled from AppInfrastructure, for one
 * exchange of the setpoint file. On OK it writes the values back and saves the settings. It then
 * opens a connection and downloads or uploads infr.ExchangeFilePath, depending on the OpType
 * passed to Execute. The dialog closes with OK only after the transfer call returns, and Execute
 * reports whether that happened.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SSH.Eula.TmsClient.Wraps;
using DevExpress.XtraEditors;

namespace TallaNix.Forms
{
	/// <summary>
	/// Connection dialog of an exchange with the server: OK keeps the settings (the password only
	/// in memory), connects and moves the exchange file in the chosen direction.
	/// </summary>
	public class ServerOperationForm : XtraForm
	{
		public enum OpType
		{
			Download,
			Upload
		}

		/// <summary>
		/// Set by ExecuteCore before ShowDialog; okButton_Click reads it to pick the direction.
		/// </summary>
		OpType _opType;

		LabelControl locationLabel;
		LabelControl nameLabel;
		LabelControl userLabel;
		LabelControl passwordLabel;
		TextEdit locationTextEdit;
		TextEdit nameTextEdit;
		TextEdit userTextEdit;
		TextEdit passwordTextEdit;
		SimpleButton okButton;
		SimpleButton cancelButton;
		IContainer components = null;

		/// <summary>
		/// True once the exchange is done; false when the dialog is cancelled.
		/// </summary>
		public static bool Execute(OpType opType)
		{
			using (var form = new ServerOperationForm())
			{
				return form.ExecuteCore(opType);
			}
		}

		ServerOperationForm()
		{
			InitializeComponent();
		}

		bool ExecuteCore(OpType opType)
		{
			_opType = opType;
			AppInfrastructure infr = AppInfrastructure.Instance;
			Text = opType == OpType.Download ? "Загрузить уставки с сервера" : "Отправить уставки на сервер";
			locationTextEdit.Text = infr.TmsLocation;
			nameTextEdit.Text = infr.TmsName;
			userTextEdit.Text = infr.CfsUserName;
			passwordTextEdit.Text = infr.CfsUserPass;
			// Cancel, Esc or closing the window give a result other than OK, so Execute returns
			// false.
			return ShowDialog() == DialogResult.OK;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			AppInfrastructure infr = AppInfrastructure.Instance;
			infr.TmsLocation = locationTextEdit.Text;
			infr.TmsName = nameTextEdit.Text;
			infr.CfsUserName = userTextEdit.Text;
			infr.CfsUserPass = passwordTextEdit.Text;
			// The settings are written before connecting, so the entered values are kept even when
			// the connection or transfer fails.
			IoUtils.WriteSettings();

			TmsConnection conn = ServerFns.CreateConnection(infr.TmsLocation, infr.TmsName, infr.CfsUserName, infr.CfsUserPass);
			if (_opType == OpType.Download)
				conn.DownloadSetpoints(infr.ExchangeFilePath);
			else
				conn.UploadSetpoints(infr.ExchangeFilePath);

			// Reached only if connecting and transferring did not throw; an exception skips this
			// line, so the dialog does not close with OK.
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
			locationLabel = new LabelControl();
			nameLabel = new LabelControl();
			userLabel = new LabelControl();
			passwordLabel = new LabelControl();
			locationTextEdit = new TextEdit();
			nameTextEdit = new TextEdit();
			userTextEdit = new TextEdit();
			passwordTextEdit = new TextEdit();
			okButton = new SimpleButton();
			cancelButton = new SimpleButton();
			((ISupportInitialize)passwordTextEdit.Properties).BeginInit();
			SuspendLayout();
			// locationLabel
			locationLabel.Location = new Point(15, 15);
			locationLabel.Name = "locationLabel";
			locationLabel.Text = "Расположение сервера";
			// locationTextEdit
			locationTextEdit.Location = new Point(180, 12);
			locationTextEdit.Name = "locationTextEdit";
			locationTextEdit.Size = new Size(200, 22);
			locationTextEdit.TabIndex = 0;
			// nameLabel
			nameLabel.Location = new Point(15, 45);
			nameLabel.Name = "nameLabel";
			nameLabel.Text = "Имя сервера";
			// nameTextEdit
			nameTextEdit.Location = new Point(180, 42);
			nameTextEdit.Name = "nameTextEdit";
			nameTextEdit.Size = new Size(200, 22);
			nameTextEdit.TabIndex = 1;
			// userLabel
			userLabel.Location = new Point(15, 75);
			userLabel.Name = "userLabel";
			userLabel.Text = "Пользователь";
			// userTextEdit
			userTextEdit.Location = new Point(180, 72);
			userTextEdit.Name = "userTextEdit";
			userTextEdit.Size = new Size(200, 22);
			userTextEdit.TabIndex = 2;
			// passwordLabel
			passwordLabel.Location = new Point(15, 105);
			passwordLabel.Name = "passwordLabel";
			passwordLabel.Text = "Пароль";
			// passwordTextEdit
			passwordTextEdit.Location = new Point(180, 102);
			passwordTextEdit.Name = "passwordTextEdit";
			passwordTextEdit.Properties.PasswordChar = '*';
			passwordTextEdit.Size = new Size(200, 22);
			passwordTextEdit.TabIndex = 3;
			// okButton
			okButton.Location = new Point(180, 140);
			okButton.Name = "okButton";
			okButton.Size = new Size(95, 30);
			okButton.TabIndex = 4;
			okButton.Text = "Ок";
			okButton.Click += okButton_Click;
			// cancelButton
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(285, 140);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(95, 30);
			cancelButton.TabIndex = 5;
			cancelButton.Text = "Отмена";
			// ServerOperationForm
			AcceptButton = okButton;
			AutoScaleDimensions = new SizeF(7f, 16f);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			ClientSize = new Size(395, 185);
			Controls.Add(locationLabel);
			Controls.Add(locationTextEdit);
			Controls.Add(nameLabel);
			Controls.Add(nameTextEdit);
			Controls.Add(userLabel);
			Controls.Add(userTextEdit);
			Controls.Add(passwordLabel);
			Controls.Add(passwordTextEdit);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ServerOperationForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Сервер";
			((ISupportInitialize)passwordTextEdit.Properties).EndInit();
			ResumeLayout(false);
		}
	}
}
