/*
 * IcBodyManager.GetIcBodyList is expected to return true and fill the static BodyInfoList with
 * four shipped bodies in a fixed order. The test checks that order and the fields of two bodies.
 * BodyInfoList is static, so its contents stay shared by every test in the same process.
 */
using System.Linq;
using QTouch.Servies;
using Xunit;

namespace QTouch.Tests
{
    public class IcBodyManagerTests
    {
        [Fact]
        public void GetIcBodyListReadsEveryShippedBodyInOrderXmlOrder()
        {
            Assert.True(IcBodyManager.GetIcBodyList());

            var bodies = IcBodyManager.BodyInfoList;
            // 啟動選 1, New 選 Count - 3 (NY9T016A); Manual Edit 與 .t9x 預設最後一個 (NY9T body)
            Assert.Equal(new[] { "NY8TM52D", "NY9T016A", "NY8TE64A", "NY9TS02A" }, bodies.Select(b => b.BodyName));

            // The second body is expected to allow 16 touch keys, groups, anti-interference and
            // enlargement up to 4 times.
            var ny9t = bodies[1];
            Assert.Equal(16, ny9t.MaxTouchKeyNumber);
            Assert.True(ny9t.Enabled && ny9t.IsSupportGroup && ny9t.IsSupportAntiInterference);
            Assert.Equal(4, ny9t.MaxEnlargeTimes);
            Assert.Equal("x1/x2/x4", ny9t.EnlargeOptions);

            // NY8TE64A's demo path is the one DemoCodeManagerTests reads. NY9TS02A is expected to
            // have a null path, not an empty one.
            Assert.True(bodies[2].AutoGenerationGui);
            Assert.Equal(@"data\DemoCodes\NY8TE64A", bodies[2].DemoCodePath);
            Assert.Null(bodies[3].DemoCodePath);
        }
    }
}
