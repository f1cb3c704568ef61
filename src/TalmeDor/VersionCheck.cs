/*
 * Shown starts an asynchronous download of the VersionUrl setting. The completion handler compares
 * it with this assembly's version and sets DialogResult, which closes the modal dialog; the caller
 * then reads the result together with ErrorText.
 */
using System;
using System.Configuration;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace TalmeDor
{
	/// <summary>
	/// Verzió ellenőrzése: once shown, reads the newest version from VersionUrl and closes with
	/// No when it is newer than this program (ErrorText then names both versions), with OK when it
	/// is not, and with Cancel when the check itself fails.
	/// </summary>
	public class VersionCheck : Form
	{
		private Label label1;
		private readonly WebClient _wc = new WebClient();

		public Exception ErrorText { get; private set; }

		public VersionCheck()
		{
			InitializeComponent();
			_wc.DownloadStringCompleted += WcDownloadStringCompleted;
		}

		private void VersionCheckShown(object sender, EventArgs e)
		{
			try
			{
				// A missing VersionUrl makes new Uri throw, which gives Cancel at once.
				_wc.DownloadStringAsync(new Uri(ConfigurationManager.AppSettings["VersionUrl"]));
			}
			catch (Exception ex)
			{
				ErrorText = ex;
				DialogResult = DialogResult.Cancel;
			}
		}

		private void WcDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			Version newest;
			// Error is checked first, since reading Result after a failure throws. A body that is
			// not a version also gives Cancel, with ErrorText null.
			if (e.Error != null || !Version.TryParse(e.Result.Trim(), out newest))
			{
				ErrorText = e.Error;
				DialogResult = DialogResult.Cancel;
				return;
			}
			Version actual = Assembly.GetExecutingAssembly().GetName().Version;
			actual = new Version(actual.Major, actual.Minor, actual.Build);
			if (newest > actual)
			{
				ErrorText = new Exception("Elérhető újabb verzió: " + newest + ", a futó verzió: " + actual);
				DialogResult = DialogResult.No;
			}
			else
			{
				DialogResult = DialogResult.OK;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_wc.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = DockStyle.Fill;
			this.label1.Name = "label1";
			this.label1.Text = "Verzió ellenőrzése...";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// VersionCheck
			// 
			this.ClientSize = new System.Drawing.Size(240, 60);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "VersionCheck";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "TalmeDor";
			this.Shown += new EventHandler(this.VersionCheckShown);
			this.ResumeLayout(false);
		}
	}
}
