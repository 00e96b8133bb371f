/*
 * Saves simulation results to a file chosen in a save dialog: a CSV table in UART mode, otherwise
 * an HTML page copied from a template with its %%NAME%% markers replaced. Export stores the
 * results, the engineer flag, the data bridge and a derived key count in static fields. Every
 * helper reads those fields instead of taking parameters, so the helpers only work after Export
 * has set them. An unresolvable marker or a failed template read makes Export return false.
 */
using QTouch.Model;
using QTouch.Properties;
using QTouch.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace QTouch.Servies
{
    public static class ExportService
    {
        private static ObservableCollection<SimulationResultModel> _simulationResultModels;
        
        /// <summary>
        /// Index of the first missing or zero first-row cell at or after the first enabled key, or
        /// 16 if there is none; color markers at positions below it are dark blue. Example: cells 0
        /// to 5 nonzero and cell 6 zero give 6.
        /// </summary>
        private static int _keyNumber;

        /// <summary>
        /// Marker names in key order: each position is compared with _keyNumber, so reordering
        /// entries changes which keys show as active.
        /// </summary>
        private static readonly string[] _stringMapping = 
        {
            "PA0Color",
            "PA1Color",
            "PA2Color",
            "PA3Color",
            "PB0Color",
            "PB1Color",
            "PB2Color",
            "PB3Color",
            "PC0Color",
            "PC1Color",
            "PC2Color",
            "PC3Color",
            "PD0Color",
            "PD1Color",
            "PD2Color",
            "PD3Color",
        };

        /// <summary>
        /// Dark blue marks active keys and enabled header cells, and gray marks the rest.
        /// </summary>
        private const string DarkBlueString = "#0000A0";
        
        private const string GrayString = "#808080";

        private const int MaxKeyNumber = 16;

        private const int MaxGroupNumber = 4;

        /// <summary>
        /// Engineer mode selects the G template, widens rows to 21 cells and adds an In-Key header
        /// cell.
        /// </summary>
        private static bool _isEngineerMode;

        /// <summary>
        /// A nonempty EnableStatus switches to the auto template and to per-key header cells.
        /// </summary>
        private static CalibrationToSimulateDataBridge _dataBridge;

        /*
         * If the opening tag is "%%***%%", the function will input a string to replace "%%***%%". 
         */

        public static bool Export(ObservableCollection<SimulationResultModel> simulationResultModels, bool isEngineerMode, CalibrationToSimulateDataBridge dataBridge, bool isUARTMode)
        {
            _dataBridge = dataBridge;

            // IF it is UART mode, the export file will have a different suffix.
            var filter = isUARTMode ? "CSV File (*.csv)|*.csv" : "HTML (*.html)|*.html";

            var sfd = new SaveFileDialog
            {
                Filter = filter,
                FilterIndex = 0,
            };

            // False and null both mean the dialog was dismissed, and nothing is written.
            if (sfd.ShowDialog() != true)
                return false;

            // These are set before the UART branch because ExportCsvFile reads these fields.
            _simulationResultModels = simulationResultModels;

            _isEngineerMode = isEngineerMode;

            // If it is UART mode, export CSV file and return.
            if (isUARTMode)
                return ExportCsvFile(sfd.FileName);

            // With an empty list or no true entry, the scan below starts at key 0.
            int firstEnabledIndex = 0;
            int index = 0;
            if (_dataBridge.EnableStatus.Count != 0)
            {
                for(index = 0; index < _dataBridge.EnableStatus.Count; index++)
                {
                    if (_dataBridge.EnableStatus[index])
                    {
                        firstEnabledIndex = index;
                        break;
                    }
                }
            }   
    
            // Example: first enabled key 2, cells 2 to 4 nonzero and cell 5 zero give _keyNumber
            // 5.
            for (index = firstEnabledIndex; index < MaxKeyNumber; index++)
            {
                if (_simulationResultModels[0].CellData[index] == null || _simulationResultModels[0].CellData[index].Data == 0)
                {
                    _keyNumber = index;
                    break;
                }
            }

            // No empty cell was found, so all 16 keys count.
            if (index == MaxKeyNumber)
            {
                _keyNumber = MaxKeyNumber;
            }

            string path = FileService.GetExecutionPath();
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            // templateG.html in engineer mode and template.html otherwise, from the Template
            // folder beside the executable; a nonempty EnableStatus overrides both with
            // template_Auto.html.
            string templatePath = path + @"Template\template" + (isEngineerMode ? "G" : "") + ".html";
            if(_dataBridge.EnableStatus.Count != 0)
            {
                templatePath = path + @"Template\template_Auto.html";
            }

            var stringBuilder = new StringBuilder();
            if (!ReadAndReplaceToken(templatePath, stringBuilder))
            {
                return false;
            }

            if (stringBuilder.Length == 0)
            {
                return false;
            }

            // Reached only after the template was processed, so a failed export leaves any
            // existing file intact.
            if (File.Exists(sfd.FileName))
                File.Delete(sfd.FileName);

            return WriteToExpotFile(sfd.FileName, stringBuilder);
        }

        /// <summary>
        /// The header row is Times, each key name and InKey; each result row is its time text
        /// followed by every non-null cell, with zero shown as --. Exceptions here are not caught
        /// and pass out of Export.
        /// </summary>
        private static bool ExportCsvFile(string fileName)
        {
            using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                using (var sw = new StreamWriter(fileStream, Encoding.Default))
                {
                    sw.Write("Times");

                    // Add keyname of first row
                    foreach (string t in _dataBridge.KeyNameList)
                    {
                        sw.Write("," + t);
                    }

                    sw.Write(",InKey");
                    sw.WriteLine();

                    for (int index = 0; index < _simulationResultModels.Count; index++)
                    {
                        SimulationResultModel simulationResultModel = _simulationResultModels[index];
                        sw.Write(simulationResultModel.TimesString);
                        
                        foreach (CellData cellData in simulationResultModel.CellData)
                        {
                            if (cellData == null) continue;

                            sw.Write("," + (cellData.Data == 0 ? "--" : cellData.Data.ToString()));
                        }

                        sw.WriteLine();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the template line by line, replacing the first %%...%% marker on each line;
        /// returns false when a marker resolves to null or when any exception occurs, such as a
        /// missing template.
        /// </summary>
        private static bool ReadAndReplaceToken(string fileName, StringBuilder stringBuilder)
        {
            try
            {
                using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (var sr = new StreamReader(fileStream, Encoding.Default))
                    {
                        string readString = sr.ReadLine();
                        while (readString != null)
                        {
                            if (readString.Contains("%%"))
                            {
                                // The second %% is searched two characters past the first and
                                // tagLength spans both pairs, so for %%PA0Color%% the token keeps
                                // its delimiters.
                                int beginIndex = readString.IndexOf("%%", StringComparison.OrdinalIgnoreCase);
                                int tagLength = readString.IndexOf("%%", beginIndex + 2, StringComparison.OrdinalIgnoreCase) - beginIndex + 2;
                                string templateToken = readString.Substring(beginIndex, tagLength);

                                // Only the first marker name on a line is resolved; Replace then
                                // swaps every copy of that same marker on the line.
                                string replaceString = TokenReplace(templateToken);
                                if (replaceString == null)
                                {
                                    return false;
                                }

                                readString = readString.Replace(templateToken, replaceString);
                            }

                            stringBuilder.AppendLine(readString);
                            readString = sr.ReadLine();
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes with Encoding.Default, matching how the template was read; Create truncates an
        /// existing file, and any exception becomes false.
        /// </summary>
        private static bool WriteToExpotFile(string fileName, StringBuilder stringBuilder)
        {
            try
            {
                using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    using (var sw = new StreamWriter(fileStream, Encoding.Default))
                    {
                        sw.Write(stringBuilder.ToString());
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null to stop the export when no results are stored, when nothing is active, or
        /// for an unknown name. RowData and HeaderData expand to table fragments, and color names
        /// expand to a hex color.
        /// </summary>
        private static string TokenReplace(string token)
        {
            if (_simulationResultModels == null)
            {
                return null;
            }

            // Without an enable-status list, _keyNumber 0 means key 0 had no data, so every marker
            // fails.
            if (_dataBridge.EnableStatus.Count == 0 && _keyNumber == 0)
            {
                return null;
            }

            string originString = token.Replace("%%", "");
            switch (originString)
            {
                case "RowData":
                    return RowDataTokenReplace();
                case "HeaderData":
                    return HeaderDataTokenReplace();
            }

            int index = -1;
            for (int i = 0; i < _stringMapping.Length; i++)
            {
                if (originString == _stringMapping[i])
                {
                    index = i;
                    break;
                }
            }

            if (-1 == index)
            {
                return null;
            }

            // Example: _keyNumber 6 makes PA0Color to PB1Color dark blue and PB2Color onward gray.
            if (index < _keyNumber)
            {
                return DarkBlueString;
            }

            return GrayString;
        }

        /// <summary>
        /// Builds one row per result: a time cell, then up to 16 key cells, or 21 in engineer mode.
        /// Cells past the array end or null produce nothing. Zero Data gives the disabled cell;
        /// other values use the touched or normal template chosen by IsTouched.
        /// </summary>
        private static string RowDataTokenReplace()
        {
            var stringBuilder = new StringBuilder();
            foreach (var simulationResultModel in _simulationResultModels)
            {
                stringBuilder.AppendLine("\t<tr>");
                stringBuilder.AppendFormat(Resources.timesCellString, simulationResultModel.TimesString);
                // AppendFormat adds no line break, so one is appended after each formatted cell.
                stringBuilder.Append("\n");

                int maxNumber = MaxKeyNumber + (_isEngineerMode ? 5 : 0);
                for (int i = 0; i < maxNumber; ++i)
                {
                    if (i >= simulationResultModel.CellData.Length || simulationResultModel.CellData[i] == null)
                    {
                        continue;
                    }
                    if (simulationResultModel.CellData[i].Data == 0)
                    {
                        stringBuilder.AppendLine(Resources.disabledCellString);
                    }
                    else
                    {
                        stringBuilder.AppendFormat(
                            simulationResultModel.CellData[i].IsTouched
                                ? Resources.touchedCellString
                                : Resources.normalCellString, simulationResultModel.CellData[i].Data);
                        stringBuilder.Append("\n");
                    }
                }

                stringBuilder.AppendLine("\t</tr>");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Builds one header cell per EnableStatus entry, dark blue or gray by that flag and
        /// labelled from KeyNameList at the same position, plus In-Key in engineer mode. An empty
        /// list yields an empty string, which removes the marker without failing.
        /// </summary>
        private static string HeaderDataTokenReplace()
        {
            if(_dataBridge.EnableStatus.Count == 0)
            {
                return string.Empty;
            }

            try
            {
                var stringBuilder = new StringBuilder();
                for (int i = 0; i < _dataBridge.EnableStatus.Count; i++)
                {
                    string color = DarkBlueString;
                    if (!_dataBridge.EnableStatus[i])
                    {
                        color = GrayString;
                    }
                    stringBuilder.AppendLine(string.Format("     <td><div align=\"center\"><font color=\"{0}\"><b>{1}</b></font></div></td>", color, _dataBridge.KeyNameList[i]));
                }
                if (_isEngineerMode)
                {
                    stringBuilder.AppendLine(string.Format("     <td><div align=\"center\"><font color=\"{0}\"><b>{1}</b></font></div></td>", DarkBlueString, "In-Key"));
                }

                return stringBuilder.ToString();
            }
            catch
            {
                // Any exception, such as KeyNameList holding fewer names than EnableStatus has
                // entries, drops the header instead of failing the export.
                return string.Empty;
            }
        }
    }
}
