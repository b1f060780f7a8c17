/*
 * Holds the user's application settings as bindable properties, each of which calls
 * RaisePropertyChanged when set. Most setters compare the old and new values and skip the
 * notification when nothing changed, but AutoRun notifies on every assignment. Clone makes a
 * memberwise copy and then replaces the copy's ProxyInfo with the result of ProxyInfo.Clone.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models
{
    public class UserSettings : NotificationObject
    {
        /// <summary>
        /// Starts as a new ProxyInfo rather than null, but the setter accepts null, which is why
        /// Clone checks for it.
        /// </summary>
        private ProxyInfo _proxyInfo = new ProxyInfo();
        private bool _trayIfDisableFlash;
        private bool _trayIfHideContent;
        private bool _mainCloseIfIgoreWarning;
        private int _mainCloseActionType;
        private int _themeType;
        private double _zoomLevel;
        private string _cacheLocation;
        /// <summary>
        /// Nullable, so it holds a third state besides true and false, and it starts as null.
        /// </summary>
        private bool? _autoRun;
        private int _localPort;
        private string _localToken;
        private string _userAgent;

        public ProxyInfo ProxyInfo
        {
            get
            {
                return _proxyInfo;
            }
            set
            {
                if (_proxyInfo != value)
                {
                    _proxyInfo = value;
                    RaisePropertyChanged(() => ProxyInfo);
                }
            }
        }

        public bool TrayIfDisableFlash
        {
            get { return _trayIfDisableFlash; }
            set
            {
                if (_trayIfDisableFlash != value)
                {
                    _trayIfDisableFlash = value;
                    RaisePropertyChanged(() => TrayIfDisableFlash);
                }
            }
        }

        public bool TrayIfHideContent
        {
            get { return _trayIfHideContent; }
            set
            {
                if (_trayIfHideContent != value)
                {
                    _trayIfHideContent = value;
                    RaisePropertyChanged(() => TrayIfHideContent);
                }
            }
        }

        public bool MainCloseIfIgnoreWarning
        {
            get { return _mainCloseIfIgoreWarning; }
            set
            {
                if (_mainCloseIfIgoreWarning != value)
                {
                    _mainCloseIfIgoreWarning = value;
                    RaisePropertyChanged(() => MainCloseIfIgnoreWarning);
                }
            }
        }

        public int MainCloseActionType
        {
            get { return _mainCloseActionType; }
            set
            {
                if (_mainCloseActionType != value)
                {
                    _mainCloseActionType = value;
                    RaisePropertyChanged(() => MainCloseActionType);
                }
            }
        }

        public int ThemeType
        {
            get { return _themeType; }
            set
            {
                if (_themeType != value)
                {
                    _themeType = value;
                    RaisePropertyChanged(() => ThemeType);
                }
            }
        }

        public double ZoomLevel
        {
            get { return _zoomLevel; }
            set
            {
                // Exact double comparison, so any differing value raises the notification. Because
                // NaN never equals itself, assigning NaN notifies every time.
                if (_zoomLevel != value)
                {
                    _zoomLevel = value;
                    RaisePropertyChanged(() => ZoomLevel);
                }
            }
        }

        public string CacheLocation
        {
            get { return _cacheLocation; }
            set
            {
                // Strings compare by value here, so an equal string from another instance does not
                // notify; null and empty count as different.
                if (_cacheLocation != value)
                {
                    _cacheLocation = value;
                    RaisePropertyChanged(() => CacheLocation);
                }
            }
        }

        public bool? AutoRun
        {
            get { return _autoRun; }
            set
            {
                // Has no equality check, so assigning the current value, including null, still
                // raises the AutoRun notification.
                _autoRun = value;
                RaisePropertyChanged(() => AutoRun);
            }
        }

        public int LocalPort
        {
            get { return _localPort; }
            set
            {
                // Has no range check, so zero, negative or out-of-range port numbers are stored as
                // given.
                if (_localPort != value)
                {
                    _localPort = value;
                    RaisePropertyChanged(() => LocalPort);
                }
            }
        }

        public string LocalToken
        {
            get { return _localToken; }
            set
            {
                if (_localToken != value)
                {
                    _localToken = value;
                    RaisePropertyChanged(() => LocalToken);
                }
            }
        }

        public string UserAgent
        {
            get { return _userAgent; }
            set
            {
                if (_userAgent != value)
                {
                    _userAgent = value;
                    RaisePropertyChanged(() => UserAgent);
                }
            }
        }

        /// <summary>
        /// The as cast cannot give null, because MemberwiseClone returns an object of the runtime
        /// type, which is UserSettings or a subclass.
        /// </summary>
        public UserSettings Clone()
        {
            // Copies every field, so the copy shares reference fields until the step below
            // replaces one. Strings are immutable, so shared ones cannot change through either
            // instance.
            var userSettings = MemberwiseClone() as UserSettings;

            // Skipped when ProxyInfo was set to null, which leaves the copy's ProxyInfo null as
            // well.
            if (_proxyInfo != null)
            {
                // Writes the field directly, so the copy raises no property notification while it
                // is being cloned.
                userSettings._proxyInfo = _proxyInfo.Clone();
            }

            return userSettings;
        }
    }
}
