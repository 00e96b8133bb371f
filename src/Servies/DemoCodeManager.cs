/*
 * Finds demo code folders under the executable's directory and parses each DemoCode.xml into a
 * DemoCodeItem with option groups, IO pin groups, InKey and simulation settings, then resets it to
 * defaults. Saved GUI values can then be applied with LoadGuiInfo or reset with
 * RestoreDefaultValue. Build copies the folder and writes QTouch.h from the header template, with
 * %%name%% tokens replaced by saved option values. It then runs NYASM on [Name].asm, reports
 * progress 30, 50 and 100, and succeeds when [Name].bin exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Nyquest.QFile;
using Nyquest.Tools;
using Nyquest.Tools.Nyasm;

namespace QTouch.Servies
{
    /// <summary>
    /// 讀取 data\DemoCodes\[Body]\[Demo]\DemoCode.xml, 並由選擇的 demo code 建置專案
    /// </summary>
    public static class DemoCodeManager
    {
        #region Fields

        /// <summary>
        /// Only subfolders that contain this file become demo codes.
        /// </summary>
        private const string DemoCodeFileName = "DemoCode.xml";

        /// <summary>
        /// Build 時寫入的 header, 內容為 DemoCodeItem.QTouchHeaderContent 並填入選項值
        /// </summary>
        private const string HeaderFileName = "QTouch.h";

        /// <summary>
        /// Template tokens look like %%name%%; GenerateHeader drops any line where the marker is
        /// still present after replacement.
        /// </summary>
        private const string TokenPattern = "%%";

        #endregion

        #region Public Methods

        public static List<DemoCodeItem> GetDemoCodeList(string demoCodePath)
        {
            var demoCodeList = new List<DemoCodeItem>();
            // demoCodePath is resolved under the execution path; a missing folder gives an empty
            // list, not an error.
            var path = Path.Combine(FileService.GetExecutionPath(), demoCodePath);
            if (!Directory.Exists(path))
            {
                return demoCodeList;
            }

            // Subfolders are taken in path order, so the list is stable. An XML file that fails to
            // parse throws out of the whole listing.
            foreach (var directory in Directory.GetDirectories(path).OrderBy(d => d))
            {
                var file = Path.Combine(directory, DemoCodeFileName);
                if (File.Exists(file))
                {
                    demoCodeList.Add(ReadDemoCode(file, directory));
                }
            }

            return demoCodeList;
        }

        public static void RestoreDefaultValue(DemoCodeItem demoCode)
        {
            foreach (var control in demoCode.OptionGroups.SelectMany(g => g.Controls))
            {
                // Text and integer values are reset together so the two forms agree.
                control.Value = control.DefaultValue;
                control.ValueInt = control.DefaultValueInt;
            }

            foreach (var pin in demoCode.IoSettings.Groups.SelectMany(g => g.Pins))
            {
                pin.CurrentPinType = pin.DefaultPinType;
            }

            foreach (var option in GetAllTypeOptions(demoCode))
            {
                SetTypeOptionValue(option, option.DefaultValue);
            }
        }

        /// <summary>
        /// 將 .t8x / .tnx 存的選項值套用到 demo code
        /// </summary>
        public static void LoadGuiInfo(DemoCodeItem demoCode, T8xGuiInfo guiInfo, bool keepIoSettings)
        {
            foreach (var control in demoCode.OptionGroups.SelectMany(g => g.Controls))
            {
                // Saved entries are matched by DisplayLabel, and the first match wins. Controls
                // with no saved entry keep their current values.
                var saved = guiInfo.OptionList.FirstOrDefault(o => o.Item1 == control.DisplayLabel);
                if (saved != null)
                {
                    control.ValueInt = saved.Item2;
                    control.Value = saved.Item2.ToString();
                }
            }

            // With keepIoSettings, pin types, type options and the InKey extra cap are left as
            // they are.
            if (keepIoSettings)
            {
                return;
            }

            var ioValues = new Dictionary<string, int>();
            foreach (var option in guiInfo.IoOptionList)
            {
                // A later duplicate name overwrites an earlier one.
                ioValues[option.Item1] = option.Item2;
            }

            int value;
            foreach (var pin in demoCode.IoSettings.Groups.SelectMany(g => g.Pins))
            {
                if (ioValues.TryGetValue(pin.Name, out value))
                {
                    // A saved value that matches no PinType keeps the current type.
                    pin.CurrentPinType = pin.PinTypes.FirstOrDefault(t => t.Value == value) ?? pin.CurrentPinType;
                }
            }

            foreach (var option in GetAllTypeOptions(demoCode))
            {
                if (ioValues.TryGetValue(option.Name, out value))
                {
                    SetTypeOptionValue(option, value);
                }
            }

            var inkeySettings = demoCode.IoSettings.InkeySettings;
            // Needs a Define name from the XML and a saved value under it; the byte cast keeps
            // only the low 8 bits.
            if (inkeySettings.DefineInHeader != null && ioValues.TryGetValue(inkeySettings.DefineInHeader, out value))
            {
                inkeySettings.ExtraCapValue = (byte)value;
            }
        }

        /// <summary>
        /// 複製 demo code 到 [dir]\[name]\, 寫入 header, 再以 NYASM 建置出 [demo code].bin
        /// </summary>
        public static bool Build(DemoCodeItem demoCode, T8xGuiInfo guiInfo, string dir, string name, Action<int> progress)
        {
            var targetPath = Path.Combine(dir, name);
            Directory.CreateDirectory(targetPath);
            if (!FileService.CopyDirectory(demoCode.DemoCodePath, targetPath))
            {
                // A failed copy is reported to the user and stops the build before the header is
                // written.
                MessageService.Show("Copy demo code to " + targetPath + " failed.", false);
                return false;
            }

            progress(30);
            // QTouch.h is regenerated from guiInfo on every build, overwriting any existing file
            // of that name, and is written with Encoding.Default.
            File.WriteAllText(Path.Combine(targetPath, HeaderFileName), GenerateHeader(demoCode, guiInfo), Encoding.Default);
            progress(50);

            IToolInfo info;
            // Without NYASM registered, the copied folder and header remain but false is returned.
            if (!ToolInfoManager.TryGetInfo(ToolId.Nyasm, out info))
            {
                MessageService.Show("Please install NYASM first.", false);
                return false;
            }

            // Assembles [Name].asm in the target folder and blocks until the tool exits.
            info.Invoke(new NyasmInvokeParameter(Path.Combine(targetPath, demoCode.Name + ".asm"), "Nyquest"));
            info.WaitForExit();
            progress(100);

            // The tool's exit result is not read; success means [Name].bin exists in the target
            // folder.
            return File.Exists(Path.Combine(targetPath, demoCode.Name + ".bin"));
        }

        /// <summary>
        /// 以選項值取代 header 中的 %%名稱%%; 沒有值的行不寫入
        /// </summary>
        public static string GenerateHeader(DemoCodeItem demoCode, T8xGuiInfo guiInfo)
        {
            var header = new StringBuilder();
            // Lines are split on LF with a trailing CR trimmed, so CRLF and LF templates read the
            // same; output lines end with AppendLine's Environment.NewLine.
            foreach (var line in demoCode.QTouchHeaderContent.ToString().Split('\n'))
            {
                var text = line.TrimEnd('\r');
                foreach (var option in guiInfo.OptionList.Concat(guiInfo.IoOptionList))
                {
                    // Every saved option is tried on every line, OptionList first. For example,
                    // ("Speed", 3) turns "#define SPEED %%Speed%%" into "#define SPEED 3". A name
                    // in both lists takes the OptionList value, because its token is already gone.
                    text = text.Replace(TokenPattern + option.Item1 + TokenPattern, option.Item2.ToString());
                }

                // A line still holding %% had a token with no saved value and is left out, as is
                // any line with a literal %%.
                if (!text.Contains(TokenPattern))
                {
                    header.AppendLine(text);
                }
            }

            return header.ToString();
        }

        #endregion

        #region Private Methods

        private static DemoCodeItem ReadDemoCode(string file, string directory)
        {
            var xmlFile = new XmlDocument();
            xmlFile.Load(file);
            var root = xmlFile.DocumentElement;
            var demoCode = new DemoCodeItem(root.GetAttribute("Name"), directory);
            // Leading and trailing CR/LF are trimmed; a missing Header element appends null, which
            // adds nothing.
            demoCode.QTouchHeaderContent.Append(root["Header"]?.InnerText.Trim('\r', '\n'));

            foreach (var groupNode in root.SelectNodes("OptionGroup").OfType<XmlElement>())
            {
                var group = new OptionGroupItem(groupNode.GetAttribute("Header"));
                foreach (var node in groupNode.SelectNodes("Option").OfType<XmlElement>())
                {
                    // Type must be a GuiType member name, or Enum.Parse throws and the listing
                    // fails.
                    var type = (GuiType)Enum.Parse(typeof(GuiType), node.GetAttribute("Type"));
                    var control = new OptionControlItem(type, node.GetAttribute("Label"))
                    {
                        DefaultValue = node.GetAttribute("Default"),
                        Unit = node.GetAttribute("Unit")
                    };
                    // Default is kept both as raw text and as a number; text that ReadInt cannot
                    // parse throws here.
                    control.DefaultValueInt = ReadInt(node, "Default");
                    if (type == GuiType.IntegerUpDown)
                    {
                        // An IntegerUpDown gets one range item (Min, Max, Increment), placed
                        // before any listed Item entries.
                        control.ItemList.Add(new OptionItem(ReadInt(node, "Min"), ReadInt(node, "Max"), ReadInt(node, "Increment")));
                    }

                    foreach (var item in node.SelectNodes("Item").OfType<XmlElement>())
                    {
                        control.ItemList.Add(new OptionItem(item.GetAttribute("Value"), item.GetAttribute("Display")));
                    }

                    group.Controls.Add(control);
                }

                demoCode.OptionGroups.Add(group);
            }

            foreach (var groupNode in root.SelectNodes("IoGroup").OfType<XmlElement>())
            {
                var group = new IoGroup(groupNode.GetAttribute("Name"));
                ReadTypeOptions(groupNode, group.Options);
                foreach (var pinNode in groupNode.SelectNodes("Pin").OfType<XmlElement>())
                {
                    var pin = new Pin(pinNode.GetAttribute("Name"))
                    {
                        ThresholdReadAddress = ReadInt(pinNode, "ThresholdRead"),
                        ThresholdReadBytes = ReadInt(pinNode, "ThresholdBytes"),
                        TouchEnableWriteAddress = ReadAddress(pinNode, "EnableWrite"),
                        ExtraCapWriteAddress = ReadAddress(pinNode, "ExtraCapWrite")
                    };
                    foreach (var typeNode in pinNode.SelectNodes("PinType").OfType<XmlElement>())
                    {
                        var pinType = new PinType(typeNode.GetAttribute("Display"), ReadInt(typeNode, "Value"))
                        {
                            IsTouchKey = typeNode.GetAttribute("TouchKey") == "true"
                        };
                        ReadTypeOptions(typeNode, pinType.Options);
                        pin.PinTypes.Add(pinType);
                    }

                    // Default must equal some PinType value, or First throws. A missing Default
                    // reads as 0 and must then match a type with value 0.
                    pin.DefaultPinType = pin.PinTypes.First(t => t.Value == ReadInt(pinNode, "Default"));
                    group.Pins.Add(pin);
                }

                demoCode.IoSettings.Groups.Add(group);
            }

            if (root["AllKey"] != null)
            {
                // AllKey options are optional and land in the shared All Key group.
                ReadTypeOptions(root["AllKey"], demoCode.IoSettings.AllKeyInformation.Options);
            }

            var inKeyNode = root["InKey"];
            if (inKeyNode != null)
            {
                var inkeySettings = demoCode.IoSettings.InkeySettings;
                inkeySettings.DefineInHeader = inKeyNode.GetAttribute("Define");
                // The byte cast keeps only the low 8 bits of ExtraCap.
                inkeySettings.ExtraCapValue = (byte)ReadInt(inKeyNode, "ExtraCap");
                inkeySettings.ReadCountLocation = ReadInt(inKeyNode, "ReadCount");
                inkeySettings.ReadCountBytes = ReadInt(inKeyNode, "ReadBytes");
                inkeySettings.ExtraCapWriteLocation = ReadInt(inKeyNode, "ExtraCapWrite");
                inkeySettings.Max = ReadInt(inKeyNode, "Max");
                inkeySettings.Min = ReadInt(inKeyNode, "Min");
            }

            var simulationNode = root["Simulation"];
            // Without a Simulation element, the three simulation setting objects stay unset.
            demoCode.SupportSimulation = simulationNode != null;
            if (simulationNode != null)
            {
                // Bin is resolved relative to the demo folder.
                demoCode.CalibrationBinSettings = new CalibrationBinSettings(Path.Combine(directory, simulationNode.GetAttribute("Bin")), ReadInt(simulationNode, "Break"));
                // Labels must be a comma-separated list of integers; an empty or non-numeric entry
                // makes int.Parse throw.
                demoCode.DataScopeSettings = new DataScopeSettings(ReadInt(simulationNode, "MinCount"), ReadInt(simulationNode, "MaxCount"), ReadInt(simulationNode, "MaxTimes"),
                    simulationNode.GetAttribute("Labels").Split(',').Select(int.Parse).ToArray());
                // Ratios are parsed with the invariant culture, so a dot is the decimal separator
                // whatever the system locale; a missing ratio throws.
                demoCode.UpdateTouchBackgroundSettings = new UpdateTouchBackgroundSettings(ReadInt(simulationNode, "AverageTimes"), ReadInt(simulationNode, "UpdateTimes"),
                    double.Parse(simulationNode.GetAttribute("CurrentRatio"), CultureInfo.InvariantCulture), double.Parse(simulationNode.GetAttribute("PreviousRatio"), CultureInfo.InvariantCulture));
            }

            // Defaults are applied last so each control, pin and type option starts with its
            // default value.
            RestoreDefaultValue(demoCode);
            return demoCode;
        }

        private static void ReadTypeOptions(XmlElement parent, List<TypeOption> options)
        {
            foreach (var node in parent.SelectNodes("Option").OfType<XmlElement>())
            {
                var option = new TypeOption(node.GetAttribute("Name"), (GuiType)Enum.Parse(typeof(GuiType), node.GetAttribute("Type")))
                {
                    // Missing numeric attributes read as 0 through ReadInt.
                    DefaultValue = ReadInt(node, "Default"),
                    MinValue = ReadInt(node, "Min"),
                    MaxValue = ReadInt(node, "Max"),
                    Increment = ReadInt(node, "Increment")
                };
                foreach (var item in node.SelectNodes("Item").OfType<XmlElement>())
                {
                    option.Items.Add(new ComboBoxItem(item.GetAttribute("Display"), ReadInt(item, "Value")));
                }

                options.Add(option);
            }
        }

        private static IEnumerable<TypeOption> GetAllTypeOptions(DemoCodeItem demoCode)
        {
            var groups = demoCode.IoSettings.Groups;
            // Collects group options, then each pin type's options for every pin, then All Key
            // options. The query is lazy and reads the lists when enumerated.
            return groups.SelectMany(g => g.Options)
                .Concat(groups.SelectMany(g => g.Pins).SelectMany(p => p.PinTypes).SelectMany(t => t.Options))
                .Concat(demoCode.IoSettings.AllKeyInformation.Options);
        }

        private static void SetTypeOptionValue(TypeOption option, int value)
        {
            option.CurrentValue = value;
            // CurrentValue always takes the value. SelectedItem changes only if an item has that
            // value; otherwise the previous selection stays.
            option.SelectedItem = option.Items.FirstOrDefault(i => i.Value == value) ?? option.SelectedItem;
        }

        /// <summary>
        /// 讀取十進位或 0x 開頭的十六進位數值; 沒有該屬性時為 0
        /// </summary>
        private static int ReadInt(XmlElement node, string name)
        {
            var text = node.GetAttribute(name);
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            // Only a lowercase 0x prefix selects hexadecimal, so 0x1F gives 31. Other text is read
            // as decimal, and non-numeric text throws.
            return text.StartsWith("0x") ? Convert.ToInt32(text.Substring(2), 16) : Convert.ToInt32(text);
        }

        /// <summary>
        /// 讀取 "位址,位元"; 沒有該屬性時位址為 0xFF (表示沒有)
        /// </summary>
        private static Tuple<byte, byte> ReadAddress(XmlElement node, string name)
        {
            var text = node.GetAttribute(name);
            if (string.IsNullOrEmpty(text))
            {
                // Address 0xFF means none; the bit is then 0.
                return Tuple.Create((byte)0xFF, (byte)0);
            }

            var parts = text.Split(',');
            // The address is hexadecimal and the bit decimal, so A3,2 gives (0xA3, 2); text
            // without a comma throws.
            return Tuple.Create((byte)Convert.ToInt32(parts[0], 16), (byte)Convert.ToInt32(parts[1]));
        }

        #endregion
    }
}
