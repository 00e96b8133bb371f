using System.Collections.Generic;

namespace QTouch.Servies
{
    /// <summary>
    /// Demo code 的腳位設定: 各組腳位, 所有按鍵共用的選項, InKey 設定
    /// </summary>
    public class IoSettings
    {
        public List<IoGroup> Groups { get; } = new List<IoGroup>();

        public IoGroup AllKeyInformation { get; } = new IoGroup("All Key");

        public InKeySettings InkeySettings { get; } = new InKeySettings();
    }
}
