/*
 * Defines the balloon action kinds; None is value zero and the default.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public enum BalloonAction
    {
        None,
        OpenUrl,
        CallBack
    }
}
