using System.Drawing;
using System.Windows.Forms;

namespace TalmeDor.CustomTab
{
	/// <summary>
	/// One page of a PageCollection: its title and image show on its tab, and the given control
	/// fills it. A page that is not closable has no close mark.
	/// </summary>
	public class TabPage : System.Windows.Forms.Control
	{
		private readonly System.Windows.Forms.Control _control;

		public TabPage(string title, System.Windows.Forms.Control control, Image image, bool closable)
		{
			Text = title;
			Image = image;
			Closable = closable;
			_control = control;
			_control.Dock = DockStyle.Fill;
			Controls.Add(_control);
		}

		public System.Windows.Forms.Control Control
		{
			get { return _control; }
		}

		public Image Image { get; private set; }

		public bool Closable { get; private set; }
	}
}
