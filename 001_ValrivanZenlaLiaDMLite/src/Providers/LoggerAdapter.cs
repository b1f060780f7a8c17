/*
 * Wraps a log4net ILog and writes enter, exit and exception messages at Info level. Each message
 * is tagged with the namespace, class and method name of the caller, read from the current stack
 * trace.
 */
using log4net;
using System;
using System.Diagnostics;

namespace Valrivan.ZenlaLia.DM_Lite.Providers
{
    public class LoggerAdapter
    {
        private readonly ILog logger;

        public ILog Log
        {
            get { return logger; }
        }

        /// <summary>
        /// A null logger is refused at construction, so every method can use it without checking.
        /// </summary>
        public LoggerAdapter(ILog logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("log");
            }

            this.logger = logger;
        }

        /// <summary>
        /// Frame 0 is this method and frame 1 is its caller, so the caller's name is what gets
        /// logged. The FrameCount check skips logging when no caller frame exists.
        /// </summary>
        public void LogMethodEnter()
        {
            StackTrace stackTrace = new StackTrace();
            if (stackTrace.FrameCount > 1)
            {
                var method = stackTrace.GetFrame(1).GetMethod();
                var clsNamespace = method.DeclaringType.Namespace;
                var clsName = method.DeclaringType.Name;
                var logs = string.Format("Entering {0}.{1}.{2}", clsNamespace, clsName, method.Name);
                logger.Info(logs);
            }
        }
        /// <summary>
        /// Works like LogMethodEnter but writes "Exiting" with the caller's name.
        /// </summary>
        public void LogMethodExit()
        {
            StackTrace stackTrace = new StackTrace();
            if (stackTrace.FrameCount > 1)
            {
                var method = stackTrace.GetFrame(1).GetMethod();
                var clsNamespace = method.DeclaringType.Namespace;
                var clsName = method.DeclaringType.Name;
                var logs = string.Format("Exiting {0}.{1}.{2}", clsNamespace, clsName,
                                         stackTrace.GetFrame(1).GetMethod().Name);
                logger.Info(logs);
            }
        }
        /// <summary>
        /// A null exception is silently ignored. Otherwise the caller's name and the full exception
        /// text are logged on separate lines, at Info level rather than Error.
        /// </summary>
        public void LogMethodException(Exception ex)
        {
            if (ex == null)
            {
                return;
            }
            StackTrace stackTrace = new StackTrace();
            if (stackTrace.FrameCount > 1)
            {
                var method = stackTrace.GetFrame(1).GetMethod();
                var clsNamespace = method.DeclaringType.Namespace;
                var clsName = method.DeclaringType.Name;
                var logs = string.Format("Exception {0}.{1}.{2}:\r\n{3}", clsNamespace, clsName,
                                         stackTrace.GetFrame(1).GetMethod().Name,ex.ToString());
                logger.Info(logs);
            }
        }
    }
}
