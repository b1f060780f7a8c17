/*
 * Message with no members; its type alone is the logout signal.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class LogoutMessage
    {
    }
}
