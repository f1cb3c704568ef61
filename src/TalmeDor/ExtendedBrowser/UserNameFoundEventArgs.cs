using System;
using TalmeDor;

namespace TalmeDor.ExtendedBrowser
{
  /// <summary>
  /// Identifies the saved user name associated with a site
  /// </summary>
  public class UserNameFoundEventArgs : EventArgs
  {
    /// <summary>
    /// Identifies the saved user name associated with a site
    /// </summary>
    public string UserName{get;private set;}

    /// <summary>
    /// Identifies the saved password associated with a site
    /// </summary>
    public string PassWord{get;private set;}

    /// <summary>
    /// Both values are stored as given, with no checks, and cannot be changed from outside this
    /// class.
    /// </summary>
    public UserNameFoundEventArgs(string userName, string passWord)
    {
      UserName=userName;
      PassWord=passWord;
    }
  };//UserNameFoundEventArgs
};//TalmeDor.ExtendedBrowser
