using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TalmeDor.ExtendedBrowser;

namespace TalmeDor
{
    public sealed partial class BrowserTab
    {
        private IContainer components;
        private MenuStrip menuStrip1;
        private ToolStrip toolStrip1;
        private ExtendedWebBrowser webBrowser;
        private ToolStripMenuItem fájlToolStripMenuItem;
        private ToolStripMenuItem kilépésToolStripMenuItem;
        private ToolStripMenuItem kezdőlapToolStripMenuItem;
        private ToolStripLabel toolStripLabel1;
        private ToolStripProgressBar toolStripProgressBar1;
        private ToolStripMenuItem toolStripRememberUser;
        private ToolStripMenuItem toolStripRememberPassword;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem proxyBeállításokToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.menuStrip1 = new MenuStrip();
            this.fájlToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripRememberUser = new ToolStripMenuItem();
            this.toolStripRememberPassword = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.kilépésToolStripMenuItem = new ToolStripMenuItem();
            this.kezdőlapToolStripMenuItem = new ToolStripMenuItem();
            this.toolStrip1 = new ToolStrip();
            this.toolStripLabel1 = new ToolStripLabel();
            this.toolStripProgressBar1 = new ToolStripProgressBar();
            this.webBrowser = new ExtendedWebBrowser();
            this.proxyBeállításokToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.fájlToolStripMenuItem,
            this.kezdőlapToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(420, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fájlToolStripMenuItem
            // 
            this.fájlToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.toolStripRememberUser,
            this.toolStripRememberPassword,
            this.toolStripSeparator1,
            this.proxyBeállításokToolStripMenuItem,
            this.toolStripSeparator2,
            this.kilépésToolStripMenuItem});
            this.fájlToolStripMenuItem.Name = "fájlToolStripMenuItem";
            this.fájlToolStripMenuItem.Size = new Size(37, 20);
            this.fájlToolStripMenuItem.Text = "Fájl";
            // 
            // toolStripRememberUser
            // 
            this.toolStripRememberUser.CheckOnClick = true;
            this.toolStripRememberUser.Name = "toolStripRememberUser";
            this.toolStripRememberUser.Size = new Size(198, 22);
            this.toolStripRememberUser.Text = "Felhasználónév tárolása";
            this.toolStripRememberUser.CheckStateChanged += this.ToolStripRememberUserCheckStateChanged;
            // 
            // toolStripRememberPassword
            // 
            this.toolStripRememberPassword.CheckOnClick = true;
            this.toolStripRememberPassword.Enabled = false;
            this.toolStripRememberPassword.Name = "toolStripRememberPassword";
            this.toolStripRememberPassword.Size = new Size(198, 22);
            this.toolStripRememberPassword.Text = "Jelszó tárolása";
            this.toolStripRememberPassword.CheckStateChanged += this.ToolStripRememberPasswordCheckStateChanged;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(195, 6);
            // 
            // kilépésToolStripMenuItem
            // 
            this.kilépésToolStripMenuItem.Name = "kilépésToolStripMenuItem";
            this.kilépésToolStripMenuItem.Size = new Size(198, 22);
            this.kilépésToolStripMenuItem.Text = "Kilépés";
            this.kilépésToolStripMenuItem.Click += this.KilepesToolStripMenuItemClick;
            // 
            // kezdőlapToolStripMenuItem
            // 
            this.kezdőlapToolStripMenuItem.Name = "kezdőlapToolStripMenuItem";
            this.kezdőlapToolStripMenuItem.Size = new Size(67, 20);
            this.kezdőlapToolStripMenuItem.Text = "Kezdőlap";
            this.kezdőlapToolStripMenuItem.Click += this.KezdolapToolStripMenuItemClick;
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.Dock = DockStyle.Bottom;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.toolStripLabel1,
            this.toolStripProgressBar1});
            this.toolStrip1.Location = new Point(0, 296);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(420, 15);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new Size(86, 12);
            this.toolStripLabel1.Text = "toolStripLabel1";
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Alignment = ToolStripItemAlignment.Right;
            this.toolStripProgressBar1.Margin = new Padding(1, 2, 25, 1);
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new Size(100, 12);
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.Location = new Point(0, 24);
            this.webBrowser.MinimumSize = new Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new Size(420, 272);
            this.webBrowser.TabIndex = 2;
            // 
            // proxyBeállításokToolStripMenuItem
            // 
            this.proxyBeállításokToolStripMenuItem.Name = "proxyBeállításokToolStripMenuItem";
            this.proxyBeállításokToolStripMenuItem.Size = new Size(198, 22);
            this.proxyBeállításokToolStripMenuItem.Text = "Proxy beállítások...";
            this.proxyBeállításokToolStripMenuItem.Click += this.proxyBeallitasokToolStripMenuItemClick;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(195, 6);
            // 
            // BrowserTab
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Name = "BrowserTab";
            this.Size = new Size(420, 311);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
