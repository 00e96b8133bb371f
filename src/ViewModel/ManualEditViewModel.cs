/*
 * Backs a manual threshold editor for touch-key chips. It loads the chip bodies, then rebuilds one
 * editable row per touch key, plus four group rows when the body supports groups and a final InKey
 * row, whenever the body or key count changes. Selecting a body refills the key-count list and
 * picks its largest value, which in turn regenerates the rows, so the body index must be set
 * before the key index is used. Save packs each row's four hex values into a 256-byte table,
 * writes it through T9xFileWriter and dumps it as text to a sibling _pal.dat file. Import fills
 * rows from comma-separated lines matched by key name.
 */
using Microsoft.Win32;
using Nyquest.Core;
using Nyquest.QFile;
using QTouch.Command;
using QTouch.Model;
using QTouch.Servies;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace QTouch.ViewModel
{
    public class ManualEditViewModel : ViewModelBase
    {
        /// <summary>
        /// -1 means no body is selected yet, so the constructor's first assignment differs and
        /// triggers InitializeByBody, unless the body list is empty and the new value is also -1.
        /// </summary>
        private int _selectedBodyIndex = -1;
        private string _selectedBody;
        /// <summary>
        /// Zero-based index into KeyNumberList; the key count used by CreateModels and Save is this
        /// value plus one.
        /// </summary>
        private int _selectedKeyNumberIndex;
        private bool _isSupportAntiInterference;
        private OptionSwitch _antiInterference;
        private OptionSwitch _bigC;

        /// <summary>
        /// Import data from a data file
        /// </summary>
        public ICommand ImportCommand { get; private set; }
        /// <summary>
        /// Save file as .Txx
        /// </summary>
        public ICommand SaveAsCommand { get; private set; }
        public ICommand ExitCommand { get; private set; }
        public Action CloseAction { get; set; }

        /// <summary>
        /// Parallel to IcBodyList: entry n holds the full settings for the body named at position
        /// n, so SelectedBodyIndex indexes both lists.
        /// </summary>
        private List<BodyInformation> IcBodyInfos = new List<BodyInformation>();
        public ObservableCollection<string> IcBodyList { get; } = new ObservableCollection<string>();
        public ObservableCollection<int> KeyNumberList { get; } = new ObservableCollection<int>();

        /// <summary>
        /// Row order is fixed and Save relies on it: touch keys first, then G0 to G3 when groups
        /// are supported, then InKey as the last row.
        /// </summary>
        public ObservableCollection<ManualEditModel> ManualEditModels { get; } = new ObservableCollection<ManualEditModel>();

        public int SelectedBodyIndex
        {
            get { return _selectedBodyIndex; }
            set
            {
                if (_selectedBodyIndex == value)
                    return;
                _selectedBodyIndex = value;
                OnPropertyChanged("SelectedBodyIndex");
                // The field is assigned before InitializeByBody runs because the key-count setter
                // it triggers reads _selectedBodyIndex to find the body.
                InitializeByBody(_selectedBodyIndex);
            }
        }
        public string SelectedBody
        {
            get { return _selectedBody; }
            set
            {
                if (_selectedBody == value)
                    return;
                _selectedBody = value;
                OnPropertyChanged("SelectedBody");
            }
        }

        public int SelectedKeyNumberIndex
        {
            get { return _selectedKeyNumberIndex; }
            set
            {
                if (_selectedKeyNumberIndex == value)
                    return;
                _selectedKeyNumberIndex = value;
                OnPropertyChanged("SelectedKeyNumberIndex");
                // Every change of key count discards all rows and builds fresh ones with default
                // values; for example, index 7 builds 8 key rows.
                var bodyInfo = IcBodyInfos[_selectedBodyIndex];
                CreateModels(_selectedKeyNumberIndex + 1, bodyInfo.IsSupportEnlargeOption, bodyInfo.MaxEnlargeTimes, bodyInfo.IsSupportGroup);
            }
        }

        public bool IsSupportAntiInterference
        {
            get { return _isSupportAntiInterference; }
            set
            {
                if (_isSupportAntiInterference == value)
                    return;
                _isSupportAntiInterference = value;
                OnPropertyChanged("IsSupportAntiInterference");
            }
        }

        public OptionSwitch AntiInterference    // T9X / T8X 's anti interference
        {
            get { return _antiInterference; }
            set
            {
                if (_antiInterference == value)
                    return;
                _antiInterference = value;
                OnPropertyChanged("AntiInterference");
            }
        }
        public OptionSwitch BigC
        {
            get { return _bigC; }
            set
            {
                if (_bigC == value)
                    return;
                _bigC = value;
                OnPropertyChanged("BigC");
            }
        }

        public ManualEditViewModel()
        {
            // ExitCommand is created before the body list is loaded, so closing works even when
            // loading fails.
            ExitCommand = new RelayCommand(() => CloseAction?.Invoke());
            // If the body list cannot be loaded, construction stops here and ImportCommand and
            // SaveAsCommand stay null.
            if (!IcBodyManager.GetIcBodyList())
                return;
            IcBodyInfos.Clear();
            IcBodyList.Clear();
            foreach (var info in IcBodyManager.BodyInfoList)
            {
                IcBodyInfos.Add(info);
                IcBodyList.Add(info.BodyName);
            }
            // Selects the last body, which cascades into filling the key counts and building the
            // rows.
            SelectedBodyIndex = IcBodyList.Count - 1;

            ImportCommand = new RelayCommand(Import);
            SaveAsCommand = new RelayCommand(Save);
        }

        #region Internal Method

        /// <summary>
        /// Based on specified body, initialize data
        /// </summary>
        /// <param name="index"></param>
        private void InitializeByBody(int index)
        {
            // Only the upper bound is checked; an index at or past the end of the list is ignored.
            if (index >= IcBodyInfos.Count)
                return;
            var info = IcBodyInfos[index];
            SelectedBody = info.BodyName;
            KeyNumberList.Clear();
            // Resetting the field without the setter guarantees that the next
            // SelectedKeyNumberIndex assignment differs and rebuilds the rows, even when the new
            // body has the same maximum key count as the previous one.
            _selectedKeyNumberIndex = -1;
            for (int i = 1; i <= info.MaxTouchKeyNumber; i++)
                KeyNumberList.Add(i);
            // Picks the largest key count. With MaxTouchKeyNumber of 0 the list is empty, the new
            // index is -1, the setter returns early and the previous rows remain.
            SelectedKeyNumberIndex = KeyNumberList.Count - 1;
            IsSupportAntiInterference = info.IsSupportAntiInterference;
        }

        /// <summary>
        /// Gernerate all models
        /// </summary>
        /// <param name="modelCount"></param>
        /// <param name="isSupportEnlarge"></param>
        /// <param name="maxEnlarge"></param>
        /// <param name="isSupportGroup"></param>
        private void CreateModels(int modelCount, bool isSupportEnlarge, int maxEnlarge, bool isSupportGroup)
        {
            // Key names combine a letter for each block of four keys and a digit within the block:
            // index 5 gives PB.1 and index 15 gives PD.3, so the arrays can name at most 16 keys.
            var keyArray = new string[] { "A", "B", "C", "D" };
            var numArray = new string[] { "0", "1", "2", "3" };
            var enlargeTimes = new List<string>();
            // maxEnlarge 1 offers x1, 2 offers x1 and x2, and any other value, including 0 or 4,
            // offers x1, x2 and x4.
            if (maxEnlarge == 1)
                enlargeTimes.Add("x1");
            else if (maxEnlarge == 2)
            {
                enlargeTimes.Add("x1");
                enlargeTimes.Add("x2");
            }
            else
            {
                enlargeTimes.Add("x1");
                enlargeTimes.Add("x2");
                enlargeTimes.Add("x4");
            }
            ManualEditModels.Clear();
            for (int i = 0; i < modelCount; i++)
            {
                var model = new ManualEditModel();
                model.Key = "P" + keyArray[i / 4] + "." + numArray[i % 4];
                model.EnlargeEnable = isSupportEnlarge;
                // ToArray gives each row its own array of choices.
                model.EnlargeTimes = enlargeTimes.ToArray();
                model.EnlargeText = "x1";
                // Press count 0 is the position of x1 in the choices, the same kind of index
                // Import later passes to SetPressCount.
                model.SetPressCount(0);
                // All four values start at 0x3FF, the same default Save writes when a value cannot
                // be parsed.
                model.Sen0Data = "0x3FF";
                model.Sen1Data = "0x3FF";
                model.Sen2Data = "0x3FF";
                model.Sen3Data = "0x3FF";
                ManualEditModels.Add(model);
            }

            if (isSupportGroup)
            {
                for (int i = 0; i < 4; i++)
                {
                    var model = new ManualEditModel();
                    model.Key = "G" + i.ToString();
                    // Group and InKey rows never allow an enlarge choice, so Import ignores their
                    // enlarge column.
                    model.EnlargeEnable = false;
                    model.EnlargeTimes = enlargeTimes.ToArray();
                    model.EnlargeText = "x1";
                    model.SetPressCount(0);
                    model.Sen0Data = "0x3FF";
                    model.Sen1Data = "0x3FF";
                    model.Sen2Data = "0x3FF";
                    model.Sen3Data = "0x3FF";
                    ManualEditModels.Add(model);
                }
            }

            // InKey is always added last, and Save reads it from the final position in
            // ManualEditModels.
            var inKeyModel = new ManualEditModel();
            inKeyModel.Key = "InKey";
            inKeyModel.EnlargeEnable = false;
            inKeyModel.EnlargeTimes = enlargeTimes.ToArray();
            inKeyModel.EnlargeText = "x1";
            inKeyModel.SetPressCount(0);
            inKeyModel.Sen0Data = "0x3FF";
            inKeyModel.Sen1Data = "0x3FF";
            inKeyModel.Sen2Data = "0x3FF";
            inKeyModel.Sen3Data = "0x3FF";
            ManualEditModels.Add(inKeyModel);
        }

        /// <summary>
        /// Save data to file in T9X / T8X format
        /// </summary>
        private void Save()
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = String.Join("|", "T9X File(*.t9x)|*.t9x", "T8X File(*.t8x)|*.t8x");
            dialog.FilterIndex = 0;
            var fileName = string.Empty;
            // Any existing file at the chosen path is deleted first, so the writer starts from an
            // empty file.
            if (dialog.ShowDialog() == true)
            {
                if (System.IO.File.Exists(dialog.FileName))
                {
                    System.IO.File.Delete(dialog.FileName);
                }
                fileName = dialog.FileName;
            }
            else
                return;

            if (String.IsNullOrEmpty(fileName))
                return;

            // keyCount comes from the selected key-count index, matching the number of key rows
            // CreateModels built for it.
            var bodyInfo = IcBodyInfos[SelectedBodyIndex];
            var keyCount = _selectedKeyNumberIndex + 1;
            var guiInfo = new T9xGuiInfo();
            guiInfo.BodyName = SelectedBody;
            guiInfo.TouchKeyNumber = keyCount;
            guiInfo.ScanMode = ScanMode.Custom;
            guiInfo.IsBigCMode = BigC == OptionSwitch.On;
            guiInfo.IsTpNoScanEnable = AntiInterference == OptionSwitch.On;
            // Sixteen entries, all false.
            guiInfo.IsManualEditDiffCount = new bool[16];
            // EnlargeEnable ends up true if any key row chose x2 or x4; x1 or any other text maps
            // to factor x1.
            bool isEnlarge = false;
            guiInfo.KeyInfoList = new List<KeyInfo>();
            for (int i = 0; i < keyCount; i++)
            {
                var enlarge = TouchKeyScanTimeFactor.x1;
                if (ManualEditModels[i].EnlargeText == "x2")
                {
                    enlarge = TouchKeyScanTimeFactor.x2;
                    isEnlarge = true;
                }
                else if (ManualEditModels[i].EnlargeText == "x4")
                {
                    enlarge = TouchKeyScanTimeFactor.x4;
                    isEnlarge = true;
                }
                var keyInfo = new Nyquest.QFile.KeyInfo();
                keyInfo.EnlargeMode = enlarge;
                guiInfo.KeyInfoList.Add(keyInfo);
            }
            guiInfo.EnlargeEnable = isEnlarge;
            guiInfo.GroupInfoList = new List<Nyquest.QFile.GroupInfo>();
            // Not implement, just fill 0 to make array and convenience to save.
            for (int i = 0; i < keyCount; i++)
                guiInfo.GroupInfoList.Add(new GroupInfo());

            // 只修改threshold的值，不修改其他
            var threshold = new byte[256];
            // The table holds 128 little-endian 16-bit words, all preset to 0x03FF (low byte 0xFF,
            // high byte 0x03), in four 64-byte blocks for Sen0 to Sen3; within each block keys use
            // bytes 0 to 31, groups 32 to 39 and InKey 40 to 41.
            for (int i = 0; i < threshold.Length; i += 2)
            {
                threshold[i + 0] = 0xff;
                threshold[i + 1] = 0x03;
            }

            // Example: key row 5 with Sen2Data 0x1A2 writes 0xA2 to byte 128 + 10 = 138 and 0x01
            // to byte 139.
            for (int i = 0; i < keyCount; i++)
            {
                var model = ManualEditModels[i];
                int value = 0x03ff;
                // A value that fails to parse keeps the 0x03FF default; the finally block stores
                // whichever value is current, keeping only its low 16 bits.
                try { value = Convert.ToInt32(model.Sen0Data, 16); } catch { }
                finally
                {
                    threshold[i * 2 + 0] = (byte)(value & 0xff);
                    threshold[i * 2 + 1] = (byte)((value >> 8) & 0xff);
                }

                value = 0x03ff;
                try { value = Convert.ToInt32(model.Sen1Data, 16); } catch { }
                finally
                {
                    threshold[(i * 2) + 64] = (byte)(value & 0xff);
                    threshold[(i * 2) + 1 + 64] = (byte)((value >> 8) & 0xff);
                }

                value = 0x03ff;
                try { value = Convert.ToInt32(model.Sen2Data, 16); } catch { }
                finally
                {
                    threshold[(i * 2) + 128] = (byte)(value & 0xff);
                    threshold[(i * 2) + 1 + 128] = (byte)((value >> 8) & 0xff);
                }

                value = 0x03ff;
                try { value = Convert.ToInt32(model.Sen3Data, 16); } catch { }
                finally
                {
                    threshold[(i * 2) + 192] = (byte)(value & 0xff);
                    threshold[(i * 2) + 1 + 192] = (byte)((value >> 8) & 0xff);
                }
            }

            // Group rows sit right after the key rows in ManualEditModels, at positions keyCount
            // to keyCount + 3, and go to bytes 32 to 39 of each block.
            if (bodyInfo.IsSupportGroup)
            {
                int index = 0;
                for (int i = keyCount; i < keyCount + 4; i++)
                {
                    var model = ManualEditModels[i];
                    int value = 0x03ff;
                    try { value = Convert.ToInt32(model.Sen0Data, 16); } catch { }
                    finally
                    {
                        threshold[(index * 2) + 32] = (byte)(value & 0xff);
                        threshold[(index * 2) + 1 + 32] = (byte)((value >> 8) & 0xff);
                    }

                    value = 0x03ff;
                    try { value = Convert.ToInt32(model.Sen1Data, 16); } catch { }
                    finally
                    {
                        threshold[(index * 2) + 32 + 64] = (byte)(value & 0xff);
                        threshold[(index * 2) + 1 + 32 + 64] = (byte)((value >> 8) & 0xff);
                    }

                    value = 0x03ff;
                    try { value = Convert.ToInt32(model.Sen2Data, 16); } catch { }
                    finally
                    {
                        threshold[(index * 2) + 32 + 128] = (byte)(value & 0xff);
                        threshold[(index * 2) + 1 + 32 + 128] = (byte)((value >> 8) & 0xff);
                    }

                    value = 0x03ff;
                    try { value = Convert.ToInt32(model.Sen3Data, 16); } catch { }
                    finally
                    {
                        threshold[(index * 2) + 32 + 192] = (byte)(value & 0xff);
                        threshold[(index * 2) + 1 + 32 + 192] = (byte)((value >> 8) & 0xff);
                    }

                    index++;
                }
            }

            // InKey is read from the last row, after any group rows, and stored at bytes 40 and 41
            // of each block.
            var inKeyModel = ManualEditModels[ManualEditModels.Count - 1];
            int inValue = 0x03ff;
            try { inValue = Convert.ToInt32(inKeyModel.Sen0Data, 16); } catch { }
            finally
            {
                threshold[40] = (byte)(inValue & 0xff);
                threshold[41] = (byte)((inValue >> 8) & 0xff);
            }

            inValue = 0x03ff;
            try { inValue = Convert.ToInt32(inKeyModel.Sen1Data, 16); } catch { }
            finally
            {
                threshold[40 + 64] = (byte)(inValue & 0xff);
                threshold[41 + 64] = (byte)((inValue >> 8) & 0xff);
            }

            inValue = 0x03ff;
            try { inValue = Convert.ToInt32(inKeyModel.Sen2Data, 16); } catch { }
            finally
            {
                threshold[40 + 128] = (byte)(inValue & 0xff);
                threshold[41 + 128] = (byte)((inValue >> 8) & 0xff);
            }

            inValue = 0x03ff;
            try { inValue = Convert.ToInt32(inKeyModel.Sen3Data, 16); } catch { }
            finally
            {
                threshold[40 + 192] = (byte)(inValue & 0xff);
                threshold[41 + 192] = (byte)((inValue >> 8) & 0xff);
            }

            using (var stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                // The same threshold table is passed for all three table arguments of the writer.
                new T9xFileWriter(stream, threshold, threshold, threshold, guiInfo).Close();
            }

            // The text dump goes next to the saved file with the extension removed and _pal.dat
            // appended, so board.t9x becomes board_pal.dat.
            using (var stream = new FileStream(fileName.Replace(Path.GetExtension(fileName), "") + "_pal.dat", FileMode.Create, FileAccess.Write))
            {
                var sw = new StreamWriter(stream, Encoding.Default);
                int offset = 0;
                sw.WriteLine("Original Data:");
                // Eight lines of sixteen words cover all 256 bytes; each word is printed high byte
                // first, so the stored bytes FF 03 appear as 0x03FF.
                for (int i = 0; i < 8; i++)
                {
                    string line = "DW\t";
                    for (int j = 0; j < 16; j++)
                    {
                        if (j == 0)
                            line += "0x" + threshold[offset + 1].ToString("X2") + threshold[offset].ToString("X2");
                        else
                            line += ", 0x" + threshold[offset + 1].ToString("X2") + threshold[offset].ToString("X2");
                        offset += 2;
                    }
                    sw.WriteLine(line);
                }
                // The second block restarts at offset 0 and formats the same threshold bytes
                // again.
                offset = 0;
                sw.WriteLine("\nShift 14% Data:");
                for (int i = 0; i < 8; i++)
                {
                    string line = "DW\t";
                    for (int j = 0; j < 16; j++)
                    {
                        if (j == 0)
                            line += "0x" + threshold[offset + 1].ToString("X2") + threshold[offset].ToString("X2");
                        else
                            line += ", 0x" + threshold[offset + 1].ToString("X2") + threshold[offset].ToString("X2");
                        offset += 2;
                    }
                    sw.WriteLine(line);
                }
                // 写options
                var antiInterferenceStr = (guiInfo.IsTpNoScanEnable) ? "ON" : "OFF";
                var bigCStr = "Normal";
                if (guiInfo.IsBigCMode)
                    bigCStr = "All BigC";
                else if (guiInfo.IsGroupBigCMode)
                    bigCStr = "Group BigC";
                var scanModeStr = "Custom";
                var optionInfo = string.Format("Anti-Interference is {0}, Big C mode is {1}, Scan Mode is {2}\nEnlarge Option:", antiInterferenceStr, bigCStr, scanModeStr);
                sw.WriteLine("\nOptions:");
                sw.WriteLine(optionInfo);
                // Enlarge choices are listed for touch-key rows only, one per line, such as PA.0
                // x2.
                for (int i = 0; i < keyCount; i++)
                    sw.WriteLine(ManualEditModels[i].Key + " " + ManualEditModels[i].EnlargeText);
                sw.Close();
            }
            MessageService.Show("Save Successfully.", false);
        }

        /// <summary>
        /// Read thresholds and enlarge options from a data file
        /// </summary>
        private void Import()
        {
            var typeArray = new string[] { "CSV File|*.csv", "Text File|*.txt" };
            var dialog = new OpenFileDialog() { Filter = string.Join("|", typeArray) };
            var fileName = string.Empty;
            if (dialog.ShowDialog() == true)
            {
                if (!File.Exists(dialog.FileName))
                    return;
                fileName = dialog.FileName;
            }
            else
                return;
            
            // Each line is split on commas as key, Sen0, Sen1, Sen2, Sen3, enlarge; lines with
            // fewer than two fields are skipped and every later field is optional.
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var sr = new StreamReader(stream);
                while (!sr.EndOfStream)
                {
                    var keypad = sr.ReadLine().Split(',');
                    if (2 > keypad.Length)
                        continue;
                    // Keys match case-insensitively, and only the first matching row is updated
                    // for a line.
                    var key = keypad[0].ToUpper();
                    foreach (var model in ManualEditModels)
                    {
                        if (model.Key.ToUpper() != key)
                            continue;
                        try
                        {
                            // Values are parsed as hex and stored in a normalised form, so 1f0
                            // becomes 0x1F0; the first bad value ends the line and keeps the
                            // columns already applied.
                            int value = Convert.ToInt32(keypad[1], 16);
                            model.Sen0Data = "0x" + value.ToString("X");
                            if (3 > keypad.Length)
                                break;
                            value = Convert.ToInt32(keypad[2], 16);
                            model.Sen1Data = "0x" + value.ToString("X");
                            if (4 > keypad.Length)
                                break;
                            value = Convert.ToInt32(keypad[3], 16);
                            model.Sen2Data = "0x" + value.ToString("X");
                            if (5 > keypad.Length)
                                break;
                            value = Convert.ToInt32(keypad[4], 16);
                            model.Sen3Data = "0x" + value.ToString("X");
                            if (6 > keypad.Length)
                                break;
                            // The enlarge column must match a choice exactly, such as x2, and that
                            // choice's position becomes the press count; rows without enlarge
                            // support ignore the column.
                            if (model.EnlargeEnable)
                            {
                                foreach (var enlarge in model.EnlargeTimes)
                                {
                                    if (enlarge == keypad[5])
                                    {
                                        model.EnlargeText = enlarge;
                                        model.SetPressCount(Array.IndexOf(model.EnlargeTimes, enlarge));
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    }
                    
                }
            }
        }

        #endregion Internal Method
    }
}
