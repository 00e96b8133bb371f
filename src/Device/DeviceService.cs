/*
 * Keeps one static handle to each of three hardware devices and sends every operation to whichever
 * one _currentDeviceType selects. Public calls first check that the selected device exists, then
 * make the device call under AccessLock so only one request reaches the hardware at a time. Status
 * callbacks from all three devices pass through OnDeviceStatusChanged, which drops repeats, raises
 * DeviceStatusChanged and then calls OnDeviceConnectChanged; that raises DeviceConnectChanged only
 * when the selected device's presence flips. Reset arms _isReset so that the next Unknow status is
 * swallowed instead of reported. GetRefCountData and GetRamData decode fixed slices of the
 * register buffer that GetDeviceRegisterData reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nyquest.USBClassLibrary;
using Nyquest.Core;
using QTouch.Servies;
using System.Windows;
using Nyquest.Windows;

namespace QTouch.Device
{
    public static class DeviceService
    {
        /// <summary>
        /// 連線狀態改變事件
        /// </summary>
        public static event EventHandler DeviceConnectChanged;
        /// <summary>
        /// 設備狀態(Iddle、Run...)改變事件
        /// </summary>
        public static event EventHandler<StatusChangedEventArgs> DeviceStatusChanged;
        /// <summary>
        /// 裝置下下載FW ,是否為新EV
        /// </summary>
        public static bool IsNewEv {get;set;}
        /// <summary>
        /// Link USB設備
        /// </summary>
        private static readonly ICEDevice2 Ice;

        /// <summary>
        /// Same instance as the NyquestQLink entry in _supportDeviceList; Download and GetEv also
        /// call it directly for the QLink-only EV type query and download.
        /// </summary>
        private static readonly QLinkOCDDevice_VerB QLink;

        /// <summary>
        /// Same instance as the NxProg entry; Download calls it directly to write a file with the
        /// SPI flash Write action.
        /// </summary>
        private static readonly NxProgrammer NxProgrammer;

        /// <summary>
        /// Key into _supportDeviceList for every delegated call; it is set only by the static
        /// constructor and ChangeCurrentDevice.
        /// </summary>
        private static DeviceType _currentDeviceType;

        /// <summary>
        /// Filled once in the static constructor with exactly three devices, so ChangeCurrentDevice
        /// rejects any other DeviceType.
        /// </summary>
        private static Dictionary<DeviceType, IEmulator> _supportDeviceList = new Dictionary<DeviceType, IEmulator>();

        /// <summary>
        /// Last seen presence of the selected device; OnDeviceConnectChanged raises its event only
        /// when the live value differs from this.
        /// </summary>
        private static bool _prevDeviceConnectionStatus;

        /// <summary>
        /// Shared by all three devices, so a status equal to the last one from any device is
        /// dropped; starting at this value means a first report of this same status is dropped too.
        /// </summary>
        private static DeviceStatus _prevDeviceStatus = DeviceStatus.SpioModeEnabledEmulatorRun;

        /// <summary>
        /// Serializes hardware calls and event raising; handlers of both events run while it is
        /// held.
        /// </summary>
        private static readonly object AccessLock = new object();

        /// <summary>
        /// NY8B063D最大key數量
        /// </summary>
        private const int MaxKeyNumber = 16;

        /// <summary>
        /// NY8B063D最大群組數量
        /// </summary>
        private const int MaxGroupNumber = 4;

        #region RefCount暫存器位置
        /// <summary>
        /// RefCount Low Base Address
        /// </summary>
        private const int RefCountLowBaseAddress = 64;
        /// <summary>
        /// RefCount Middle Base Address
        /// </summary>
        private const int RefCountMidBaseAddress = 80;
        /// <summary>
        /// RefCount High Base Address
        /// </summary>
        private const int RefCountHighBaseAddress = 96;
        /// <summary>
        /// RefCount Group Base Address
        /// </summary>
        private const int RefCountGroupBaseAddress = 112;
        /// <summary>
        /// 部分Group Count值會放在Key區塊，因此要額外讀取該區域
        /// </summary>
        private const int RefCountInKeyBaseAddress = 124;
        #endregion

        /// <summary>
        /// 是否為Reset
        /// </summary>
        static bool _isReset = false;

        /// <summary>
        /// 靜態建構子
        /// 初始化設備相關內容
        /// </summary>
        static DeviceService()
        {
            Ice = new ICEDevice2(true);
            QLink = new QLinkOCDDevice_VerB(new WritingTimeAction());
            NxProgrammer = new NxProgrammer(new WritingTimeAction(), true);
            _supportDeviceList.Add(DeviceType.Nyquest, Ice);
            _supportDeviceList.Add(DeviceType.NyquestQLink, QLink);
            _supportDeviceList.Add(DeviceType.NxProg, NxProgrammer);
            // The first device found present, checked in the order ICE, QLink, NxProgrammer,
            // becomes current.
            if (Ice.DeviceExist)
            {
                _prevDeviceConnectionStatus = Ice.DeviceExist;
                _currentDeviceType = DeviceType.Nyquest;
            }
            else if (QLink.DeviceExist)
            {
                _prevDeviceConnectionStatus = QLink.DeviceExist;
                _currentDeviceType = DeviceType.NyquestQLink;
            }
            else if (NxProgrammer.DeviceExist)
            {
                _prevDeviceConnectionStatus = NxProgrammer.DeviceExist;
                _currentDeviceType = DeviceType.NxProg;
            }
            else
            {
                // None found: fall back to the ICE and take its presence, read again here, as the
                // starting connection state.
                _prevDeviceConnectionStatus = Ice.DeviceExist;
                _currentDeviceType = DeviceType.Nyquest;
            }

            //註冊事件
            Ice.StatusChanged += OnDeviceStatusChanged;
            QLink.StatusChanged += OnDeviceStatusChanged;
            NxProgrammer.StatusChanged += OnDeviceStatusChanged;
        }

        /// <summary>
        /// 切換設備
        /// </summary>
        /// <param name="type">設備類型</param>
        public static bool ChangeCurrentDevice(DeviceType type)
        {
            if(_supportDeviceList.ContainsKey(type))
            {
                _currentDeviceType = type;
                // Replays the new device's current status through the status handler so listeners
                // hear of the switch; it is still dropped if it equals the last status seen.
                OnDeviceStatusChanged(_supportDeviceList[_currentDeviceType] as IDevice, _supportDeviceList[_currentDeviceType].Status);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 裝置是否存在
        /// </summary>
        /// <returns></returns>
        public static bool DeviceExist()
        {
            // Reports the presence of the selected device only; another connected device does not
            // count.
            return _supportDeviceList[_currentDeviceType].DeviceExist;
        }

        /// <summary>
        /// 設備名稱
        /// </summary>
        /// <returns></returns>
        public static string DeviceName()
        {
            // Returns the enum member name, which Download puts into its not-found result.
            return _currentDeviceType.ToString();
        }

        /// <summary>
        /// 下載
        /// </summary>
        /// <param name="filename">檔案名稱</param>
        /// <returns></returns>
        public static IDeviceResult Download(string filename)
        {
            if(!DeviceExist())
            {
                return new DeviceResult(MessageCode.USBDeviceNotFount, DeviceName(), false);
            }

            //執行reset為了不破壞DB，下載之前必須先停止執行。
            if (_currentDeviceType == DeviceType.Nyquest)
            {
                Reset(true);
            }

            IDeviceResult result;

            lock (AccessLock)
            {
                // Up to three attempts: the loop ends on the first successful result or after the
                // third failure, and the last result is returned either way.
                int errCounter = 0;
                do 
                {
                    // Each QLink attempt first queries the EV type; an unsupported EV aborts at
                    // once with that result, and only a successful query leads to the
                    // external-power warning.
                    if (_currentDeviceType == DeviceType.NyquestQLink)
                    {
                        Ev type;
                        result = QLink.GetEvType(out type);
                        if (result.ErrorCode == MessageCode.NotSupportQlinkEv)
                            return result;

                        if (result.Success)
                        {
                            {
                                bool dontShowMessage = false;
                                try {
                                    // Reads the day on which the user last chose to hide the
                                    // warning; a missing value or any registry error leaves
                                    // dontShowMessage false, so the warning shows.
                                    string today = ((string)Registry.GetValue(RegistryLocation.CurrentUser, @"Software\Nyquest\Q-Touch", "DontShowQLinkExtPowerRangeWarningAt")).Trim();
                                    var now = DateTime.Now;
                                    // Year/month/day with no zero padding, e.g. day 5 of month 3
                                    // gives year/3/5; the stored text must match this exactly,
                                    // after trimming, to suppress the dialog.
                                    string nowString = string.Format("{0}/{1}/{2}", now.Year, now.Month, now.Day);
                                    dontShowMessage = (string.Compare(today, nowString) == 0);
                                } catch {}

                                if (!dontShowMessage)
                                {
                                    // The dialog runs while AccessLock is held, so other
                                    // DeviceService calls wait until it is dismissed.
                                    MessageService.ShowWarningMessageWithDateOption ("To ensure correct behavior, IC must be supplied by external power 4V~5V.", out dontShowMessage);
                                }
                                // Writes today back whenever suppression is in effect, whether it
                                // came from the registry or from the dialog's option, so later
                                // attempts and downloads that day skip the warning.
                                if (dontShowMessage) {
                                    var now = DateTime.Now;
                                    string nowString = string.Format ("{0}/{1}/{2}", now.Year, now.Month, now.Day);
                                    Registry.SetValue (RegistryLocation.CurrentUser, @"Software\Nyquest\Q-Touch", "DontShowQLinkExtPowerRangeWarningAt", nowString);
                                }
                            }
                        }

                        result = QLink.Download(filename);
                    }
                    else if (_currentDeviceType == DeviceType.NxProg)
                    {
                        result = NxProgrammer.Execute(SPIFlashActionType.Write, filename, Application.Current.MainWindow);
                    }
                    else
                    {
                        // Every type other than QLink and NxProg downloads through the ICE.
                        result = Ice.Download(filename);
                    }

                    errCounter += 1;
                    if (errCounter == 3)
                        break;
                } while (!result.Success);
            }

            return result;
        }

        /// <summary>
        /// 從Reset狀態執行
        /// </summary>
        /// <returns>執行是否成功</returns>
        public static bool Run()
        {
            // Run, Pause, Reset and AddBreakpoint share one pattern: return false when the
            // selected device is absent, otherwise call it under AccessLock and report its
            // success.
            if (!DeviceExist())
            {
                return false;
            }

            IDeviceResult result;

            lock (AccessLock)
            {
                result = _supportDeviceList[_currentDeviceType].Run();
            }

            return result.Success;
        }

        /// <summary>
        /// 暫停
        /// </summary>
        /// <returns></returns>
        public static bool Pause()
        {
            if(!DeviceExist())
            {
                return false;
            }

            IDeviceResult result;

            lock (AccessLock)
            {
                result = _supportDeviceList[_currentDeviceType].Pause();
            }

            return result.Success;
        }

        /// <summary>
        /// 停止
        /// </summary>
        /// <returns></returns>
        public static bool Reset(bool risingFlag = true)
        {
            if(!DeviceExist())
            {
                return false;
            }

            IDeviceResult result;

            lock (AccessLock)
            {
                result = _supportDeviceList[_currentDeviceType].Reset();
                // Set even when the reset fails; true makes OnDeviceStatusChanged ignore the next
                // Unknow status once, and false clears a pending arm.
                _isReset = risingFlag;
            }
            

            return result.Success;
        }

        /// <summary>
        /// 設置斷點
        /// </summary>
        /// <param name="bkPosition">中斷位置</param>
        /// <returns></returns>
        public static bool AddBreakpoint(int bkPosition)
        {
            if(!DeviceExist())
            {
                return false;
            }

            bool success;

            lock (AccessLock)
            {
                success = _supportDeviceList[_currentDeviceType].AddBreakPoint(bkPosition);
            }

            return success;
        }

        /// <summary>
        /// 針對Verification裝置數據資料動作
        /// </summary>
        /// <param name="regData">取得的Register資料</param>
        /// <returns>成功是否成功讀取</returns>
        public static bool GetDeviceRegisterData(out int[] regData)
        {
            regData = null;
            if(!DeviceExist())
            {
                return false;
            }

            bool success;
            lock (AccessLock)
            {
                int baseAddress;
                // The base address the device reports is discarded; callers index the buffer with
                // fixed offsets.
                success = _supportDeviceList[_currentDeviceType].GetRegister(out regData, out baseAddress);
            }

            return success;
        }

        /// <summary>
        /// 取得Vadidation RefCount現在數值
        /// </summary>
        /// <param name="currentKeyNumber">現在按鍵數量</param>
        /// <param name="keyDatas">按鍵數值</param>
        /// <param name="groupDatas">群組數值</param>
        /// <remarks>
        /// 1.這種數據要多個CV，數值全為零使，視為沒取到數值
        /// 2.這裡過濾數字用IC的設定值
        /// </remarks>
        /// <returns>是否取得數值</returns>
        public static bool GetRefCountData(int currentKeyNumber, out int[] keyDatas, out int[] groupDatas)
        {
            // Both arrays are allocated before any check, so callers get zero-filled arrays even
            // when false is returned; index 16 holds a group count that is stored in the key area.
            keyDatas = new int[MaxKeyNumber + 1];
            groupDatas = new int[MaxGroupNumber];

            int[] registerData;
            if(!GetDeviceRegisterData(out registerData))
            {
                return false;
            }

            // Rejects a buffer shorter than RefCountInKeyBaseAddress + 2 entries before the
            // fixed-offset reads below.
            if((RefCountInKeyBaseAddress + 2) > registerData.Length)
            {
                return false;
            }

            for(int i = 0; i < MaxKeyNumber + 1; ++i)
            {
                if(i == MaxKeyNumber) //部分Group Count的值，存到Key區塊
                {
                    // The extra slot reads the three consecutive entries 124, 125 and 126 instead
                    // of three separate blocks.
                    keyDatas[i] = registerData[RefCountInKeyBaseAddress] + (registerData[RefCountInKeyBaseAddress + 1] << 4) + (registerData[RefCountInKeyBaseAddress + 2] << 8);
                }
                else
                {
                    // Each count joins three registers shifted by 0, 4 and 8 bits; key i reads
                    // entries 64+i, 80+i and 96+i, and low 3, mid 2, high 1 give 3 + 32 + 256 =
                    // 291.
                    keyDatas[i] = registerData[RefCountLowBaseAddress + i] + (registerData[RefCountMidBaseAddress + i] << 4) + (registerData[RefCountHighBaseAddress + i] << 8);
                }

                //防呆
                if(i < currentKeyNumber && keyDatas[i] == 0)
                {
                    // A zero count for any key below currentKeyNumber is taken as no data yet and
                    // fails the whole read; the extra slot is checked only when currentKeyNumber
                    // exceeds 16.
                    return false;
                }
            }

            for(int i = 0; i < MaxGroupNumber; ++i)
            {
                // Group i takes its three parts from entries 112+i, 116+i and 120+i, so the four
                // groups fill entries 112 to 123.
                groupDatas[i] = registerData[RefCountGroupBaseAddress + i] + (registerData[RefCountGroupBaseAddress + i + 4] << 4) + (registerData[RefCountGroupBaseAddress + i + 8] << 8);
            }

            return true;
        }

        /// <summary>
        /// 取得Validation時的RAM存值
        /// </summary>
        /// <returns>RAM存值</returns>
        public static int[] GetRamData()
        {
            int[] registerData;
            if(!GetDeviceRegisterData(out registerData))
            {
                return null;
            }

            int[] ramData = new int[384];
            // Copies entries 48 to 431; a buffer shorter than 432 entries makes Array.Copy throw.
            Array.Copy(registerData, 48, ramData, 0, 384);
            return ramData;
        }

        /// <summary>
        /// 取得EV發佈版本
        /// </summary>
        /// <returns>EV</returns>
        public static Ev GetEv()
        {
            if (!DeviceExist())
            {
                return null;
            }

            if (_currentDeviceType == DeviceType.NyquestQLink)
            {
                Ev result;
                if (QLink.GetEvType(out result).Success)
                {
                    return result;
                }
                return null;
            }

            // Every selected type other than QLink, NxProg included, is answered by the ICE.
            return Ice.GetCOB();
        }

        /// <summary>
        /// 讀取n個KEY的Sensor數值
        /// All key result(n from 1 ~ 16), if n = 0 return result of scaned keys.
        /// </summary>
        /// <param name="data">sensor數值</param>
        /// <param name="keyNumber"></param>
        /// <returns>成功是否明列</returns>
        public static bool ReadSensorCount(out byte[] data, byte keyNumber)
        {
            // Only the ICE supports this; other devices yield null data and false. Unlike the
            // other calls, there is no presence check and no lock here.
            if (_currentDeviceType != DeviceType.Nyquest)
            {
                data = null;
                return false;
            }
            return Ice.ReadSensorCount(out data, keyNumber);
        }

        /// <summary>
        /// 用STOP方式 寫資料到特定記憶區
        /// </summary>
        /// <param name="address">位置</param>
        /// <param name="value">值</param>
        /// <returns>是否成功</returns>
        public static bool WriteRegister(int address, int value)
        {
            if (!DeviceExist())
            {
                return false;
            }

            //For QLink External Sensor PWM Direction Calibration Mode
            if (_currentDeviceType == DeviceType.NyquestQLink)
            {
                // QLink takes a remapped address: add 48, then bits 4 to 9 minus one form the low
                // part and bits 0 to 3 move up to bits 8 to 11; e.g. address 20 gives 68, high 4,
                // low 4, so 3 | 1024 = 1027.
                int tmpAddress = address + 48;
                int highAddress = (tmpAddress & 1008) >> 4;
                int lowAddress = tmpAddress & 15;
                int newAddress = (highAddress - 1)| (lowAddress << 8);
                return _supportDeviceList[_currentDeviceType].WriteBus(newAddress, value);
                
            }
            // Other devices receive the address unchanged.
            return _supportDeviceList[_currentDeviceType].WriteBus(address, value);
        }
        
        /// <summary>
        /// 裝置狀態改變(Iddle Run...)
        /// </summary>
        /// <param name="device">device</param>
        /// <param name="newStatus">裝置新狀態</param>
        private static void OnDeviceStatusChanged(IDevice device, DeviceStatus newStatus)
        {
            if(_prevDeviceStatus == newStatus)
            {
                return;
            }

            // Swallows the first Unknow status after an armed Reset and disarms; _prevDeviceStatus
            // is left as it was, so a later Unknow is reported.
            if (_isReset && newStatus == DeviceStatus.Unknow)
            {
                _isReset = false;
                return;
            }

            //過濾非Nyquest EV3/Programmer EV4裝置
            ICEDevice2 ice = device as ICEDevice2;
            QLinkOCDDevice_VerB link = device as QLinkOCDDevice_VerB;
            NxProgrammer programmer = device as NxProgrammer;

            // Status reports from any other IDevice implementation are ignored.
            if (ice == null && link == null && programmer == null)
            {
                return;
            }

            lock (AccessLock)
            {
                _prevDeviceStatus = newStatus;
                if (DeviceStatusChanged != null)
                {
                    // Raised with a null sender; handlers get only the new status, not which
                    // device sent it.
                    DeviceStatusChanged(null, new StatusChangedEventArgs(newStatus));
                }

                // Each accepted status change also checks the selected device's presence again;
                // this is how connects and disconnects are detected.
                OnDeviceConnectChanged();
            }
        }

        /// <summary>
        /// UBS設備連線狀態改變事件
        /// </summary>
        private static void OnDeviceConnectChanged()
        {
            bool currentConnectStatus = _supportDeviceList[_currentDeviceType].DeviceExist;

            if (currentConnectStatus == _prevDeviceConnectionStatus)
            {
                return;
            }

            _prevDeviceConnectionStatus = _supportDeviceList[_currentDeviceType].DeviceExist;
            // IsNewEv is refreshed only while the ICE is selected and present; with QLink or
            // NxProg selected, or the ICE absent, it keeps its last value.
            if (_currentDeviceType != DeviceType.NyquestQLink && _currentDeviceType != DeviceType.NxProg)
            {
                //判斷設備是否為新EV
                if (Ice.DeviceExist)
                {
                    var ev = Ice.GetCOB();
                    if (ev != null)
                    {
                        // True only for chip revision A; a null COB clears it.
                        IsNewEv = (ev.Revision == ChipRevision.A);
                    }
                    else
                    {
                        IsNewEv = false;
                    }
                }
            }

            if (DeviceConnectChanged != null)
            {
                // Raised synchronously with a null sender on the thread that delivered the status
                // change, while AccessLock is held.
                DeviceConnectChanged(null, new EventArgs());
            }
        }
    }
}
