/*
 * Lets a settings window edit, test and store the application's proxy (none, HTTP or SOCKS5). The
 * constructor copies the stored ProxyInfo, so the window binds to a working copy. Save compares
 * that copy with the stored one and, only if they differ, writes it back field by field, persists
 * it and offers a restart. Test runs a connection check off the UI thread through the HTTP or
 * SOCKS5 helper, reports the outcome in TestResult and keeps IsBusy set while it runs. Save and
 * Test both pull a newly typed password out of the password box through TakePassword first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.Utils.Helpers;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using log4net;
using System.Security;
using SeasideResearch.LibCurlNet;
using Valrivan.ZenlaLia.Controls;

namespace Valrivan.ZenlaLia.DM_Lite.ViewModels
{
    public class ProxySettingsViewModel : ViewModelBase
    {
        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(ProxySettingsViewModel)));
        private readonly UserSettingsService _userSettingsService = UserSettingsService.Instance;
        /// <summary>
        /// Turns SecureString passwords into plain text so that AreaTwoProxyEqual can compare them.
        /// </summary>
        private readonly SecureStringHelper _secureStringHelper = new SecureStringHelper("ENCRYPT_KEY_PLACEHOLDER");
        private readonly HttpService _httpService = HttpService.Instance;
        /// <summary>
        /// Maps the display labels shown in the type selector to ProxyType values; bindings reach
        /// it through ProxyTypeDict.
        /// </summary>
        private readonly Dictionary<string, ProxyType> _proxyTypeDict = new Dictionary<string, ProxyType>
            {
                { "不使用代理", ProxyType.None},
                { "HTTP代理", ProxyType.Http },
                { "SOCKS5代理", ProxyType.Socks5 }
            };
        /// <summary>
        /// Fixed page fetched through the proxy during a test; only an HTTP 200 from it counts as
        /// success.
        /// </summary>
        private readonly string testWebAddress = "http://www.baidu.com/";

        public ProxySettingsViewModel()
        {
            //给command属性赋值
            // The PasswordBox comes as object and is read in its own methods, so the view model and
            // the test path also run where WPF is absent (Test with a null box keeps the password).
            TestCommand = new RelayCommand<object>(Test);
            SaveCommand = new RelayCommand<object>(p => Save((PasswordBox)p));
            CancelCommand = new RelayCommand(Cancel);
            ProxyTypeChangedCommand = new RelayCommand(ProxyTypeChanged);
            // Edits go to a clone, or to a fresh ProxyInfo when none is stored. The stored
            // settings stay untouched until Save copies the values back, so Cancel only has to
            // close the window.
            ProxyInfo = _userSettingsService.UserSettings.ProxyInfo == null ? new ProxyInfo() : _userSettingsService.UserSettings.ProxyInfo.Clone();
        }

        #region Properties
        private ProxyInfo _proxyInfo;
        public ProxyInfo ProxyInfo
        {
            get { return _proxyInfo; }
            set
            {
                if (_proxyInfo != value)
                {
                    _proxyInfo = value;
                    RaisePropertyChanged(() => ProxyInfo);
                }
            }
        }

        private string _testResult;
        public string TestResult
        {
            get { return _testResult; }
            set
            {
                if (_testResult != value)
                {
                    _testResult = value;
                    RaisePropertyChanged(() => TestResult);
                }
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    RaisePropertyChanged(() => IsBusy);
                }
            }
        }

        public IDictionary<string, ProxyType> ProxyTypeDict
        {
            get { return _proxyTypeDict; }
        }

        #endregion

        #region Commands
        public ICommand TestCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand ProxyTypeChangedCommand { get; private set; }
        #endregion

        #region Operators
        private void Save(PasswordBox pwdWrapper)
        {
            try
            {
                _logger.LogMethodEnter();
                // Must run before the comparison, or a password typed in this session would not be
                // seen as a change.
                TakePassword(pwdWrapper);
                // Null-to-null counts as equal, so nothing is saved; a null stored value with a
                // non-null edit is unequal and gets a new stored instance for the copies below.
                var oldProxyInfo = _userSettingsService.UserSettings.ProxyInfo;
                var isEqual = AreaTwoProxyEqual(oldProxyInfo, ProxyInfo);
                if (!isEqual)
                {
                    if (oldProxyInfo == null)
                    {
                        _userSettingsService.UserSettings.ProxyInfo = new ProxyInfo();
                    }
                    // Copies the values field by field into the stored instance instead of storing
                    // the working copy itself, so later edits in this window do not alter the
                    // stored settings.
                    _userSettingsService.UserSettings.ProxyInfo.ProxyType = ProxyInfo.ProxyType;
                    _userSettingsService.UserSettings.ProxyInfo.Address = ProxyInfo.Address;
                    _userSettingsService.UserSettings.ProxyInfo.Port = ProxyInfo.Port;
                    _userSettingsService.UserSettings.ProxyInfo.UserName = ProxyInfo.UserName;
                    _userSettingsService.UserSettings.ProxyInfo.Password = ProxyInfo.Password;
                    _userSettingsService.SaveSetttings();
                    // The new proxy applies only after a restart. Yes restarts the app and No just
                    // closes the window; in both cases the settings are already saved.
                    var result = MessageBox.Show("代理保存成功，将在下次重启后生效，是否立刻重启", "代理设置", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if(result == MessageBoxResult.Yes)
                    {
                        AppService.Instance.RestartApp();
                    }
                    else if (CloseWindowAction != null)
                    {
                        CloseWindowAction();
                    }
                }
                else if (CloseWindowAction != null)
                {
                    CloseWindowAction();
                }
            }
            catch (Exception e)
            {
                // Any failure while saving, including in SaveSetttings, is logged and shown in an
                // error box, and the window is not closed here.
                _logger.LogMethodException(e);
                MessageBox.Show("保存代理配置出错。", "代理设置", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Set by the hosting view to close the window; Save and Cancel call it only when it is not
        /// null.
        /// </summary>
        public Action CloseWindowAction { get; set;}

        private void Cancel()
        {
            if (CloseWindowAction != null)
            {
                CloseWindowAction();
            }
        }

        /// <summary>
        /// Returns true when both are null, or when type, address, port, user name and password all
        /// match; exactly one null gives false. The nested ifs amount to a single AND of the five
        /// flags.
        /// </summary>
        private bool AreaTwoProxyEqual(ProxyInfo oldOne,ProxyInfo newOne)
        {
            if (oldOne == null && newOne == null)
            {
                return true;
            }
            else if (oldOne != null && newOne != null)
            {
                var proxyTypeFlag = oldOne.ProxyType == newOne.ProxyType;
                var addressFlag = oldOne.Address == newOne.Address;
                var portFlag = oldOne.Port == newOne.Port;
                var usrNameFlag = oldOne.UserName == newOne.UserName;
                // A null password is replaced by an empty SecureString before conversion, so a
                // null password and an empty one compare the same.
                var pwsFlag = _secureStringHelper.ToInsecureString(oldOne.Password ?? new SecureString()) ==
                              _secureStringHelper.ToInsecureString(newOne.Password ?? new SecureString());
                if (proxyTypeFlag)
                {
                    if (addressFlag)
                    {
                        if (portFlag)
                        {
                            if (usrNameFlag)
                            {
                                return pwsFlag;
                            }
                        }
                    }
                }
                return false;
            }
            else
            {
                return false;  
            }
        }

        /// <summary>
        /// Tests run only for Http and Socks5; None does nothing and leaves TestResult unchanged.
        /// </summary>
        private void Test(object pwdWrapper)
        {
            _logger.LogMethodEnter();
            if (pwdWrapper != null)
            {
                TakePassword(pwdWrapper);
            }
            if (ProxyInfo.ProxyType == ProxyType.Http || ProxyInfo.ProxyType == ProxyType.Socks5)
            {
                // IsBusy stays true from here until the continuation clears it, whatever the
                // outcome.
                IsBusy = true;
                // The check runs on a thread-pool task so the window stays responsive. The helpers
                // return false after showing a validation message, and they throw when the proxy
                // answers with anything but 200.
                Task.Factory.StartNew(() =>
                    {
                        switch (ProxyInfo.ProxyType)
                        {
                            case ProxyType.Http:
                                return TestHttpConnect(ProxyInfo);
                            case ProxyType.Socks5:
                                return TestSocks5Connect(ProxyInfo);
                            default:
                                return false;
                        }
                    })
                .ContinueWith(t =>
                    {
                        IsBusy = false;
                        // An exception thrown by either helper, such as one for a non-200
                        // response, lands here. It is logged, reported through PushError and shown
                        // as the failure text.
                        if (t.Exception != null)
                        {
                            _logger.LogMethodException(t.Exception);
                            _httpService.PushError(t.Exception, "proxy test", true);
                            TestResult = "链接失败";
                        }
                        else
                        {
                            // A test that did not run (no address or port, or no proxy type) has no result.
                            TestResult = t.Result ? "链接成功" : null;
                        }
                        _logger.LogMethodExit();
                    });
            }
        }

        /// <summary>
        /// A box that still shows the eight-asterisk mask, or is blank, leaves ProxyInfo.Password
        /// unchanged; any other text replaces it with the box's SecurePassword.
        /// </summary>
        private void TakePassword(object pwdWrapper)
        {
            var passwordBox = (PasswordBox)pwdWrapper;
            if (!"********".Equals(passwordBox.Password) && !string.IsNullOrWhiteSpace(passwordBox.Password))
            {
                ProxyInfo.Password = passwordBox.SecurePassword;
            }
        }

        private void ShowTestMessage(string validateMsg)
        {
            MessageBox.Show(validateMsg, "代理测试", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void ProxyTypeChanged()
        {
            // Replaces the working copy with a new one that keeps only the chosen type, so
            // address, port, user name and password are cleared on every type switch.
            ProxyInfo = new ProxyInfo() { ProxyType = ProxyInfo.ProxyType };
        }

        /// <summary>
        /// Validates address and port first. Each missing one adds a message, and the messages are
        /// joined by a line break, so both missing gives two lines. That text is logged and shown
        /// in a dialog, and the method returns false without connecting.
        /// </summary>
        private bool TestHttpConnect(ProxyInfo info)
        {
            _logger.LogMethodEnter();
            string validateMsg = string.Empty;
            if (string.IsNullOrWhiteSpace(info.Address))
            {
                validateMsg += "地址不能为空！";
            }
            if (info.Port == null)
            {
                validateMsg += (string.IsNullOrWhiteSpace(validateMsg) ? "" : "\r\n") + "端口不能为空！";
            }
            if (!string.IsNullOrWhiteSpace(validateMsg))
            {
                _logger.Log.Info(validateMsg);
                ShowTestMessage(validateMsg);
                return false;
            }
            var timeout = 10;
            // Builds an HTTP-proxy curl config from the address, the port cast to uint, the user
            // name and the password, then fetches the test page with a timeout of 10.
            var config = new CurlHttpConfig(CurlHttpProxyType.HTTP, info.Address, (uint)info.Port, info.UserName, info.Password);
            var client = new CurlHttpService(config);
            var result = client.GetData(testWebAddress, timeout);
            // Any code other than 200 is thrown together with the code and the body, so the
            // continuation in Test reports a failure instead of receiving a plain false.
            if (result.ResponseCode != 200)
            {
                var errorMsg = string.Format("ResponseCode: {0}\r\nResult: {1}", result.ResponseCode, result.Result);
                throw new Exception(errorMsg);
            }
            _logger.LogMethodExit();
            return true;
        }

        /// <summary>
        /// Follows the same validation and flow as TestHttpConnect and differs only in asking the
        /// curl config for a SOCKS5 proxy type.
        /// </summary>
        private bool TestSocks5Connect(ProxyInfo info)
        {
            _logger.LogMethodEnter();
            string validateMsg = string.Empty;
            if (string.IsNullOrWhiteSpace(info.Address))
            {
                validateMsg += "地址不能为空！";
            }
            if (info.Port == null)
            {
                validateMsg += (string.IsNullOrWhiteSpace(validateMsg) ? "" : "\r\n") + "端口不能为空！";
            }
            if (!string.IsNullOrWhiteSpace(validateMsg))
            {
                _logger.Log.Info(validateMsg);
                ShowTestMessage(validateMsg);
                return false;
            }
            var timeout = 10;
            var config = new CurlHttpConfig(CurlHttpProxyType.SOCKS5, info.Address, (uint)info.Port, info.UserName, info.Password);
            var client = new CurlHttpService(config);
            var result = client.GetData(testWebAddress, timeout);
            if (result.ResponseCode != 200)
            {
                var errorMsg = string.Format("ResponseCode: {0}\r\nResult: {1}", result.ResponseCode, result.Result);
                throw new Exception(errorMsg);
            }
            _logger.LogMethodExit();
            return true;
        }
        #endregion

        #region TriggerFunctions
        /// <summary>
        /// Decides whether a proxy field is editable from the working copy's current type. Address
        /// and port need HTTP or SOCKS5, while user name and password need HTTP only. For example,
        /// with SOCKS5 "port" gives true and "Password" gives false. Names are matched ignoring
        /// case, and any other name gives true.
        /// </summary>
        public bool IsProxyItemEnable(ProxyType proxyType, string propertyName)
        {
            bool result = true;
            if ("Address".Equals(propertyName, StringComparison.OrdinalIgnoreCase))
            {
                result = ProxyInfo.ProxyType == ProxyType.Http || ProxyInfo.ProxyType == ProxyType.Socks5;
            }
            else if ("Port".Equals(propertyName, StringComparison.OrdinalIgnoreCase))
            {
                result = ProxyInfo.ProxyType == ProxyType.Http || ProxyInfo.ProxyType == ProxyType.Socks5;
            }
            else if ("UserName".Equals(propertyName, StringComparison.OrdinalIgnoreCase))
            {
                result = ProxyInfo.ProxyType == ProxyType.Http;
            }
            else if ("Password".Equals(propertyName, StringComparison.OrdinalIgnoreCase))
            {
                result = ProxyInfo.ProxyType == ProxyType.Http;
            }
            return result;
        }

        public bool IsTestEnable(bool isBusy, string address, ushort? port)
        {
           if(!string.IsNullOrWhiteSpace(address) && port != null && !isBusy)
           {
               return true;
           }
           return false;
        }
        #endregion
    }
}
