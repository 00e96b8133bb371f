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
            Assert.Equal(new[] { "NY9TS02A", "NY9T016A", "NY8TM52D", "NY8TE64A" }, bodies.Select(b => b.BodyName));

            var ny9t = bodies[1];
            Assert.Equal(16, ny9t.MaxTouchKeyNumber);
            Assert.True(ny9t.Enabled && ny9t.IsSupportGroup && ny9t.IsSupportAntiInterference);
            Assert.Equal(4, ny9t.MaxEnlargeTimes);
            Assert.Equal("x1/x2/x4", ny9t.EnlargeOptions);

            Assert.True(bodies[3].AutoGenerationGui);
            Assert.Equal(@"data\DemoCodes\NY8TE64A", bodies[3].DemoCodePath);
            Assert.Null(bodies[0].DemoCodePath);
        }
    }
}
