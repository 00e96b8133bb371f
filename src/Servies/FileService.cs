/*
 * Locates the executing assembly's folder, resolves relative paths, copies directory trees, and
 * reads a calibration .BIN file into a T9xGuiInfo of averaged background and touch values.
 * ReadBinFile validates the header and file size and stores the scan count and key count in static
 * fields. ParsingBinFile then seeks past the header and reads the background block followed by one
 * touch block per key. Both process methods rely on those fields, so they are only valid within a
 * ReadBinFile call.
 */
using Nyquest.QFile;
using Nyquest.USBClassLibrary;
using System;
using System.IO;
using System.Reflection;

namespace QTouch.Servies
{
    public static class FileService
    {
        #region Fields

        /// <summary>
        /// The length of .BIN version field.
        /// </summary>
        private const int VersionInfoCount = 6;

        /// <summary>
        /// Data begins here, and every scan record is also this long: 16 key, 4 group and 1 in-key
        /// two-byte readings take 42 bytes, and DataOffset skips the other 214.
        /// </summary>
        private const int BaseOffset = 256;

        private const int DataOffset = 214;

        private const int KeyCount = 16;

        private const int GroupCount = 4;

        /// <summary>
        /// Must match the six bytes after the two count bytes exactly.
        /// </summary>
        private static readonly byte[] VersionInfo = { 0x20, 0x15, 0x09, 0x30, 0xB1, 0x00 };

        private static byte _scanTimes;

        private static byte _keyNumber;

        #endregion

        #region Public Methods

        /// <summary>
        /// Unescapes the CodeBase URI path, so %20 becomes a space, then takes its folder and
        /// ensures a trailing backslash so callers can append names directly.
        /// </summary>
        public static string GetExecutionPath()
        {
            var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            var path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            var formatedPath = path;
            if (formatedPath.EndsWith(@"\") == false)
            {
                formatedPath = formatedPath + @"\";
            }
            return formatedPath;
        }

        /// <summary>
        /// Any failure, including a combined path that is not absolute, yields an empty string.
        /// </summary>
        public static string GetFullPath(string relativePath, string directory)
        {
            try
            {
                return new Uri(Path.Combine(directory, relativePath)).LocalPath;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static T9xGuiInfo ReadBinFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new ArgumentException("The file does not exist.");
            }

            T9xGuiInfo guiInfo;
            using (var reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read)))
            {
                _scanTimes = reader.ReadByte();
                _keyNumber = reader.ReadByte();
                // Zero scans would divide every average by zero, and more than 16 keys would
                // overrun the 16-entry key arrays.
                if (_scanTimes == 0 || _keyNumber > KeyCount)
                {
                    throw new FileFormatException("The file format is not correct.");
                }

                var readVersion = reader.ReadBytes(VersionInfoCount);
                for (var i = 0; i < VersionInfoCount; i++)
                {
                    if (readVersion[i] != VersionInfo[i])
                    {
                        throw new FileFormatException("The file format is not correct.");
                    }
                }
                var fileSize = reader.BaseStream.Length;
                // Example: 4 scans and 8 keys need 256 + (32 + 4) * 256 = 9472 bytes, one record
                // per background scan and one per key scan.
                if (BaseOffset + (_scanTimes * _keyNumber + _scanTimes) * BaseOffset > fileSize)
                {
                    throw new FileFormatException("The file size is too small.");
                }
                guiInfo = ParsingBinFile(reader);
            }

            return guiInfo;
        }

        /// <summary>
        /// Builds the folder tree, then copies every file with overwrite, mapping paths by
        /// replacing the sourcePath text. The first failed copy returns false with earlier copies
        /// kept, while folder errors are not caught.
        /// </summary>
        public static bool CopyDirectory(string sourcePath, string destPath)
        {
            CreateAllDiretories(sourcePath, destPath);

            foreach (var file in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                var destFile = file.Replace(sourcePath, destPath);
                try
                {
                    File.Copy(file, destFile, true);
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// CreateDirectory also makes missing parents, so destPath itself appears when the first
        /// subdirectory is created.
        /// </summary>
        private static void CreateAllDiretories(string sourcePath, string destPath)
        {
            foreach (var dirPath in Directory.GetDirectories(sourcePath))
            {
                var destDir = dirPath.Replace(sourcePath, destPath);
                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }

                CreateAllDiretories(dirPath, destDir);
            }
        }

        private static T9xGuiInfo ParsingBinFile(BinaryReader reader)
        {
            var guiInfo = new T9xGuiInfo();
            reader.BaseStream.Seek(BaseOffset, SeekOrigin.Begin);

            ProcessBackgroundData(reader, guiInfo);

            ProcessTouchData(reader, guiInfo);

            return guiInfo;
        }

        private static void ProcessBackgroundData(BinaryReader reader, T9xGuiInfo guiInfo)
        {
            var keyData = new int[KeyCount];
            var groupData = new int[GroupCount];
            var inKeyData = 0;

            for (var i = 0; i < _scanTimes; i++)
            {
                for (var j = 0; j < KeyCount; j++)
                {
                    keyData[j] += GetRefCountData(reader.ReadByte(), reader.ReadByte());
                }

                for (var j = 0; j < GroupCount; j++)
                {
                    groupData[j] += GetRefCountData(reader.ReadByte(), reader.ReadByte());
                }

                inKeyData += GetRefCountData(reader.ReadByte(), reader.ReadByte());

                reader.BaseStream.Seek(DataOffset, SeekOrigin.Current);
            }

            for (var i = 0; i < _keyNumber; i++)
            {
                // Integer division truncates: 100, 101 and 103 over 3 scans give 101. Only the
                // first _keyNumber keys get a value, while all four groups and in-key always do.
                guiInfo.KeyInfoList[i].Background = keyData[i] / _scanTimes;
            }
            for (var i = 0; i < GroupCount; i++)
            {
                guiInfo.GroupInfoList[i].Background = groupData[i] / _scanTimes;
            }
            guiInfo.InKeyValue = inKeyData / _scanTimes;
        }

        private static void ProcessTouchData(BinaryReader reader, T9xGuiInfo guiInfo)
        {
            // Key i's block holds _scanTimes records, of which only key i's own channel is
            // averaged; group i takes its touch value from the same block for the first four keys.
            // The arrays restart for each key.
            for (var i = 0; i < _keyNumber; i++)
            {
                var keyData = new int[KeyCount];
                var groupData = new int[GroupCount];
                for (var j = 0; j < _scanTimes; j++)
                {
                    for (var k = 0; k < KeyCount; k++)
                    {
                        keyData[k] += GetRefCountData(reader.ReadByte(), reader.ReadByte());
                    }

                    for (var k = 0; k < GroupCount; k++)
                    {
                        groupData[k] += GetRefCountData(reader.ReadByte(), reader.ReadByte());
                    }

                    // skip the InKey count, as the background record does
                    reader.BaseStream.Seek(2 + DataOffset, SeekOrigin.Current);
                }

                guiInfo.KeyInfoList[i].TouchValue = keyData[i] / _scanTimes;
                if (i < GroupCount)
                {
                    guiInfo.GroupInfoList[i].TouchValue = groupData[i] / _scanTimes;
                }
            }
        }

        /// <summary>
        /// Keeps the top five bits of lowByte and the low seven bits of highByte, giving a 12-bit
        /// result from 0 to 4095. Example: low 0xF8 gives 31, high 0x01 gives 32, and the result is
        /// 63.
        /// </summary>
        private static int GetRefCountData(byte lowByte, byte highByte)
        {
            var lowBits = lowByte >> 3;
            var highBits = highByte & 0x7F;

            return lowBits | (highBits << 5);
        }

        #endregion
    }
}
