/*
 * A splash screen whose methods are called from another thread and route each UI change through
 * the window's dispatcher. LoadComplete fills the bar, pauses, and shuts that dispatcher down, so
 * it must be the last call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using log4net;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.Controls;

namespace Valrivan.ZenlaLia.DM_Lite.Views
{
    /// <summary>
    /// SplashWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SplashWindow :DMWindow,ISplashWindow
    {
        public SplashWindow()
        {
            InitializeComponent();
            Run_Year.Text = System.DateTime.Now.Year.ToString();
        }



        public void LoadComplete()
        {
            Thread.Sleep(200);
            this.Dispatcher.Invoke(new Action(() =>  ProgressBar_Progress.Value = ProgressBar_Progress.Maximum));
            Thread.Sleep(200);
            this.Dispatcher.InvokeShutdown();
        }
        public void ReportProgress()
        {
            this.Dispatcher.Invoke(new Action(()=>
            {
                // Each call adds a fifth of the current Maximum, and once the bar is full Maximum
                // grows by one step so it never stays full before LoadComplete; with 100, steps
                // are 20 and the fifth call raises Maximum to 120.
                var itenValue = ProgressBar_Progress.Maximum / 5;
                ProgressBar_Progress.Value += itenValue;

                if (ProgressBar_Progress.Value >=ProgressBar_Progress.Maximum )
                {
                    ProgressBar_Progress.Maximum =ProgressBar_Progress.Maximum +itenValue;
                }
            }));
        }

        public void AddMessage(string message)
        {
            this.Dispatcher.Invoke(new Action(() =>  TextBlock_UpdateMessage.Text = message));
        }

        public void DoCustomAction(Action action)
        {
            this.Dispatcher.Invoke(action);
        }
    }
}
