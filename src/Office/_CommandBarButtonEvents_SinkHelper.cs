/*
 * Forwards a command bar button's Click callback to the delegate stored in m_ClickDelegate,
 * passing the bool by reference so the handler can change it; with no delegate set, the call does
 * nothing.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Office
{
  [ClassInterface(ClassInterfaceType.None)]
  internal sealed class _CommandBarButtonEvents_SinkHelper : _CommandBarButtonEvents
  {
    public _CommandBarButtonEvents_ClickEventHandler m_ClickDelegate;//handler

    public int m_dwCookie;

    public void Click(CommandBarButton param0, ref bool param1)
    {
      if (this.m_ClickDelegate != null)
      {
          this.m_ClickDelegate(param0, ref param1);
          return;
      }
    }

    internal _CommandBarButtonEvents_SinkHelper()
    {
      this.m_dwCookie = 0;
      this.m_ClickDelegate = null;
    }
  };
}
