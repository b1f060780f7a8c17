/*
 * Defines the IPC message kinds; None is value zero and the default.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.IPC
{
    public enum IPCMessageType
    {
        None,
        NeedUpdate,
        ForceUpdate,
        CloseApp,
        RestartApp
    }
}
