// Replacement for the maker's project file library (Nyquest.QFile): the project information that
// Q-Touch saves in .t9x / .t8x / .tnx files. The files are written and read in this replacement's own format.
using System;
using System.Collections.Generic;

namespace Nyquest.QFile
{
    public enum ScanMode
    {
        ByRef,
        ByKey,
        Custom = ByKey
    }

    public enum TouchKeyScanTimeFactor
    {
        Normal,
        Times2,
        Times4,
        x1 = Normal,
        x2 = Times2,
        x4 = Times4
    }

    public enum AutoCalibrationTime
    {
        Manual,
        Auto
    }

    public enum OutputType
    {
        Port30,
        ExtInt1,
        ExtInt0,
        Direct
    }

    public enum OutputActiveType
    {
        High,
        Low
    }

    public enum LvrVoltage
    {
        Disable,
        Enable
    }

    public enum OptionSwitch
    {
        Off,
        On
    }

    public class KeyInfo
    {
        public int Background { get; set; }

        public int TouchValue { get; set; }

        public int Threshold { get; set; }

        public int TypicalSensitivity { get; set; }

        public double Tolerance { get; set; }

        public TouchKeyScanTimeFactor EnlargeMode { get; set; }
    }

    public class GroupInfo
    {
        public int Background { get; set; }

        public int TouchValue { get; set; }

        public bool IsEnlargeMode { get; set; }
    }

    /// <summary>
    /// .t9x 專案資訊
    /// </summary>
    public class T9xGuiInfo
    {
        public const int MaxKeyNumber = 16;

        public const int MaxGroupNumber = 4;

        public T9xGuiInfo()
        {
            KeyInfoList = new List<KeyInfo>();
            for (var i = 0; i < MaxKeyNumber; i++)
            {
                KeyInfoList.Add(new KeyInfo());
            }

            GroupInfoList = new List<GroupInfo>();
            for (var i = 0; i < MaxGroupNumber; i++)
            {
                GroupInfoList.Add(new GroupInfo());
            }

            IsManualEditDiffCount = new bool[MaxKeyNumber];
        }

        public string BodyName { get; set; }

        public int TouchKeyNumber { get; set; }

        public ScanMode ScanMode { get; set; }

        public int CountDownNumber { get; set; } = 3;

        public int ScanTimes { get; set; } = 10;

        public double AverageCapacitance { get; set; }

        public bool IsTpNoScanEnable { get; set; }

        public bool IsBigCMode { get; set; }

        public bool IsGroupBigCMode { get; set; }

        public bool IsManualEditBackground { get; set; }

        public bool[] IsManualEditDiffCount { get; set; }

        public bool EnlargeEnable { get; set; }

        public List<KeyInfo> KeyInfoList { get; set; }

        public List<GroupInfo> GroupInfoList { get; set; }

        public int InKeyValue { get; set; }

        public AutoCalibrationTime AutoCalibrationTime { get; set; }

        public OutputType OutputType { get; set; }

        public OutputActiveType OutputActiveType { get; set; }

        public LvrVoltage LvrVoltage { get; set; }

        public bool IsEasyMode { get; set; }

        public int EasyModeDiffCntLevel { get; set; }

        public int EasyModeDiffCntValue { get; set; }
    }

    /// <summary>
    /// .t8x / .tnx 專案資訊: demo code 與其選項值
    /// </summary>
    public class T8xGuiInfo
    {
        public string BodyName { get; set; }

        public string DemoCode { get; set; }

        public List<Tuple<string, int>> OptionList { get; } = new List<Tuple<string, int>>();

        public List<Tuple<string, int>> IoOptionList { get; } = new List<Tuple<string, int>>();
    }
}
