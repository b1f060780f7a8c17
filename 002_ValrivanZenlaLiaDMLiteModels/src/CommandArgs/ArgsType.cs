/*
 * Defines the command argument kinds; None is value zero and the default.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.CommandArgs
{
    public enum ArgsType
    {
        None,
        Restart,
        SetAutoRun,
        DeleteAutoRun,
        CheckAutoRun,
    }
}
