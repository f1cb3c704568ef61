/*
 * Embeds the top-level window of a Word document inside this control. The constructor finds the
 * window by process title, makes panel1 its parent, strips its system menu entries and places it
 * so its frame and title bar lie outside the panel. WordTabResize repeats the same placement
 * whenever the control changes size, so the visible area keeps matching the tab. The document is
 * passed in and only handed back through MyDoc, for example to MainForm when the tab closes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace TalmeDor {
    /// <summary>
    /// Word Tab kezelése
    /// </summary>
    public class WordTab : UserControl {
        /// <summary>
        /// Extra pixels moved up and added to the height for Word versions above 11; otherwise 0.
        /// </summary>
        private readonly int _offset;
        /// <summary>
        /// Raw handle of the embedded Word window, found once in the constructor and reused on
        /// every resize.
        /// </summary>
        private readonly int _wordWindow;
        private readonly Word.Document _myDoc;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Fills the control and becomes the parent of the Word window.
        /// </summary>
        private Panel panel1;
        /// <summary>
        /// Visszaadja az Word dokumentumot
        /// </summary>
        public Word.Document MyDoc {
            get {
                return _myDoc;
            }
        }

        // Gombok eltávolítása a Windows API-n keresztül
        [DllImport("USER32.DLL", EntryPoint = "RemoveMenu")]
        private static extern int RemoveMenu(int hMenu, int nIdPosition, int wFlags);
        [DllImport("USER32.DLL", EntryPoint = "GetSystemMenu")]
        private static extern int GetSystemMenu(int hWnd, bool bRevert);

        // A Word ablakának beállítása gyermekablakként
        [DllImport("USER32.DLL", EntryPoint = "SetParent")]
        private static extern int SetParent(int hWndChild, int hWndNewParent);

        [DllImport("USER32.DLL", EntryPoint = "MoveWindow")]
        private static extern bool MoveWindow(int hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// A Word tab komponense
        /// </summary>
        public WordTab(Word.Document wordDoc) {
            InitializeComponent();
            _myDoc = wordDoc;
            // Word verzió lekérdezése
            _offset = (int.Parse(_myDoc.Application.Version.Substring(0, 2).Replace(".", "")) > 11) ? 3 : 0;
            this.Resize += WordTabResize;
            _myDoc.Application.Visible = true;

            // A felbontás és verziófüggő ablak helyének és méreteinek beállítása
            System.Diagnostics.Process[] myprocs = System.Diagnostics.Process.GetProcesses();
            // The window whose title contains the document name before its first dot and ends in
            // "- TalmeDor" is used. The last such process wins. With no match the handle stays 0.
            foreach (System.Diagnostics.Process myproc in myprocs) {
                // Megkeressük a megfelelő ablakot
                if (myproc.MainWindowTitle.Contains(_myDoc.Name.Split(new[] { '.' })[0]) && myproc.MainWindowTitle.EndsWith("- TalmeDor")) {
                    _wordWindow = (int)myproc.MainWindowHandle;
                }
            }
            // Once the Word window is a child of panel1, it moves and hides with the tab.
            SetParent(_wordWindow, panel1.Handle.ToInt32());
            var borderSize = SystemInformation.Border3DSize;
            int xBorderSize = borderSize.Width;
            int heightBorderSize = borderSize.Height;

            int windowTitleBarHeight = SystemInformation.CaptionHeight;
            // Example: borders of 2×2, a caption of 23, an offset of 3 and a 420×311 control give
            // x -4, y -30, width 428 and height 345. The caption and borders then fall outside the
            // panel on every side.
            MoveWindow(_wordWindow, -2 * xBorderSize, -2 * heightBorderSize - windowTitleBarHeight - _offset, Bounds.Width + 4 * xBorderSize, Bounds.Height + windowTitleBarHeight + 4 * heightBorderSize + _offset, true);

            // Gombok törlése
            int hSysMenu = GetSystemMenu(_wordWindow, false);
            RemoveMenu(hSysMenu, 0xF030, 0);// maximalizálás
            RemoveMenu(hSysMenu, 0xF020, 0);// minimalizálás
            RemoveMenu(hSysMenu, 0xF010, 0);// mozgatás
            RemoveMenu(hSysMenu, 0xF000, 0);// átméretezés
            RemoveMenu(hSysMenu, 0xF060, 0);// bezárás
        }

        /// <summary>
        /// Recomputes the constructor's placement from the current Bounds, using the same
        /// _wordWindow and _offset.
        /// </summary>
        private void WordTabResize(object sender, EventArgs e) {
            var borderSize = SystemInformation.Border3DSize;
            int xBorderSize = borderSize.Width;
            int heightBorderSize = borderSize.Height;
            int windowTitleBarHeight = SystemInformation.CaptionHeight;
            MoveWindow(_wordWindow, -2 * xBorderSize, -2 * heightBorderSize - windowTitleBarHeight - _offset, Bounds.Width + 4 * xBorderSize, Bounds.Height + windowTitleBarHeight + 4 * heightBorderSize + _offset, true);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(420, 311);
            this.panel1.TabIndex = 0;
            // 
            // WordTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.panel1);
            this.Name = "WordTab";
            this.Size = new System.Drawing.Size(420, 311);
            this.ResumeLayout(false);

        }
    }
}
