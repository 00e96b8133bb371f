// Replacement for the maker's project file library (Nyquest.QFile): writers and readers of
// .t9x and .t8x / .tnx files in this replacement's own binary format (a tag, then the fields in order).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Nyquest.QFile
{
    /// <summary>
    /// 寫入專案檔
    /// </summary>
    public abstract class QFileWriter
    {
        protected readonly BinaryWriter _writer;

        protected QFileWriter(Stream stream)
        {
            _writer = new BinaryWriter(stream, Encoding.UTF8, true);
        }

        public void Close()
        {
            _writer.Close();
        }
    }

    public class T9xFileWriter : QFileWriter
    {
        public T9xFileWriter(Stream stream, byte[] tableData, byte[] evData, byte[] shiftData, T9xGuiInfo info)
            : base(stream)
        {
            _writer.Write(T9xFileReader.Tag);
            _writer.Write(info.BodyName ?? string.Empty);
            _writer.Write(info.TouchKeyNumber);
            _writer.Write((int)info.ScanMode);
            _writer.Write(info.CountDownNumber);
            _writer.Write(info.ScanTimes);
            _writer.Write(info.AverageCapacitance);
            _writer.Write(info.IsTpNoScanEnable);
            _writer.Write(info.IsBigCMode);
            _writer.Write(info.IsGroupBigCMode);
            _writer.Write(info.IsManualEditBackground);
            _writer.Write(info.EnlargeEnable);
            var manualEdit = info.IsManualEditDiffCount ?? new bool[0];
            _writer.Write(manualEdit.Length);
            foreach (var edited in manualEdit)
            {
                _writer.Write(edited);
            }

            _writer.Write(info.KeyInfoList.Count);
            foreach (var key in info.KeyInfoList)
            {
                _writer.Write(key.Background);
                _writer.Write(key.TouchValue);
                _writer.Write(key.Threshold);
                _writer.Write(key.TypicalSensitivity);
                _writer.Write(key.Tolerance);
                _writer.Write((int)key.EnlargeMode);
            }

            _writer.Write(info.GroupInfoList.Count);
            foreach (var group in info.GroupInfoList)
            {
                _writer.Write(group.Background);
                _writer.Write(group.TouchValue);
                _writer.Write(group.IsEnlargeMode);
            }

            _writer.Write(info.InKeyValue);
            _writer.Write((int)info.AutoCalibrationTime);
            _writer.Write((int)info.OutputType);
            _writer.Write((int)info.OutputActiveType);
            _writer.Write((int)info.LvrVoltage);
            _writer.Write(info.IsEasyMode);
            _writer.Write(info.EasyModeDiffCntLevel);
            _writer.Write(info.EasyModeDiffCntValue);
            foreach (var data in new[] { tableData, evData, shiftData })
            {
                _writer.Write(data.Length);
                _writer.Write(data);
            }
        }
    }

    public class T9xFileReader
    {
        internal const string Tag = "QTouch T9X 1";

        public T9xFileReader(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                if (reader.ReadString() != Tag)
                {
                    throw new InvalidDataException("The file is not a .t9x file.");
                }

                var info = new T9xGuiInfo
                {
                    BodyName = reader.ReadString(),
                    TouchKeyNumber = reader.ReadInt32(),
                    ScanMode = (ScanMode)reader.ReadInt32(),
                    CountDownNumber = reader.ReadInt32(),
                    ScanTimes = reader.ReadInt32(),
                    AverageCapacitance = reader.ReadDouble(),
                    IsTpNoScanEnable = reader.ReadBoolean(),
                    IsBigCMode = reader.ReadBoolean(),
                    IsGroupBigCMode = reader.ReadBoolean(),
                    IsManualEditBackground = reader.ReadBoolean(),
                    EnlargeEnable = reader.ReadBoolean(),
                    IsManualEditDiffCount = new bool[reader.ReadInt32()]
                };
                for (var i = 0; i < info.IsManualEditDiffCount.Length; i++)
                {
                    info.IsManualEditDiffCount[i] = reader.ReadBoolean();
                }

                info.KeyInfoList = new List<KeyInfo>();
                for (var i = reader.ReadInt32(); i > 0; i--)
                {
                    info.KeyInfoList.Add(new KeyInfo
                    {
                        Background = reader.ReadInt32(),
                        TouchValue = reader.ReadInt32(),
                        Threshold = reader.ReadInt32(),
                        TypicalSensitivity = reader.ReadInt32(),
                        Tolerance = reader.ReadDouble(),
                        EnlargeMode = (TouchKeyScanTimeFactor)reader.ReadInt32()
                    });
                }

                info.GroupInfoList = new List<GroupInfo>();
                for (var i = reader.ReadInt32(); i > 0; i--)
                {
                    info.GroupInfoList.Add(new GroupInfo
                    {
                        Background = reader.ReadInt32(),
                        TouchValue = reader.ReadInt32(),
                        IsEnlargeMode = reader.ReadBoolean()
                    });
                }

                info.InKeyValue = reader.ReadInt32();
                info.AutoCalibrationTime = (AutoCalibrationTime)reader.ReadInt32();
                info.OutputType = (OutputType)reader.ReadInt32();
                info.OutputActiveType = (OutputActiveType)reader.ReadInt32();
                info.LvrVoltage = (LvrVoltage)reader.ReadInt32();
                info.IsEasyMode = reader.ReadBoolean();
                info.EasyModeDiffCntLevel = reader.ReadInt32();
                info.EasyModeDiffCntValue = reader.ReadInt32();
                GuiInfo = info;
                TableData = reader.ReadBytes(reader.ReadInt32());
            }
        }

        public T9xGuiInfo GuiInfo { get; private set; }

        public byte[] TableData { get; private set; }
    }

    public class T8xFileWriter : QFileWriter
    {
        public T8xFileWriter(Stream stream, T8xGuiInfo info)
            : base(stream)
        {
            _writer.Write(T8xFileReader.Tag);
            _writer.Write(info.BodyName ?? string.Empty);
            _writer.Write(info.DemoCode ?? string.Empty);
            foreach (var list in new[] { info.OptionList, info.IoOptionList })
            {
                _writer.Write(list.Count);
                foreach (var option in list)
                {
                    _writer.Write(option.Item1);
                    _writer.Write(option.Item2);
                }
            }
        }
    }

    public class T8xFileReader
    {
        internal const string Tag = "QTouch T8X 1";

        public T8xFileReader(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                if (reader.ReadString() != Tag)
                {
                    throw new InvalidDataException("The file is not a .t8x / .tnx file.");
                }

                GuiInfo = new T8xGuiInfo { BodyName = reader.ReadString(), DemoCode = reader.ReadString() };
                foreach (var list in new[] { GuiInfo.OptionList, GuiInfo.IoOptionList })
                {
                    for (var i = reader.ReadInt32(); i > 0; i--)
                    {
                        list.Add(new Tuple<string, int>(reader.ReadString(), reader.ReadInt32()));
                    }
                }
            }
        }

        public T8xGuiInfo GuiInfo { get; private set; }
    }
}
