/* Stand-in for Windows' USER32.DLL, which Linux lacks: the four functions that WordTab calls.
   There are no Windows windows here, so each does nothing and answers as Windows does for a
   window that isn't there. */
int SetParent(int hWndChild, int hWndNewParent) { return 0; }
int MoveWindow(int hWnd, int x, int y, int nWidth, int nHeight, int bRepaint) { return 0; }
int GetSystemMenu(int hWnd, int bRevert) { return 0; }
int RemoveMenu(int hMenu, int nPosition, int wFlags) { return 0; }
