/*
 * JSON model of a token response: access token, type, lifetime, user name, and issue and expiry
 * times read from keys that begin with a dot.
 */
using System;
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    public class TokenResponseModel
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("userName")]
        public string Username { get; set; }

        [JsonProperty(".issued")]
        public string IssuedAt { get; set; }

        /// <summary>
        /// Json.NET parses this value into a DateTime, while IssuedAt stays raw text.
        /// </summary>
        [JsonProperty(".expires")]
        public DateTime? ExpiresAt { get; set; }
    }
}
