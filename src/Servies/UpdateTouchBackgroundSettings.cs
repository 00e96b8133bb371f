/*
 * Holds two counts and two ratios set once in the constructor; avgTimes, curRatio and prevRatio
 * map to AverageTimes, CurrentRatio and PreviousRatio.
 */
namespace QTouch.Servies {
    public class UpdateTouchBackgroundSettings {
        public UpdateTouchBackgroundSettings(int avgTimes, int updateTimes, double curRatio, double prevRatio) {
            AverageTimes = avgTimes;
            UpdateTimes = updateTimes;
            CurrentRatio = curRatio;
            PreviousRatio = prevRatio;
        }
        public int AverageTimes { get; private set; }
        public int UpdateTimes { get; private set; }
        public double CurrentRatio { get; private set; }
        public double PreviousRatio { get; private set; }
    }
}
