/*
 * Exercises the custom tab strip through clicks sent by ClickTab. Adding a browser tab makes it
 * current and visible, and clicking the main tab switches back. A PageClosing handler that sets
 * cancel keeps a page open; without that handler, the close mark removes and disposes the page.
 */
using System.Linq;
using TalmeDor.CustomTab;
using Xunit;
using static TalmeDor.Tests.Harness;

namespace TalmeDor.Tests
{
    public class TabTests
    {
        [Fact]
        public void TabsSwitchOnClickAndCloseOnTheirCloseMark()
        {
            var form = Start();
            try
            {
                var tabs = Tabs(form);
                var main = tabs.CurrentPage;
                Call(form, "AddBrowserTab", "Böngésző", "http://127.0.0.1:18765/lap", true);
                var second = tabs.CurrentPage;
                Assert.NotSame(main, second);
                Assert.True(second.Visible);
                Assert.False(main.Visible);

                ClickTab(tabs, main, false);
                Assert.Same(main, tabs.CurrentPage);
                Assert.True(main.Visible);
                Assert.False(second.Visible);

                PageClosingEventHandler keep = (TabPage page, ref bool cancel) => cancel = true;
                tabs.PageClosing += keep;
                ClickTab(tabs, second, true);
                Assert.Contains(second, tabs.Pages);
                tabs.PageClosing -= keep;
                ClickTab(tabs, second, true);
                Assert.DoesNotContain(second, tabs.Pages);
                Assert.True(second.IsDisposed);

                // The main page, which StartTests shows is not closable, survives a click on its
                // close mark and stays the only and current page.
                ClickTab(tabs, main, true);
                Assert.Same(main, tabs.Pages.Single());
                Assert.Same(main, tabs.CurrentPage);
            }
            finally
            {
                form.Close();
            }
        }
    }
}
