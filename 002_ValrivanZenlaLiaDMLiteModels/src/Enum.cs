/*
 * Defines the proxy and splash result kinds, each defaulting to None.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models
{
    public enum ProxyType
    {
        None,
        Http,
        Socks5
    }

    public enum SplashResultType
    {
        None,
        Success, 
        Failed
    }
}
