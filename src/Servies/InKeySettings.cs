namespace QTouch.Servies
{
    /// <summary>
    /// InKey (內部參考按鍵) 的設定: header 中的名稱, 模擬時讀寫的位址, Extra Cap 與合理範圍
    /// </summary>
    public class InKeySettings
    {
        public string DefineInHeader { get; set; }

        public byte ExtraCapValue { get; set; }

        public int ReadCountLocation { get; set; }

        public int ReadCountBytes { get; set; }

        public int ExtraCapWriteLocation { get; set; }

        public int Max { get; set; }

        public int Min { get; set; }
    }
}
