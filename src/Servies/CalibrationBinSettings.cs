/*
 * Holds a calibration binary path and a break address, both fixed at construction.
 */
namespace QTouch.Servies {
    public class CalibrationBinSettings {
        public CalibrationBinSettings(string path, int breakAddress) {
            Path = path;
            BreakAddress = breakAddress;
        }

        public string Path { get; private set; }
        public int BreakAddress { get; private set; }
    }
}
