using Nyquest.Chips.Module;

namespace QTouch.Model
{
    /// <summary>
    /// 晶片的一支腳位: Port 與其編號
    /// </summary>
    public class PinModel
    {
        public EPort Port { get; set; }

        public int Feet { get; set; }
    }
}
