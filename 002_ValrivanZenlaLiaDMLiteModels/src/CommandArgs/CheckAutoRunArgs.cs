/*
 * Arguments for checking an auto-run entry: a name under -a and a start path under -p, logged as
 * two lines.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.CommandArgs
{
    public class CheckAutoRunArgs : ArgsBase
    {
        /// <summary>
        /// Presets the type tag, so an instance reports CheckAutoRun without an argstype option
        /// given.
        /// </summary>
        public CheckAutoRunArgs()
        {
            ArgsType = ArgsType.CheckAutoRun;
        }

        [CommandLine.Option('a')]
        public string AutoRunName
        {
            get;
            set;
        }

        [CommandLine.Option('p')]
        public string StartPath
        {
            get;
            set;
        }

        public override string ToLogString()
        {
            var log = string.Format("AutoRunName: {0}", AutoRunName) + "\r\n" +
                      string.Format("StartPath: {0}", StartPath);
            return log;
        }
    }
}
