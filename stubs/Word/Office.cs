// Stand-in for the Office type library's command bar button types, which
// src/Office/_CommandBarButtonEvents_SinkHelper.cs implements and calls. No Office runs here.
namespace Office
{
    public interface CommandBarButton
    {
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface _CommandBarButtonEvents
    {
        void Click(CommandBarButton Ctrl, ref bool CancelDefault);
    }
}
