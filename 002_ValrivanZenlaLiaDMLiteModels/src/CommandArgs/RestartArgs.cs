/*
 * Restart arguments: an app file path under -a and an integer interval under -i, with the Restart
 * tag preset by the constructor.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.CommandArgs
{
    public class RestartArgs : ArgsBase
    {
        public RestartArgs()
        {
            ArgsType = ArgsType.Restart;
        }

        [CommandLine.Option('a')]
        public string AppFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Stays 0 when -i is not given, since int defaults to zero.
        /// </summary>
        [CommandLine.Option('i')]
        public int Interval
        {
            get;
            set;
        }

        public override string ToLogString()
        {
            var log = string.Format("AppFilePath: {0}", AppFilePath)+"\r\n"+
                      string.Format("Interval: {0}", Interval);
            return log;
        }
    }
}
