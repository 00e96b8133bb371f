/*
 * These tests read the one demo code under data\DemoCodes\NY8TE64A and check that DemoCodeManager
 * fills its options, pins and simulation settings. They also check that it writes a header from
 * T8xGuiInfo name/value pairs, and that saved values can be loaded and then reset to defaults. The
 * relative path resolves against the test process's working directory, so the data folder must be
 * there. Each test reads its own DemoCodeItem, because LoadGuiInfo and RestoreDefaultValue change
 * the item in place.
 */
using System;
using System.Linq;
using Nyquest.QFile;
using QTouch.Servies;
using Xunit;

namespace QTouch.Tests
{
    public class DemoCodeManagerTests
    {
        private static DemoCodeItem ReadTouchKeyDemo()
        {
            var demoCodes = DemoCodeManager.GetDemoCodeList(@"data\DemoCodes\NY8TE64A");
            // Assert.Single fails unless the folder gives exactly one demo code, and returns that
            // item.
            return Assert.Single(demoCodes);
        }

        private static Pin FindPin(DemoCodeItem demoCode, string name)
        {
            // Pins of every group are searched together; Single throws if no pin, or more than
            // one, has the name.
            return demoCode.IoSettings.Groups.SelectMany(g => g.Pins).Single(p => p.Name == name);
        }

        [Fact]
        public void GetDemoCodeListReadsOptionsPinsAndSimulationSettings()
        {
            var demoCode = ReadTouchKeyDemo();

            Assert.Equal("TouchKey", demoCode.Name);
            // The first control of the first group is the debounce setting, whose default 3 and
            // limit 10 come from the data file.
            var debounce = demoCode.OptionGroups[0].Controls[0];
            Assert.Equal(GuiType.IntegerUpDown, debounce.Type);
            Assert.Equal(3, debounce.ValueInt);
            Assert.Equal("times", debounce.Unit);
            Assert.Equal(10, debounce.ItemList[0].MaxValue);
            var longPress = demoCode.OptionGroups[0].Controls[1];
            // Long Press offers the define values "0" and "1", and "0" is its default, which the
            // third test changes and restores.
            Assert.Equal(new[] { "0", "1" }, longPress.ItemList.Select(i => i.DefineValue));
            Assert.Equal("0", longPress.Value);

            var tp0 = FindPin(demoCode, "TP0");
            Assert.True(tp0.CurrentPinType.IsTouchKey);
            // TP0 is a touch key by default, with default threshold 40. Its enable write address
            // is the byte pair 0x48 and 0.
            Assert.Equal(0x60, tp0.ThresholdReadAddress);
            Assert.Equal(Tuple.Create((byte)0x48, (byte)0), tp0.TouchEnableWriteAddress);
            Assert.Equal(40, tp0.CurrentPinType.Options[0].CurrentValue);
            // TP4 starts as a non-touch pin, so the third test can see LoadGuiInfo switch it.
            Assert.False(FindPin(demoCode, "TP4").CurrentPinType.IsTouchKey);
            Assert.Equal("Single Key", demoCode.IoSettings.AllKeyInformation.Options[0].SelectedItem.DisplayName);

            Assert.Equal("INKEY_EXTRA_CAP", demoCode.IoSettings.InkeySettings.DefineInHeader);
            Assert.Equal(30, demoCode.IoSettings.InkeySettings.ExtraCapValue);
            Assert.True(demoCode.SupportSimulation);
            Assert.Equal(0x100, demoCode.CalibrationBinSettings.BreakAddress);
            Assert.Equal(0.75, demoCode.UpdateTouchBackgroundSettings.PreviousRatio);
            Assert.Equal(5, demoCode.DataScopeSettings.DisplayCountLabel.Length);
        }

        [Fact]
        public void GenerateHeaderFillsTheValuesAndLeavesOutLinesWithoutOne()
        {
            var demoCode = ReadTouchKeyDemo();
            var guiInfo = new T8xGuiInfo();
            // Names are matched to the demo's entries: the option "Debounce" is expected to
            // produce KEY_DEBOUNCE with the spacing of its template line kept.
            guiInfo.OptionList.Add(Tuple.Create("Debounce", 5));
            guiInfo.IoOptionList.Add(Tuple.Create("TP0", 1));
            guiInfo.IoOptionList.Add(Tuple.Create("TP0_THRESHOLD", 55));

            var header = DemoCodeManager.GenerateHeader(demoCode, guiInfo);

            Assert.Contains("#define KEY_DEBOUNCE    5", header);
            Assert.Contains("#define TP0_THRESHOLD 55", header);
            // TP1 gets no value in guiInfo, so its threshold line must be left out rather than
            // written empty, and no %% text may be left anywhere.
            Assert.DoesNotContain("TP1_THRESHOLD", header);
            Assert.DoesNotContain("%%", header);
        }

        [Fact]
        public void LoadGuiInfoAppliesSavedValuesAndRestoreDefaultValueTakesThemBack()
        {
            var demoCode = ReadTouchKeyDemo();
            var guiInfo = new T8xGuiInfo();
            guiInfo.OptionList.Add(Tuple.Create("Long Press", 1));
            guiInfo.IoOptionList.Add(Tuple.Create("TP4", 1));
            guiInfo.IoOptionList.Add(Tuple.Create("TP0_THRESHOLD", 70));
            guiInfo.IoOptionList.Add(Tuple.Create("SCAN_MODE", 1));
            guiInfo.IoOptionList.Add(Tuple.Create("INKEY_EXTRA_CAP", 45));

            // With true, only the option value is expected to change: Long Press becomes "1" while
            // TP4 stays a non-touch pin.
            DemoCodeManager.LoadGuiInfo(demoCode, guiInfo, true);
            Assert.Equal("1", demoCode.OptionGroups[0].Controls[1].Value);
            Assert.False(FindPin(demoCode, "TP4").CurrentPinType.IsTouchKey);

            // With false, the IO entries are expected to apply: TP4 becomes a touch key, TP0's
            // threshold 70, SCAN_MODE 1 selects Multi Key, and the extra cap 45.
            DemoCodeManager.LoadGuiInfo(demoCode, guiInfo, false);
            Assert.True(FindPin(demoCode, "TP4").CurrentPinType.IsTouchKey);
            Assert.Equal(70, FindPin(demoCode, "TP0").CurrentPinType.Options[0].CurrentValue);
            Assert.Equal("Multi Key", demoCode.IoSettings.AllKeyInformation.Options[0].SelectedItem.DisplayName);
            Assert.Equal(45, demoCode.IoSettings.InkeySettings.ExtraCapValue);

            // After this, every value is expected to match the freshly read item: "0", TP4
            // non-touch, 40 and Single Key.
            DemoCodeManager.RestoreDefaultValue(demoCode);
            Assert.Equal("0", demoCode.OptionGroups[0].Controls[1].Value);
            Assert.False(FindPin(demoCode, "TP4").CurrentPinType.IsTouchKey);
            Assert.Equal(40, FindPin(demoCode, "TP0").CurrentPinType.Options[0].CurrentValue);
            Assert.Equal("Single Key", demoCode.IoSettings.AllKeyInformation.Options[0].SelectedItem.DisplayName);
        }
    }
}
