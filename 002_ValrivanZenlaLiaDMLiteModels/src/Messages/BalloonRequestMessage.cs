/*
 * Balloon popup request: a button model with JSON text and action keys, and a message holding
 * browser and request ids, title, HTML content, a duration, buttons and data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    /// <summary>
    /// One balloon button, read from JSON as a text plus an action string.
    /// </summary>
    public class BalloonRequestButton
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }
    }
    
    public class BalloonRequestMessage
    {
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

        public string Title
        {
            get;
            private set;
        }

        public string HtmlContent
        {
            get;
            private set;
        }

        public double Duration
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
        /// Holds the sequence it was given, not a copy, so a lazy sequence is enumerated only when
        /// read and later changes to a list show here.
        /// </summary>
        public IEnumerable<BalloonRequestButton> Buttons
        {
            get;
            private set;
        }

        public BalloonRequestMessage(string browserId, string requestId,string title, string htmlContent, double duration, IEnumerable<BalloonRequestButton> buttons, string data)
        {
            BrowserId = browserId;
            RequestId = requestId;
            Title = title;
            HtmlContent = htmlContent;
            Duration = duration;
            Data = data;
            Buttons = buttons;
        }
    }
}
