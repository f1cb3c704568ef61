/*
 * Drives BrowserTab through reflection, reaching its non-public members by name with Call, Field
 * and KnownUser. The tests share the config file in the temp folder, which a new BrowserTab reads.
 * So a test deletes or writes that file first, then builds a fresh BrowserTab to check what is
 * read back. Tests that start the main form close it in finally.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TalmeDor.ExtendedBrowser;
using Xunit;
using static TalmeDor.Tests.Harness;

namespace TalmeDor.Tests
{
    public class BrowserTabTests
    {
        static readonly string ConfigFile = Path.GetTempPath() + "TalmeDor.config";

        /// <summary>
        /// Reads a non-public instance property by name, LastKnownUser by default; a wrong name
        /// leaves GetProperty null and GetValue throws.
        /// </summary>
        static string KnownUser(BrowserTab tab, string property = "LastKnownUser")
        {
            return (string)typeof(BrowserTab).GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tab);
        }

        [Fact]
        public void NewWindowOpensABrowserTabExceptForTheMap()
        {
            var form = Start();
            try
            {
                var tabs = Tabs(form);
                var browser = MainBrowserTab(form).WebBrowser;
                // A GpsMap.aspx address is let through: no tab is added and Cancel stays false, so
                // the browser opens its own window.
                var map = new BrowserExtendedNavigatingEventArgs(new Uri("http://127.0.0.1:18765/GpsMap.aspx?id=1"));
                Call(browser, "OnStartNewWindow", map);
                Assert.Single(tabs.Pages);
                Assert.False(map.Cancel);

                // Any other address is cancelled and opens instead as a second page, closable,
                // current and holding a BrowserTab.
                var page = new BrowserExtendedNavigatingEventArgs(new Uri("http://127.0.0.1:18765/lista.aspx"));
                Call(browser, "OnStartNewWindow", page);
                Assert.True(page.Cancel);
                Assert.Equal(2, tabs.Pages.Count);
                Assert.True(tabs.CurrentPage.Closable);
                Assert.IsType<BrowserTab>(tabs.CurrentPage.Control);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void RemembersTheUserAndProxyInTheConfigFile()
        {
            File.Delete(ConfigFile);
            var form = Start();
            try
            {
                var tab = MainBrowserTab(form);
                Field<ToolStripMenuItem>(tab, "toolStripRememberUser").Checked = true;
                Field<ToolStripMenuItem>(tab, "toolStripRememberPassword").Checked = true;
                // Raising the event directly stands for a login. The form keeps the user at once,
                // but the file must not hold the name as plain text.
                Call(tab.WebBrowser, "OnUserNameFound", new UserNameFoundEventArgs("anna", "titok"));
                Assert.Equal("anna", form.LastKnownUser);
                Assert.DoesNotContain("anna", File.ReadAllText(ConfigFile));

                tab.proxySettings.proxyUser = "proxyanna";
                tab.proxySettings.proxyPassword = "proxytitok";
                tab.proxySettings.proxySave = true;
                // The menu handler runs inside a Prompts(DialogResult.OK) scope. The fresh
                // BrowserTab below must then read back the user, password, remember flag and proxy
                // values.
                using (new Prompts(DialogResult.OK))
                    Call(tab, "proxyBeallitasokToolStripMenuItemClick", null, EventArgs.Empty);

                var read = new BrowserTab("about:blank");
                Assert.Equal("anna", KnownUser(read));
                Assert.Equal("titok", KnownUser(read, "LastKnownPassword"));
                Assert.True(Field<ToolStripMenuItem>(read, "toolStripRememberPassword").Checked);
                Assert.Equal("proxyanna", read.proxySettings.proxyUser);
                Assert.Equal("proxytitok", read.proxySettings.proxyPassword);
                Assert.True(read.proxySettings.checkBoxProxySave.Checked);

                Field<ToolStripMenuItem>(tab, "toolStripRememberUser").Checked = false;
                tab.proxySettings.proxySave = false;
                using (new Prompts(DialogResult.OK))
                    Call(tab, "proxyBeallitasokToolStripMenuItemClick", null, EventArgs.Empty);
                // With remembering and proxy saving off, the file is seven lines of 0, and a new
                // tab reads an empty user and proxy user.
                Assert.Equal(new[] { "0", "0", "0", "0", "0", "0", "0" }, File.ReadAllLines(ConfigFile));
                read = new BrowserTab("about:blank");
                Assert.Equal("", KnownUser(read));
                Assert.Equal("", read.proxySettings.proxyUser);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ReadsTheOlderConfigFile()
        {
            var encrypt = typeof(BrowserTab).GetMethod("Encrypt", BindingFlags.Static | BindingFlags.NonPublic);
            // The older format is one line: two flags, then the user and password encrypted with
            // BrowserTab's own private Encrypt, all separated by ';'.
            File.WriteAllText(ConfigFile, "1;1;" + encrypt.Invoke(null, new object[] { "bela" }) + ";" + encrypt.Invoke(null, new object[] { "jelszo" }));
            var tab = new BrowserTab("about:blank");
            Assert.Equal("bela", KnownUser(tab));
            Assert.Equal("jelszo", KnownUser(tab, "LastKnownPassword"));
            // With both flags 1, the remember-user item comes back checked.
            Assert.True(Field<ToolStripMenuItem>(tab, "toolStripRememberUser").Checked);
        }
    }
}
