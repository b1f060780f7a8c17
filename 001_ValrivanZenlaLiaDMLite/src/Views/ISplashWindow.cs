/*
 * Splash-screen contract: post messages, report progress, signal completion, run actions.
 */
using System;

namespace Valrivan.ZenlaLia.DM_Lite.Views
{
    public interface ISplashWindow
    {
        void AddMessage(string message);
        void LoadComplete();
        void ReportProgress();
        void DoCustomAction(Action action);
    }
}
