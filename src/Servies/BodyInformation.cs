/*
 * Plain settable description of one IC body: its name, key limit, enlarge, group and
 * anti-interference support, whether its GUI is generated, and where its demo code lives.
 */
namespace QTouch.Servies {
    public class BodyInformation {
        #region Public Properties

        public string BodyName { get; set; }
        public string EnlargeOptions { get; set; }
        public int MaxTouchKeyNumber { get; set; }
        public int MaxEnlargeTimes { get; set; }
        public bool IsSupportEnlargeOption { get; set; }
        public bool IsSupportGroupEnlarge { get; set; }
        public bool IsSupportAntiInterference { get; set; }
        public bool IsSupportGroup { get; set; }
        public bool Enabled { get; set; }
        public bool AutoGenerationGui { get; set; }
        public string DemoCodePath { get; set; }

        #endregion
    }
}
