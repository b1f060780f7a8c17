/*
 * Change-notifying proxy settings: type, address, port, user name and password. Each setter stores
 * a value and raises a change event only when it differs from the stored one. Clone gives the copy
 * its own SecureString instead of sharing one.
 */
using System.Security;

namespace Valrivan.ZenlaLia.DM_Lite.Models
{
    /// <summary>
    /// 代理信息
    /// </summary>
    public class ProxyInfo : NotificationObject
    {
        /// <summary>
        /// 代理类型
        /// </summary>
        private ProxyType _proxyType;
        /// <summary>
        /// 代理地址
        /// </summary>
        private string _address;
        /// <summary>
        /// 端口
        /// </summary>
        private ushort? _port;
        /// <summary>
        /// 代理用户名
        /// </summary>
        private string _userName;

        /// <summary>
        /// 代理密码
        /// 不能记录代理密码
        /// </summary>
        private SecureString _password;

        /// <summary>
        /// 代理类型
        /// </summary>
        public ProxyType ProxyType
        {
            get { return this._proxyType; }
            set
            {
                // Enums compare by value, so setting the same type again raises no event.
                if (this._proxyType != value)
                {
                    this._proxyType = value;
                    this.RaisePropertyChanged(() => this.ProxyType);
                }
            }
        }

        /// <summary>
        /// 代理地址
        /// </summary>
        public string Address
        {
            get { return this._address; }
            set
            {
                // Strings compare by content with !=, so reassigning equal text raises nothing.
                if (this._address != value)
                {
                    this._address = value;
                    this.RaisePropertyChanged(() => this.Address);
                }
            }
        }

        /// <summary>
        /// 代理端口
        /// </summary>
        public ushort? Port
        {
            get { return this._port; }
            set
            {
                // Lifted comparison on ushort?: null to 8080 counts as a change, null to null does
                // not; values range 0 to 65535.
                if (this._port != value)
                {
                    this._port = value;
                    this.RaisePropertyChanged(() => this.Port);
                }
            }
        }

        /// <summary>
        /// 代理用户
        /// </summary>
        public string UserName
        {
            get { return this._userName; }
            set
            {
                if (this._userName != value)
                {
                    this._userName = value;
                    this.RaisePropertyChanged(() => this.UserName);
                }
            }
        }

        /// <summary>
        /// 代理密码
        /// 不能记录代理密码
        /// </summary>
        public SecureString Password
        {
            get { return this._password; }
            set
            {
                // SecureString does not overload !=, so this compares instances: a different
                // object holding the same secret still raises a change.
                if (this._password != value)
                {
                    this._password = value;
                    this.RaisePropertyChanged(() => this.Password);
                }
            }
        }

        public ProxyInfo Clone()
        {
            // MemberwiseClone copies fields directly, so making the clone raises no change events.
            var clone = this.MemberwiseClone() as ProxyInfo;
            // A null password stays null in the clone; otherwise Copy gives it its own instance,
            // so disposing one leaves the other usable.
            if (this._password != null)
            {
                clone._password = this._password.Copy();
            }
            return clone;
        }
    }
}
