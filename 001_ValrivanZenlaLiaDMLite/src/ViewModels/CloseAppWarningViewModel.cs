/*
 * Holds one bindable integer, AppCloseActionType, for the app close warning window. Assigning a
 * different value stores it and raises a change notification so bound views update; assigning the
 * same value does nothing.
 */
using GalaSoft.MvvmLight;
using Valrivan.ZenlaLia.DM_Lite.Models;

namespace Valrivan.ZenlaLia.DM_Lite.ViewModels
{
    /// <summary>
    /// 应用关闭警示窗口模型
    /// </summary>
    public class CloseAppWarningViewModel : ViewModelBase
    {
        /// <summary>
        /// 窗口关闭数据
        /// </summary>
        public int AppCloseActionType
        {
            get
            {
                return this._appCloseActionType;
            }
            set
            {
                if (this._appCloseActionType != value)
                {
                    this._appCloseActionType = value;
                    this.RaisePropertyChanged(() => this.AppCloseActionType);
                }
            }
        }
        /// <summary>
        /// Starts at 1, so a view that binds before any assignment reads 1 rather than zero.
        /// </summary>
        private int _appCloseActionType = 1;

        public CloseAppWarningViewModel()
        {

        }
    }
}
