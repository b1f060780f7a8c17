/*
 * Message to remove a browser's tray group; BrowserGroupId is built as BrowserId_GroupId, the same
 * shape AddTrayMessageMessage uses, and a null part becomes empty text.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class RemoveTrayMessageMessage
    {
        public string BrowserGroupId
        {
            get { return BrowserId + "_" + GroupId; }
        }

        public string BrowserId
        {
            get;
            private set;
        }

        public string GroupId
        {
            get;
            private set;
        }

        public RemoveTrayMessageMessage(string browserId, string groupId)
        {
            BrowserId = browserId;
            GroupId = groupId;
        }
    }
}
