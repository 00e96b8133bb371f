/*
 * Label and tick providers for chart axes. Scan-count ticks print either as they are or shifted by
 * one, so the first scan reads 1. The reference-count axis places ticks only on multiples of 512
 * inside the visible range.
 */
using System.Collections.Generic;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;

namespace QTouch.View
{
    /// <summary>
    /// 掃描次數軸的標籤 (從 0 開始)
    /// </summary>
    public class TimesLabelProvider : LabelProviderBase<int>
    {
        public override string GetLabelText(int tick)
        {
            return tick.ToString();
        }
    }

    /// <summary>
    /// 校正畫面固定的掃描次數軸: 第 1 次掃描標示為 1
    /// </summary>
    public class FixedTimesLabelProvider : LabelProviderBase<int>
    {
        public override string GetLabelText(int tick)
        {
            // Tick 0 shows "1" and tick 9 shows "10".
            return (tick + 1).ToString();
        }
    }

    /// <summary>
    /// Reference count 軸的標籤
    /// </summary>
    public class RefCountLabelProvider : LabelProviderBase<int>
    {
        public override string GetLabelText(int tick)
        {
            return tick.ToString();
        }
    }

    /// <summary>
    /// Reference count 軸每 512 一格
    /// </summary>
    public class RefCountTickProvider : TicksProviderBase<int>
    {
        private const int Step = 512;

        public override int[] GetTicks(int min, int max)
        {
            var ticks = new List<int>();
            // The start rounds min up to the next multiple of Step: min 100 gives 611 / 512 * 512
            // = 512, and min 512 stays 512. Ticks then advance by 512 up to and including max, so
            // min 100 with max 1500 yields 512 and 1024.
            for (var tick = (min + Step - 1) / Step * Step; tick <= max; tick += Step)
            {
                ticks.Add(tick);
            }

            return ticks.ToArray();
        }
    }
}
