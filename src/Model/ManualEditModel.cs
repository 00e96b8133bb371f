/*
 * Holds one key's name and four threshold values as text for a manual-edit row. Each setter stores
 * its value and raises PropertyChanged with its own name so bindings refresh. It inherits the
 * enlarge command but adds no reaction to it.
 */
namespace QTouch.Model
{
    /// <summary>
    /// 手動編輯一個按鍵的四組 Threshold (十六進位字串)
    /// </summary>
    public class ManualEditModel : EnlargeModelBase
    {
        private string _key;
        private string _sen0Data;
        private string _sen1Data;
        private string _sen2Data;
        private string _sen3Data;

        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        public string Sen0Data
        {
            get { return _sen0Data; }
            set
            {
                // No format or equality check is made here; any string, including null, is stored
                // and announced.
                _sen0Data = value;
                OnPropertyChanged("Sen0Data");
            }
        }

        public string Sen1Data
        {
            get { return _sen1Data; }
            set
            {
                _sen1Data = value;
                OnPropertyChanged("Sen1Data");
            }
        }

        public string Sen2Data
        {
            get { return _sen2Data; }
            set
            {
                _sen2Data = value;
                OnPropertyChanged("Sen2Data");
            }
        }

        public string Sen3Data
        {
            get { return _sen3Data; }
            set
            {
                _sen3Data = value;
                OnPropertyChanged("Sen3Data");
            }
        }
    }
}
