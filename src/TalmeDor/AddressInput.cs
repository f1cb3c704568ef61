/*
 * Modal prompt for an address: the caller reads the public textBox1 after OK, and Enter picks OK
 * while Escape picks Mégse.
 */
using System.Windows.Forms;

namespace TalmeDor
{
	/// <summary>
	/// Cím megadása: a böngésző fül ide navigál, ha OK-val zárják be
	/// </summary>
	public class AddressInput : Form
	{
		public TextBox textBox1;
		private Button buttonOk;
		private Button buttonCancel;

		public AddressInput()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.textBox1 = new TextBox();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(12, 12);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(360, 20);
			this.textBox1.TabIndex = 0;
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(216, 40);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(297, 40);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Mégse";
			// 
			// AddressInput
			// 
			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(384, 75);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddressInput";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Cím";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
