/*
 * Message to add a tray entry for a browser, with request id, group id and name, text, icon URL
 * and extra data, all fixed by the constructor.
 */
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class AddTrayMessageMessage:NotificationObject
    {
        /// <summary>
        /// Key from browser and group, e.g. b1 and g2 give b1_g2, the same shape
        /// RemoveTrayMessageMessage forms; computed on each read and left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string BrowserGroupId
        {
            get { return BrowserId+ "_"+ GroupId; }
        }

        public string BrowserId
        {
            get;
            private set;
        }

        public string RequestId
        {
            get;
            private set;
        }

        public string IconUrl
        {
            get;
            private set;
        }

        public string GroupId
        {
            get;
            private set;
        }

        public string GroupName
        {
            get;
            private set;
        }

        public string Text
        {
            get;
            private set;
        }

        public string Data
        {
            get;
            private set;
        }

        /// <summary>
        /// iconUrl is the sixth parameter, after text, though it is the third value assigned.
        /// </summary>
        public AddTrayMessageMessage(string browserId, string requestId, string groupId, string groupName, string text, string iconUrl, string data)
        {
            BrowserId = browserId;
            RequestId = requestId;
            IconUrl = iconUrl;
            GroupId = groupId;
            GroupName = groupName;
            Text = text;
            Data = data;
        }
    }
}
