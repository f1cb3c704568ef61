/*
 * Keeps the proxy user, password and save flag in its own controls, which the properties read and
 * write directly, so values set before ShowDialog show in the dialog. Shown snapshots them, and
 * closing with any result but OK restores the snapshot, so only OK keeps edits.
 */
using System;
using System.Windows.Forms;

namespace TalmeDor
{
	/// <summary>
	/// Proxy beállítások: felhasználónév, jelszó, és hogy tárolja-e őket a TalmeDor.config.
	/// The values live in the dialog's fields, so what is read from the file shows in the dialog.
	/// </summary>
	public class ProxySettings : Form
	{
		public CheckBox checkBoxProxySave;
		private TextBox textBoxUser;
		private TextBox textBoxPassword;
		private Label labelUser;
		private Label labelPassword;
		private Button buttonOk;
		private Button buttonCancel;
		/// <summary>
		/// The snapshot from Shown; only the FormClosed handler reads it, to undo edits.
		/// </summary>
		private string _shownUser, _shownPassword;
		private bool _shownSave;

		public ProxySettings()
		{
			InitializeComponent();
		}

		public string proxyUser
		{
			get { return textBoxUser.Text; }
			set { textBoxUser.Text = value; }
		}

		public string proxyPassword
		{
			get { return textBoxPassword.Text; }
			set { textBoxPassword.Text = value; }
		}

		public bool proxySave
		{
			get { return checkBoxProxySave.Checked; }
			set { checkBoxProxySave.Checked = value; }
		}

		/// <summary>
		/// The snapshot is taken on every showing, so a reused dialog undoes back to its latest
		/// values.
		/// </summary>
		private void ProxySettingsShown(object sender, EventArgs e)
		{
			_shownUser = proxyUser;
			_shownPassword = proxyPassword;
			_shownSave = proxySave;
		}

		private void ProxySettingsFormClosed(object sender, FormClosedEventArgs e)
		{
			// Mégse: the values before the dialog was shown stay.
			if (DialogResult != DialogResult.OK)
			{
				proxyUser = _shownUser;
				proxyPassword = _shownPassword;
				proxySave = _shownSave;
			}
		}

		private void InitializeComponent()
		{
			this.labelUser = new Label();
			this.textBoxUser = new TextBox();
			this.labelPassword = new Label();
			this.textBoxPassword = new TextBox();
			this.checkBoxProxySave = new CheckBox();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// labelUser
			// 
			this.labelUser.Location = new System.Drawing.Point(12, 15);
			this.labelUser.Name = "labelUser";
			this.labelUser.Size = new System.Drawing.Size(100, 13);
			this.labelUser.Text = "Felhasználónév:";
			// 
			// textBoxUser
			// 
			this.textBoxUser.Location = new System.Drawing.Point(118, 12);
			this.textBoxUser.Name = "textBoxUser";
			this.textBoxUser.Size = new System.Drawing.Size(160, 20);
			this.textBoxUser.TabIndex = 0;
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(12, 41);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(100, 13);
			this.labelPassword.Text = "Jelszó:";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(118, 38);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(160, 20);
			this.textBoxPassword.TabIndex = 1;
			this.textBoxPassword.UseSystemPasswordChar = true;
			// 
			// checkBoxProxySave
			// 
			this.checkBoxProxySave.Location = new System.Drawing.Point(118, 64);
			this.checkBoxProxySave.Name = "checkBoxProxySave";
			this.checkBoxProxySave.Size = new System.Drawing.Size(160, 17);
			this.checkBoxProxySave.TabIndex = 2;
			this.checkBoxProxySave.Text = "Adatok tárolása";
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(122, 90);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 3;
			this.buttonOk.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(203, 90);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Mégse";
			// 
			// ProxySettings
			// 
			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(290, 125);
			this.Controls.Add(this.labelUser);
			this.Controls.Add(this.textBoxUser);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.checkBoxProxySave);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProxySettings";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Proxy beállítások";
			this.Shown += new EventHandler(this.ProxySettingsShown);
			this.FormClosed += new FormClosedEventHandler(this.ProxySettingsFormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
