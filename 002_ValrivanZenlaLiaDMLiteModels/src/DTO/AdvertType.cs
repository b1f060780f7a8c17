/*
 * Defines the advert kinds; None is value zero and the default.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public enum AdvertType
    {
        None,
        Redirect,
        Popup
    }
}
