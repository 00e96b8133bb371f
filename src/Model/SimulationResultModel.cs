namespace QTouch.Model
{
    /// <summary>
    /// 模擬結果的一列: 一次掃描的所有按鍵, 群組與 InKey 數值
    /// </summary>
    public class SimulationResultModel
    {
        public string TimesString { get; set; }

        public CellData[] CellData { get; set; }
    }

    /// <summary>
    /// 模擬結果的一格; Data 為 0 表示按鍵未啟用
    /// </summary>
    public class CellData
    {
        public int Data { get; set; }

        public bool IsTouched { get; set; }
    }
}
