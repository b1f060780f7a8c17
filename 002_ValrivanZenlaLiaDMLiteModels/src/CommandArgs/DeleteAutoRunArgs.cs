/*
 * Arguments for deleting an auto-run entry, holding only a start path under -p; the constructor
 * presets the DeleteAutoRun tag.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.CommandArgs
{
    public class DeleteAutoRunArgs : ArgsBase
    {
        public DeleteAutoRunArgs()
        {
            ArgsType = ArgsType.DeleteAutoRun;
        }

        [CommandLine.Option('p')]
        public string StartPath
        {
            get;
            set;
        }

        public override string ToLogString()
        {
            var log = string.Format("StartPath: {0}", StartPath);
            return log;
        }
    }
}
