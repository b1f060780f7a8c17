/*
 * Holds the result type of a splash step.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models
{
    public class SplashResult
    {
        public SplashResultType ResultType
        {
            get;
            set;
        }
    }
}
