/*
 * JSON model of one menu item that nests into a tree through SubMenuSettings and refers back by
 * parent id. Besides labels and a URL it carries an order, integer action, status and
 * browser-share codes, and an optional window size.
 */
using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Models.DTO
{
    /// <summary>
    /// 菜单设置
    /// </summary>
    public class MenuSetting
    {
        /// <summary>
        /// 菜单ID
        /// </summary>
        [JsonProperty("id")]
        public long Id
        {
            get;
            set;
        }

        /// <summary>
        /// 父节点ID
        /// </summary>
        [JsonProperty("parent")]
        public long? Parent
        {
            // Nullable, so a missing parent key stays null, while a missing id reads as 0.
            get;
            set;
        }

        /// <summary>
        /// 菜单名称
        /// </summary>
        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 菜单键值
        /// </summary>
        [JsonProperty("key")]
        public string Key
        {
            get;
            set;
        }

        /// <summary>
        /// URL
        /// </summary>
        [JsonProperty("url")]
        public string Url
        {
            get;
            set;
        }

        /// <summary>
        /// Tab标题
        /// </summary>
        [JsonProperty("title")]
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// 菜单顺序
        /// </summary>
        [JsonProperty("order")]
        public int Order
        {
            get;
            set;
        }

        /// <summary>
        /// Child items; null when the key is absent, so code walking the tree needs a null check.
        /// </summary>
        [JsonProperty("subMenuSettings")]
        public MenuSetting[] SubMenuSettings
        {
            get;
            set;
        }

        /// <summary>
        /// 菜单项动作
        /// </summary>
        [JsonProperty("action")]
        public int Action
        {
            // Plain int, so a missing action key reads as 0; Status and BrowserShare behave the
            // same.
            get;
            set;
        }

        /// <summary>
        /// 菜单项窗体宽度
        /// </summary>
        [JsonProperty("width")]
        public int? Width
        {
            // Width and Height are nullable, so an unsent size stays null and is told apart from
            // 0.
            get;
            set;
        }

        /// <summary>
        /// 菜单项窗体高度
        /// </summary>
        [JsonProperty("height")]
        public int? Height
        {
            get;
            set;
        }

        [JsonProperty("status")]
        public int Status
        {
            get;
            set;
        }

        [JsonProperty("browserShare")]
        public int BrowserShare { get; set; }

        /// <summary>
        /// 副本
        /// </summary>
        /// <returns></returns>
        public MenuSetting ShallowCopy()
        {
            // MemberwiseClone copies each field, so the copy shares the same SubMenuSettings
            // array: editing items in it shows in both, while assigning a new array to the copy
            // leaves the original alone.
            return MemberwiseClone() as MenuSetting;
        }
    }
}
