using System;
using System.ComponentModel;

namespace TalmeDor.ExtendedBrowser
{
  /// <summary>
  /// The address of a window that a page opens. Setting Cancel stops the browser's own window.
  /// </summary>
  public class BrowserExtendedNavigatingEventArgs : CancelEventArgs
  {
    public Uri Url { get; private set; }

    public BrowserExtendedNavigatingEventArgs(Uri url)
    {
      Url = url;
    }
  };//BrowserExtendedNavigatingEventArgs
};//TalmeDor.ExtendedBrowser
