/*
 * Hosts an embedded web browser with a menu and a status strip, and remembers login and proxy
 * credentials in a config file in the temp folder. Clicking a .doc link cancels the navigation.
 * The document is downloaded with a WebClient instead, and its path is handed to subscribers
 * through DocDownloaded. _docName, _tempFile and _progName are set in WebBrowserNavigating and
 * cleared in WcDownloadFileCompleted, so only one download runs at a time. _disableConfigEvents
 * keeps SaveSettings from rewriting the file while GetSavedSettings is still setting the menu
 * checkboxes.
 */
#region

using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using TalmeDor.ExtendedBrowser;

#endregion

namespace TalmeDor
{
    public sealed partial class BrowserTab : UserControl
    {
        /// <summary>
        /// A non-empty value marks a download in progress; WebBrowserNavigating refuses a second
        /// .doc link until WcDownloadFileCompleted clears it.
        /// </summary>
        private string _docName = String.Empty;
        /// <summary>
        /// One WebClient is reused for every download, which is why the busy check on _docName is
        /// needed.
        /// </summary>
        private readonly WebClient _wc;
        private string _tempFile = String.Empty;
        private string _progName = String.Empty;
        /// <summary>
        /// Read by SaveSettings and by the proxy setup in WebBrowserNavigating; it is also shown as
        /// a dialog from the menu.
        /// </summary>
        public ProxySettings proxySettings = new ProxySettings();

        /// <summary>
        /// Handlers are attached before the first Navigate so that the start page's events reach
        /// them; saved settings are loaded afterwards.
        /// </summary>
        public BrowserTab(string startUrl)
        {
            InitializeComponent();

            _wc = new WebClient();
            _wc.DownloadFileCompleted += WcDownloadFileCompleted;
            _wc.DownloadProgressChanged += WcDownloadProgressChanged;

            webBrowser.PreviewKeyDown += webBrowser_PreviewKeyDown;
            webBrowser.StatusTextChanged += WebBrowserStatusTextChanged;
            webBrowser.ProgressChanged += WebBrowserProgressChanged;
            webBrowser.DocumentCompleted += WebBrowserDocumentCompleted;
            webBrowser.Navigated += WebBrowserNavigated;
            webBrowser.StartNewWindow += WebBrowserStartNewWindow;
            webBrowser.Navigating += WebBrowserNavigating;
            webBrowser.UserNameFound += WebBrowserUserNameFound;

            webBrowser.Navigate(startUrl);

            GetSavedSettings();
        }

        private void webBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Ctrl+Alt+Left opens a dialog for typing an address, and the browser navigates there
            // only if the dialog returns OK.
            if (e.KeyCode == Keys.Left && (ModifierKeys & Keys.Control) != 0 && (ModifierKeys & Keys.Alt) != 0)
            {
                AddressInput addressInput = new AddressInput();
                if (addressInput.ShowDialog(this) == DialogResult.OK)
                {
                    webBrowser.Navigate(addressInput.textBox1.Text);
                }
            }
        }

        public ExtendedWebBrowser WebBrowser
        {
            get { return webBrowser; }
        }

        /// <summary>
        /// Filled from the config file or from UserNameFound; used to prefill the login form in
        /// WebBrowserDocumentCompleted.
        /// </summary>
        private string LastKnownUser { get; set; }
        private string LastKnownPassword { get; set; }

        /// <summary>
        /// Reads the seven-line format written by SaveSettings, with "0" marking an empty value.
        /// Both credentials are reset first, so a missing file leaves them empty.
        /// </summary>
        private void GetSavedSettings()
        {
            string configFile = Path.GetTempPath() + "TalmeDor.config";
            LastKnownPassword = string.Empty;
            LastKnownUser = string.Empty;
            if (File.Exists(configFile))
            {
                try
                {
                    _disableConfigEvents = true;
                    string[] lines = File.ReadAllLines(configFile, Encoding.UTF8);
                    toolStripRememberUser.CheckState = lines[0] == "1" ? CheckState.Checked : CheckState.Unchecked;
                    // Setting these CheckStates raises the menu handlers; checking the user item
                    // is what enables the password item.
                    toolStripRememberPassword.CheckState = lines[1] == "1" ? CheckState.Checked : CheckState.Unchecked;
                    LastKnownUser = lines[2] == "0" ? string.Empty : Decrypt(lines[2]);
                    // Only "0" is treated as absent, so an empty password line, which is written
                    // when the password is not remembered, is still passed to Decrypt.
                    LastKnownPassword = lines[3] == "0" ? string.Empty : Decrypt(lines[3]);
                    proxySettings.proxySave = lines[4] == "1";
                    proxySettings.proxyUser = lines[5] == "0" ? string.Empty : Decrypt(lines[5]);
                    proxySettings.proxyPassword = lines[6] == "0" ? string.Empty : Decrypt(lines[6]);
                }
                catch
                {
                    // Any failure here, such as a file with fewer than seven lines (lines[1]
                    // throws on a one-line file) or invalid base64, falls back to the older
                    // semicolon format.
                    GetSavedSettingsOld();
                }
                finally
                {
                    _disableConfigEvents = false;
                }
            }
        }

        /// <summary>
        /// Older layout is a single string "user;password;encUser;encPassword" split on ';'. Any
        /// error leaves whatever was set before the failure, and the credentials stay at their
        /// empty defaults.
        /// </summary>
        private void GetSavedSettingsOld()
        {
            string configFile = Path.GetTempPath() + "TalmeDor.config";
            LastKnownPassword = String.Empty;
            LastKnownUser = String.Empty;
            if (File.Exists(configFile))
            {
                try
                {
                    _disableConfigEvents = true;
                    string content = File.ReadAllText(configFile, Encoding.UTF8);
                    string[] parts = content.Split(';');
                    if (parts[0] == "1")
                    {
                        toolStripRememberUser.CheckState = CheckState.Checked;
                        // The password flag is read only when the user flag is "1"; otherwise the
                        // password item keeps its current state.
                        toolStripRememberPassword.CheckState = parts[1] == "1" ? CheckState.Checked : CheckState.Unchecked;
                    }
                    else
                    {
                        toolStripRememberUser.CheckState = CheckState.Unchecked;
                    }
                    // Unlike the newer format, there is no "0" check here, so both fields always
                    // go through Decrypt.
                    LastKnownUser = Decrypt(parts[2]);
                    LastKnownPassword = Decrypt(parts[3]);
                }
                catch
                {
                    ;
                }
                finally
                {
                    _disableConfigEvents = false;
                }
            }
        }

        /// <summary>
        /// While true, SaveSettings returns at once. Setting CheckState while loading raises
        /// CheckStateChanged, which would otherwise overwrite the file with a half-loaded state.
        /// </summary>
        private bool _disableConfigEvents;

        /// <summary>
        /// saves the configuration data to a file
        /// </summary>
        private void SaveSettings()
        {
            if (_disableConfigEvents)
            {
                return;
            }
            try
            {
                string configFile = Path.GetTempPath() + "TalmeDor.config";
                string fileContents = String.Empty;
                // The first four lines hold the user flag, password flag, encrypted user and
                // encrypted password. When the user is not remembered, all four are "0"; the
                // password line is empty when only the password is not remembered.
                if (toolStripRememberUser.Checked)
                {
                    fileContents += "1";
                    fileContents += Environment.NewLine;
                    fileContents += toolStripRememberPassword.Checked ? "1" : "0";
                    fileContents += Environment.NewLine;
                    fileContents += Encrypt(LastKnownUser) + String.Empty;
                    fileContents += Environment.NewLine;
                    fileContents += toolStripRememberPassword.Checked ? Encrypt(LastKnownPassword) : String.Empty;
                    fileContents += Environment.NewLine;
                }
                else
                {
                    fileContents += "0";
                    fileContents += Environment.NewLine;
                    fileContents += "0";
                    fileContents += Environment.NewLine;
                    fileContents += "0";
                    fileContents += Environment.NewLine;
                    fileContents += "0";
                    fileContents += Environment.NewLine;
                }

                // Lines five to seven hold the proxy-save flag and the encrypted proxy user and
                // password, or three "0" lines. The proxy dialog's checkbox is read here, while
                // loading sets proxySettings.proxySave.
                if (proxySettings.checkBoxProxySave.Checked)
                {
                    fileContents += "1";
                    fileContents += Environment.NewLine;
                    fileContents += Encrypt(proxySettings.proxyUser);
                    fileContents += Environment.NewLine;
                    fileContents += Encrypt(proxySettings.proxyPassword);
                    fileContents += Environment.NewLine;
                }
                else
                {
                    fileContents += "0";
                    fileContents += Environment.NewLine;
                    fileContents += "0";
                    fileContents += Environment.NewLine;
                    fileContents += "0";
                    fileContents += Environment.NewLine;
                }
                // The whole file is rewritten on each save. Exceptions are swallowed, so a failed
                // write only means the settings are not persisted.
                File.WriteAllText(configFile, fileContents, Encoding.UTF8);
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// TripleDES in ECB mode with PKCS7 padding, returned as base64. The key must stay
        /// identical to the one in Decrypt, or stored values cannot be read back.
        /// </summary>
        private static string Encrypt(string s)
        {
            byte[] data = Encoding.UTF8.GetBytes(s);
            var serviceProvider = new TripleDESCryptoServiceProvider();
            serviceProvider.Key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY_24_BYTES");
            serviceProvider.Mode = CipherMode.ECB;
            serviceProvider.Padding = PaddingMode.PKCS7;
            ICryptoTransform encryptor = serviceProvider.CreateEncryptor();
            byte[] outputArray = encryptor.TransformFinalBlock(data, 0, data.Length);
            serviceProvider.Clear();
            return Convert.ToBase64String(outputArray);
        }


        private static string Decrypt(string s)
        {
            // Base64 parsing sits outside the try, so malformed text throws to the caller; in
            // GetSavedSettings this triggers the old-format fallback.
            byte[] outputArray = Convert.FromBase64String(s);
            var serviceProvider = new TripleDESCryptoServiceProvider();
            serviceProvider.Key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY_24_BYTES");
            serviceProvider.Mode = CipherMode.ECB;
            serviceProvider.Padding = PaddingMode.PKCS7;
            ICryptoTransform decryptor = serviceProvider.CreateDecryptor();
            try
            {
                byte[] data = decryptor.TransformFinalBlock(outputArray, 0, outputArray.Length);
                serviceProvider.Clear();
                return Encoding.UTF8.GetString(data, 0, data.Length);
            }
            catch
            {
                ;
            }
            // Reached when decryption fails, so a bad ciphertext yields an empty string rather
            // than an exception.
            return string.Empty;
        }

        public event EventHandler<UserNameFoundEventArgs> UserNameFound;

        private void OnUserNameFound(UserNameFoundEventArgs e)
        {
            if (UserNameFound != null)
            {
                UserNameFound(this, e);
            }
        }


        /// <summary>
        /// Stores the credentials captured by the browser and persists them at once; SaveSettings
        /// writes the password only if its menu item is checked.
        /// </summary>
        private void WebBrowserUserNameFound(object sender, UserNameFoundEventArgs e)
        {
            LastKnownUser = e.UserName;
            LastKnownPassword = e.PassWord;
            SaveSettings();
            OnUserNameFound(e);
        }

        private void WebBrowserNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Only URLs ending in ".doc" (compared in lower case) are intercepted; every other
            // navigation passes through untouched.
            if (e.Url.ToString().ToLower().EndsWith(".doc"))
            {
                e.Cancel = true;
                if (_docName != String.Empty)
                {
                    MessageBox.Show("Kérem várja meg az elöző dokumentum letöltését!", "TalmeDor - " + _docName);
                    return;
                }
                // Takes the text after the last '='. A URL with no '=' makes LastIndexOf return
                // -1, so Substring(0) takes the whole URL, which then fails as a Guid and falls
                // back to the last path segment.
                _docName = e.Url.ToString().Substring(e.Url.ToString().LastIndexOf("=", StringComparison.Ordinal) + 1);
                Guid fileId =new Guid();
                try
                {
                    fileId = new Guid(_docName.ToLower().Replace(".doc", ""));
                }
                catch 
                {
                    _docName = e.Url.Segments[e.Url.Segments.Length - 1];
                    try
                    {
                        fileId = new Guid(_docName.ToLower().Replace(".doc", ""));
                    }
                    catch
                    {
                        _docName = String.Empty;
                        _tempFile = String.Empty;
                        _progName = String.Empty;
                        // Neither form yields a Guid, so the busy state is cleared and the browser
                        // is allowed to open the link itself.
                        e.Cancel = false;
                        return;

                    }
                }
                // Assumes this control sits three parents below the MainForm; the cast throws
                // otherwise. The Guid is the key used to avoid opening the same document twice.
                if (!((MainForm)Parent.Parent.Parent).CanOpenDocument(fileId))
                {
                    MessageBox.Show("A dokumentum már nyitva van!", "TalmeDor - " + _docName);
                    _docName = String.Empty;
                    _tempFile = String.Empty;
                    _progName = String.Empty;
                    return;
                }
                _tempFile = Path.GetTempPath() + fileId + "_00.doc";
                // Tries to delete a leftover "<guid>_00.doc". If the delete fails, for example
                // because the file is still open, it switches to a random suffix from 10 to 98 and
                // loops until a name is free or deletable.
                while (File.Exists(_tempFile))
                {
                    try
                    {
                        File.Delete(_tempFile);
                    }
                    catch
                    {
                        _tempFile = Path.GetTempPath() + fileId + "_" + new Random().Next(10, 99) + ".doc";
                        continue;
                    }
                    break;
                }
                // Segments[1] is the first path segment with its trailing slash, for example
                // "prog/" for the path "/prog/x.doc".
                _progName = e.Url.Segments[1];
                ((MainForm)Parent.Parent.Parent).AddToOpenDocument(fileId, _progName);
                _wc.Proxy = WebRequest.DefaultWebProxy;
                // Explicit credentials are used only when both proxy user and password are set;
                // otherwise the default credentials are used.
                if (_wc.Proxy != null && proxySettings.proxyUser != string.Empty && proxySettings.proxyPassword != string.Empty)
                {
                    _wc.Proxy.Credentials = new NetworkCredential(proxySettings.proxyUser, proxySettings.proxyPassword);
                }
                else if (_wc.Proxy != null)
                {
                    _wc.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }

                // Runs asynchronously; progress and completion arrive through
                // WcDownloadProgressChanged and WcDownloadFileCompleted.
                _wc.DownloadFileAsync(e.Url, _tempFile);
            }
        }
        public event EventHandler NewWindowStarted;

        private void OnNewWindowStarted(object sender, BrowserExtendedNavigatingEventArgs e)
        {
            if (NewWindowStarted != null)
            {
                NewWindowStarted(sender, e);
            }
        }

        private void WebBrowserStartNewWindow(object sender, BrowserExtendedNavigatingEventArgs e)
        {
            // Subscribers are told about every new window first; then all pop-ups are cancelled
            // except those whose URL contains "GpsMap.aspx".
            OnNewWindowStarted(sender, e);
            if (!e.Url.ToString().Contains("GpsMap.aspx"))
            {
                e.Cancel = true;
            }
        }

        private void WebBrowserNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            toolStripProgressBar1.Visible = true;
        }

        private void WebBrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            toolStripProgressBar1.Visible = false;
            // When remembering is on, fills the login form's user field, and the password field
            // only if the password is also remembered. Both are looked up by element id on every
            // completed page.
            if (toolStripRememberUser.Checked && webBrowser.Document != null)
            {
                if (webBrowser.Document.GetElementById("ctl00_ContentHolder_UserLogin_UserName") != null)
                    webBrowser.Document.GetElementById("ctl00_ContentHolder_UserLogin_UserName").SetAttribute("value", LastKnownUser);
                if (toolStripRememberPassword.Checked && webBrowser.Document.GetElementById("ctl00_ContentHolder_UserLogin_Password") != null)
                    webBrowser.Document.GetElementById("ctl00_ContentHolder_UserLogin_Password").SetAttribute("value", LastKnownPassword);
            }
        }

        private void WebBrowserProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            // Skips values that would give a negative, over-100 or division-by-zero result.
            if (e.MaximumProgress <= 0 || e.CurrentProgress < 0 || e.CurrentProgress > e.MaximumProgress)
            {
                return;
            }
            // Multiplying before dividing keeps long integer division from truncating early; 30 of
            // 120 gives 3000 / 120 = 25.
            toolStripProgressBar1.Value = (int)(e.CurrentProgress * 100 / e.MaximumProgress);
        }

        private void WebBrowserStatusTextChanged(object sender, EventArgs e)
        {
            toolStripLabel1.Text = webBrowser.StatusText;
        }

        /// <summary>
        /// The download shares the browser's progress bar, so the two can overwrite each other's
        /// value.
        /// </summary>
        private void WcDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            toolStripProgressBar1.Value = e.ProgressPercentage;
        }

        public event EventHandler<DocDownloadedEventArgs> DocDownloaded;
        private void OnDocDownloaded(DocDownloadedEventArgs e)
        {
            if (DocDownloaded != null)
            {
                DocDownloaded(this, e);
            }
        }

        private void WcDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Error is null when the download succeeded. Handler exceptions are swallowed so
                // that the state reset below always runs.
                OnDocDownloaded(new DocDownloadedEventArgs(_tempFile, _progName, e.Error));
            }
            catch
            {
            }
            // Clearing _docName is what allows the next .doc link to be downloaded.
            _tempFile = _progName = _docName = String.Empty;
        }

        private void KezdolapToolStripMenuItemClick(object sender, EventArgs e)
        {
            webBrowser.Navigate("https://registry.example");
        }

        public event EventHandler CloseApp;

        private void OnCloseApp(EventArgs e)
        {
            if (CloseApp != null)
            {
                // The argument is ignored and EventArgs.Empty is passed.
                CloseApp(this, EventArgs.Empty);
            }
        }

        private void KilepesToolStripMenuItemClick(object sender, EventArgs e)
        {
            OnCloseApp(EventArgs.Empty);
        }

        private void ToolStripRememberUserCheckStateChanged(object sender, EventArgs e)
        {
            if (toolStripRememberUser.Checked)
            {
                toolStripRememberPassword.Enabled = true;
            }
            else
            {
                // Unchecking raises the password item's own handler, which saves once, and the
                // save below runs again with the final state.
                toolStripRememberPassword.CheckState = CheckState.Unchecked;
                toolStripRememberPassword.Enabled = false;
            }
            SaveSettings();
        }

        private void ToolStripRememberPasswordCheckStateChanged(object sender, EventArgs e)
        {
            SaveSettings();
        }

        private void proxyBeallitasokToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Saved after the dialog closes regardless of its result, so the checkbox and
            // credentials are persisted as left in the dialog.
            proxySettings.ShowDialog(this);
            SaveSettings();
        }
    }

    public class NewWindowStartedEventArgs : EventArgs
    {
        public string Url { get; private set; }

        public NewWindowStartedEventArgs(string url)
        {
            Url = url;
        }
    }

    public class DocDownloadedEventArgs : EventArgs
    {
        public string FileName { get; private set; }

        public string ProgName { get; private set; }

        public Exception Error { get; private set; }

        /// <summary>
        /// Error defaults to null, which marks a successful download.
        /// </summary>
        public DocDownloadedEventArgs(string fileName, string progName, Exception error = null)
        {
            FileName = fileName;
            ProgName = progName;
            Error = error;
        }
    }
}
