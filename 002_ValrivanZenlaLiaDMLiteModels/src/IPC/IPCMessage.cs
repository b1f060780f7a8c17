/*
 * Envelope for inter-process messages: an id, a type and a string payload.
 */
using System;
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.IPC
{
    public class IPCMessage
    {
        /// <summary>
        /// A new message gets a fresh Guid; Json.NET runs this constructor first and then sets
        /// messageid from the JSON, so a received id is kept.
        /// </summary>
        public IPCMessage()
        {
            if (MessageID == Guid.Empty)
            {
                MessageID = Guid.NewGuid();
            }
        }

        [JsonProperty("messageid")]
        public Guid MessageID
        {
            get;
            set;
        }

        [JsonProperty("messagetype")]
        public IPCMessageType MessageType
        {
            get;
            set;
        }

        [JsonProperty("data")]
        public string Data
        {
            get;
            set;
        }
    }
}
