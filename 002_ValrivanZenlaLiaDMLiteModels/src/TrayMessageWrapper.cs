/*
 * Collects the tray messages for one browser and group pair, newest first, and tracks the most
 * recent one. AddTrayMessage accepts a message only when its BrowserGroupId matches this wrapper's
 * key. It then updates LastestTrayMessage and notifies listeners that StatCount changed.
 */
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using System.Collections.Generic;

namespace Valrivan.ZenlaLia.DM_Lite.Models
{
    public class TrayMessageWrapper : NotificationObject
    {

        private readonly string _browserId;
        private readonly string _groupId;

        private readonly IList<AddTrayMessageMessage> _messages = new List<AddTrayMessageMessage>();

        private AddTrayMessageMessage _lastestTrayMessage;
        
        public string BrowserId
        {
            get { return _browserId; }
        }

        public string GroupId
        {
            get { return _groupId; }
        }

        /// <summary>
        /// Key built as BrowserId, an underscore, then GroupId, so browser "a" and group "b" give
        /// "a_b". String concatenation turns a null part into an empty string.
        /// </summary>
        public string BrowserGroupId
        {
            get { return BrowserId + "_" + GroupId; }
        }

        public int StatCount
        {
            get { return _messages.Count; }
        }

        public AddTrayMessageMessage LastestTrayMessage
        {
            get { return _lastestTrayMessage; }
            set
            {
                if (_lastestTrayMessage != value)
                {
                    _lastestTrayMessage = value;
                    RaisePropertyChanged(() => LastestTrayMessage);
                }
            }
        }

        public IEnumerable<AddTrayMessageMessage> Messages
        {
            get { return _messages; }
        }

        public TrayMessageWrapper(string browserId, string groupId)
        {
            _browserId = browserId;
            _groupId = groupId;
        }

        public void AddTrayMessage(AddTrayMessageMessage message)
        {
            // Messages for any other pair are ignored, leaving the list and the latest message
            // unchanged.
            if (message.BrowserGroupId == BrowserGroupId)
            {
                LastestTrayMessage = message;
                // Inserting at index zero keeps Messages newest first. There is no duplicate
                // check, so adding the same message twice stores it twice.
                _messages.Insert(0, message);
                // Raised after the insert so listeners read the new count; Messages itself raises
                // no change notification.
                RaisePropertyChanged(() => StatCount);
            }
        }
    }
}
