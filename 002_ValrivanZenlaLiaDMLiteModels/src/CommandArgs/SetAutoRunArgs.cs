/*
 * Arguments for setting an auto-run entry, a name under -a and a start path under -p; the
 * constructor presets the SetAutoRun tag.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.CommandArgs
{
    public class SetAutoRunArgs : ArgsBase
    {
        public SetAutoRunArgs()
        {
            ArgsType = ArgsType.SetAutoRun;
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

        /// <summary>
        /// Joins two lines with CRLF, e.g. name App and path P give "AutoRunName: App" then
        /// "StartPath: P"; a null property prints as empty text.
        /// </summary>
        public override string ToLogString()
        {
            var log = string.Format("AutoRunName: {0}", AutoRunName) + "\r\n" +
                      string.Format("StartPath: {0}", StartPath);
            return log;
        }
    }
}
