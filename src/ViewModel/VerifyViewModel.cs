/*
 * Builds and updates the per-key VerifyModel rows of a verification screen from a
 * CalibrationToSimulateDataBridge. Initialize picks one of two layouts. With no bridge, or an
 * empty KeyNameList, it makes a fixed set of 16 rows and enables them through CurrentKeyNumber.
 * Otherwise it makes one row per key from the bridge's lists and routes each row's threshold and
 * extra-cap changes to ThresholdValueChanged and ExtraCapValueChanged. OnDataSourceUpdate then
 * turns raw readings into a delta, a percentage of the threshold and a status text.
 * UpdateDataBridge rebuilds all rows.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using QTouch.Command;
using QTouch.enums;
using QTouch.Model;

namespace QTouch.ViewModel
{
    public class VerifyViewModel : ViewModelBase
    {
        /// <summary>
        /// Row count of the fixed layout: four ports with four pins each.
        /// </summary>
        private const int MaxKeyNumber = 16;

        public ObservableCollection<VerifyModel> VerifyModels { get; } = new ObservableCollection<VerifyModel>();

        private int _currentKeyNumber;
        private bool _isAutoGenerationGuiBody;
        private bool _isNX1Body;

        private readonly string[] _portNameMapping = {"A","B","C","D"};

        private const string KeyPressingString = "Key Pressing";
        private const string KeyPressedString = "Key Pressed";


        public VerifyViewModel(CalibrationToSimulateDataBridge dataBridge = null)
        {
            Initialize(dataBridge);
        }

        public Action<string, int> ThresholdValueChanged { get; set; }

        public Action<string, int> ExtraCapValueChanged { get; set; }

        public int CurrentKeyNumber
        {
            get
            {
                return _currentKeyNumber;
            }
            // Only the fixed layout reacts: rows before the value are enabled and the rest
            // disabled, so the value must be between 0 and 16 or the indexer throws.
            set
            {
                _currentKeyNumber = value;
                if (!_isAutoGenerationGuiBody)
                {
                    for (var i = 0; i < _currentKeyNumber; i++)
                    {
                        VerifyModels[i].IsEnable = true;
                    }
                    for (var i = _currentKeyNumber; i < MaxKeyNumber; i++)
                    {
                        VerifyModels[i].IsEnable = false;
                    }
                }
            }
        }

        /// <summary>
        /// index must name an existing row. A nonzero backgroundValue replaces the stored no-touch
        /// baseline. NX1 computes reading minus baseline, and only for calls without a background
        /// value; other modes compute baseline minus reading. With baseline 500, reading 440 and
        /// threshold 50, the delta is 60 and the percentage 120, so the row shows "Key Pressed"
        /// with opacity 0. A reading of 480 gives 40 percent and "Key Pressing".
        /// </summary>
        public void OnDataSourceUpdate(int index, int currentValue ,int backgroundValue=0)
        {
            if (backgroundValue != 0)
            {
                VerifyModels[index].NoTouchValue = backgroundValue;
            }

            if (backgroundValue == 0 && currentValue == 0)
            {
                VerifyModels[index].CurrentValue = 0;
            }
            else if (_isNX1Body)
            {
                if (backgroundValue == 0)
                VerifyModels[index].CurrentValue = currentValue - VerifyModels[index].NoTouchValue;
            }
            else
            {
                VerifyModels[index].CurrentValue= VerifyModels[index].NoTouchValue - currentValue;
            }

            // A zero threshold would divide by zero, so such rows keep their previous percentage
            // and status.
            if (VerifyModels[index].ThresholdValue == 0)
            {
                return;
            }
            if (VerifyModels[index].CurrentValue < 0)
            {
                VerifyModels[index].CurrentValue *= -1;
            }
            VerifyModels[index].TouchPercentage = VerifyModels[index].CurrentValue*100/VerifyModels[index].ThresholdValue;

            if (VerifyModels[index].TouchPercentage > 100)
            {
                VerifyModels[index].KeyStatusString = KeyPressedString;
                VerifyModels[index].Opacity = 0;
            }
            else if (VerifyModels[index].TouchPercentage > 20)
            {
                VerifyModels[index].KeyStatusString = KeyPressingString;
                VerifyModels[index].Opacity = 1;
            }
            else
            {
                VerifyModels[index].KeyStatusString = string.Empty;
                VerifyModels[index].Opacity = 1;
            }
        }

        public void UpdateDataBridge(CalibrationToSimulateDataBridge dataBridge)
        {
            Initialize(dataBridge);
        }


        /// <summary>
        /// Not reapplied to rows that UpdateDataBridge builds later.
        /// </summary>
        public void ChangeExtraCapSetStatus(bool canSet)
        {
            foreach (var model in VerifyModels)
            {
                model.IsExtraCapCanSet = canSet;
            }
        }

        protected void Initialize(CalibrationToSimulateDataBridge dataBridge)
        {
            VerifyModels.Clear();
            _isNX1Body = dataBridge != null &&
                         (dataBridge.UiDisplayMode == UiDiplayMode.Nx1EF ||
                          dataBridge.UiDisplayMode == UiDiplayMode.Nx1);
            _isAutoGenerationGuiBody = false;
            // Fixed layout: bridge values fill only the rows below KeyNumber, and the other rows
            // stay at zero.
            if (dataBridge == null || dataBridge.KeyNameList.Count == 0)
            {
                for (var i = 0; i < MaxKeyNumber; i++)
                {
                    var model = new VerifyModel();
                    if (dataBridge != null && i < dataBridge.KeyNumber)
                    {
                        model.NoTouchValue = dataBridge.NoTouchData[i];
                        model.ThresholdValue = dataBridge.ThresholdData[i];
                        model.ThresholdMax = 256;
                        model.ThresholdMin = 0;
                        if (i < dataBridge.ExtraCapData.Count)
                        {
                            model.ExtraCapValue = dataBridge.ExtraCapData[i];
                        }
                        else
                        {
                            model.ExtraCapValue = 0;
                        }
                    }
                    else
                    {
                        model.NoTouchValue = 0;
                        model.ThresholdValue = 0;
                        model.ExtraCapValue = 0;
                    }

                    model.CurrentValue = 0;

                    // Port names use the port letter and pin, so i = 5 gives "PB1"; NY9TS mode
                    // numbers the rows TP1 onward instead.
                    model.KeyName = dataBridge != null && dataBridge.UiDisplayMode == UiDiplayMode.NY9TS
                        ? string.Format("TP{0}", i + 1)
                        : string.Format("P{0}{1}", _portNameMapping[i / 4], i % 4);

                    model.IsEnable = true;

                    VerifyModels.Add(model);
                }

                // Without a bridge, all 16 rows stay enabled; with one, KeyNumber must not exceed
                // 16 because the setter indexes that many rows.
                CurrentKeyNumber = dataBridge?.KeyNumber ?? MaxKeyNumber;
                return;
            }

            // Each per-key list in the bridge must hold at least KeyNumber entries. Only rows from
            // this layout are wired to ThresholdChanged and ExtraCapChanged.
            _isAutoGenerationGuiBody = true;
            for (var i = 0; i < dataBridge.KeyNumber; i++)
            {
                var model = new VerifyModel
                {
                    KeyName = dataBridge.KeyNameList[i],
                    ThresholdValue = dataBridge.ThresholdData[i],
                    ThresholdMax = dataBridge.ThresholdMaxData[i],
                    ThresholdMin = dataBridge.ThresholdMinData[i],
                    ExtraCapValue = dataBridge.ExtraCapData[i],
                    ExtraCapMax = dataBridge.ExtraCapMaxData[i],
                    ExtraCapMin = dataBridge.ExtraCapMinData[i],
                    IsEnable = dataBridge.EnableStatus[i],
                    NoTouchValue = 0,
                    CurrentValue = 0,
                    Opacity = 0.3,
                    ThresholdValueChanged = ThresholdChanged,
                    ExtraCapValueChanged = ExtraCapChanged
                };
                if (dataBridge.UiDisplayMode == UiDiplayMode.Nx1EF || dataBridge.UiDisplayMode == UiDiplayMode.Nx1)
                {
                    model.ExtraCapVisibility = Visibility.Collapsed;
                }
                VerifyModels.Add(model);
            }
        }

        /// <summary>
        /// Rows hold this method rather than the handler itself, so a handler assigned after the
        /// rows were built still receives changes. A null handler is skipped.
        /// </summary>
        protected void ThresholdChanged(string keyName, int value)
        {
            ThresholdValueChanged?.Invoke(keyName, value);
        }

        protected void ExtraCapChanged(string keyName, int value)
        {
            ExtraCapValueChanged?.Invoke(keyName, value);
        }
    }
}
