using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TalmeDor.ExtendedBrowser
{
  /// <summary>
  /// A WebBrowser that also tells the address of a new window (StartNewWindow) and the user
  /// name and password typed into the portal's login form (UserNameFound).
  /// </summary>
  public class ExtendedWebBrowser : WebBrowser
  {
    /// <summary>
    /// Element ids of the login form's inputs; if the page's ids differ, UserNameFound is never
    /// raised.
    /// </summary>
    private const string UserNameField = "ctl00_ContentHolder_UserLogin_UserName";
    private const string PasswordField = "ctl00_ContentHolder_UserLogin_Password";

    private AxHost.ConnectionPointCookie _cookie;

    public event EventHandler<BrowserExtendedNavigatingEventArgs> StartNewWindow;
    public event EventHandler<UserNameFoundEventArgs> UserNameFound;

    protected virtual void OnStartNewWindow(BrowserExtendedNavigatingEventArgs e)
    {
      if (StartNewWindow != null)
        StartNewWindow(this, e);
    }

    protected virtual void OnUserNameFound(UserNameFoundEventArgs e)
    {
      if (UserNameFound != null)
        UserNameFound(this, e);
    }

    /// <summary>
    /// Leaving a page whose login form holds a user name tells that user and password.
    /// </summary>
    protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
    {
      // Read before base.OnNavigating, while Document still holds the page being left; Document is
      // null before any page loads.
      HtmlElement user = Document == null ? null : Document.GetElementById(UserNameField);
      // An empty user name raises nothing; a missing password field gives an empty password.
      if (user != null && !string.IsNullOrEmpty(user.GetAttribute("value")))
      {
        HtmlElement password = Document.GetElementById(PasswordField);
        OnUserNameFound(new UserNameFoundEventArgs(user.GetAttribute("value"),
                                                   password == null ? string.Empty : password.GetAttribute("value")));
      }
      base.OnNavigating(e);
    }

    /// <summary>
    /// WebBrowser's own NewWindow event has no URL: the browser's NewWindow3 event brings it.
    /// </summary>
    protected override void CreateSink()
    {
      base.CreateSink();
      // Connected after base.CreateSink so WebBrowser's own events still come; the cookie is kept
      // to disconnect in DetachSink.
      _cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new WebBrowserExtendedEvents(this), typeof(DWebBrowserEvents2));
    }

    protected override void DetachSink()
    {
      if (_cookie != null)
      {
        _cookie.Disconnect();
        _cookie = null;
      }
      base.DetachSink();
    }

    /// <summary>
    /// StandardOleMarshalObject has the browser's COM calls marshalled to the thread that made this
    /// sink.
    /// </summary>
    private class WebBrowserExtendedEvents : StandardOleMarshalObject, DWebBrowserEvents2
    {
      private readonly ExtendedWebBrowser _browser;

      public WebBrowserExtendedEvents(ExtendedWebBrowser browser)
      {
        _browser = browser;
      }

      public void NewWindow3(ref object ppDisp, ref bool cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
      {
        var args = new BrowserExtendedNavigatingEventArgs(new Uri(bstrUrl));
        _browser.OnStartNewWindow(args);
        // Passes the handler's Cancel back to the browser.
        cancel = args.Cancel;
      }
    }

    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
      [DispId(273)]
      void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool cancel,
                      [In] uint dwFlags, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrlContext,
                      [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);
    }
  };//ExtendedWebBrowser
};//TalmeDor.ExtendedBrowser
