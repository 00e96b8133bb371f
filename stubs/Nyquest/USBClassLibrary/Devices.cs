// Stand-in for the maker's USB device library (Nyquest.USBClassLibrary).
// No ICE, Q-Link or programmer is attached here: every device reports that it does not exist,
// and every call answers with a failed result, as the real library does with no device plugged in.
using System;
using System.Windows;

namespace Nyquest.USBClassLibrary
{
    /// <summary>
    /// 裝置狀態
    /// </summary>
    public enum DeviceStatus
    {
        Unknow,
        Connected,
        Disconnected,
        DataReceived,
        Done,
        SpioModeEnabledEmulatorRun
    }

    /// <summary>
    /// 裝置類型, NY9TS02A 經由 ICE 下載, NY8TM52I (NY8TM52D 與 demo code body) 經由 Q-Link 下載
    /// </summary>
    public enum DeviceType
    {
        Nyquest,
        NyquestQLink,
        NxProg,
        NY9TS02A = Nyquest,
        NY8TM52I = NyquestQLink
    }

    public enum MessageCode
    {
        Success,
        USBDeviceNotFount,
        NotSupportQlinkEv,
        Fail
    }

    public enum ChipRevision
    {
        Unknown,
        A
    }

    public enum SPIFlashActionType
    {
        Read,
        Write
    }

    public class Ev
    {
        public ChipRevision Revision { get; set; }
    }

    public class WritingTimeAction
    {
    }

    public delegate void DeviceStatusChangedHandler(IDevice device, DeviceStatus newStatus);

    public interface IDeviceResult
    {
        bool Success { get; }

        string Messages { get; }

        MessageCode ErrorCode { get; }
    }

    public class DeviceResult : IDeviceResult
    {
        public DeviceResult(MessageCode code, string message, bool success)
        {
            ErrorCode = code;
            Success = success;
            Messages = code == MessageCode.USBDeviceNotFount ? "USB device " + message + " is not found." : message;
        }

        public bool Success { get; private set; }

        public string Messages { get; private set; }

        public MessageCode ErrorCode { get; private set; }
    }

    public interface IDevice
    {
        event DeviceStatusChangedHandler StatusChanged;
    }

    public interface IEmulator
    {
        DeviceStatus Status { get; }

        bool DeviceExist { get; }

        IDeviceResult Run();

        IDeviceResult Pause();

        IDeviceResult Reset();

        bool AddBreakPoint(int address);

        bool GetRegister(out int[] data, out int baseAddress);

        bool WriteBus(int address, int value);
    }

    /// <summary>
    /// 沒有連接的裝置: 每個動作都回覆找不到裝置
    /// </summary>
    public abstract class AbsentDevice : IDevice, IEmulator
    {
#pragma warning disable 67 // no device, so no status ever changes
        public event DeviceStatusChangedHandler StatusChanged;
#pragma warning restore 67

        public DeviceStatus Status
        {
            get { return DeviceStatus.Unknow; }
        }

        public bool DeviceExist
        {
            get { return false; }
        }

        public IDeviceResult Run()
        {
            return NotFound();
        }

        public IDeviceResult Pause()
        {
            return NotFound();
        }

        public IDeviceResult Reset()
        {
            return NotFound();
        }

        public IDeviceResult Download(string fileName)
        {
            return NotFound();
        }

        public bool AddBreakPoint(int address)
        {
            return false;
        }

        public bool GetRegister(out int[] data, out int baseAddress)
        {
            data = null;
            baseAddress = 0;
            return false;
        }

        public bool WriteBus(int address, int value)
        {
            return false;
        }

        protected IDeviceResult NotFound()
        {
            return new DeviceResult(MessageCode.USBDeviceNotFount, GetType().Name, false);
        }
    }

    public class ICEDevice2 : AbsentDevice
    {
        public ICEDevice2(bool autoConnect)
        {
        }

        public Ev GetCOB()
        {
            return null;
        }

        public bool ReadSensorCount(out byte[] data, byte keyNumber)
        {
            data = null;
            return false;
        }
    }

    public class QLinkOCDDevice_VerB : AbsentDevice
    {
        public QLinkOCDDevice_VerB(WritingTimeAction writingTimeAction)
        {
        }

        public IDeviceResult GetEvType(out Ev ev)
        {
            ev = null;
            return NotFound();
        }
    }

    public class NxProgrammer : AbsentDevice
    {
        public NxProgrammer(WritingTimeAction writingTimeAction, bool autoConnect)
        {
        }

        public IDeviceResult Execute(SPIFlashActionType action, string fileName, Window owner)
        {
            return NotFound();
        }
    }
}
