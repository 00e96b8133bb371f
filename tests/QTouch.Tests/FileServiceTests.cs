/*
 * Each test gets a fresh temp folder and builds capture .bin files in it: a 256-byte header
 * holding scan times, key number and six version bytes, then 256-byte records whose counts are
 * packed two bytes each. The tests check that FileService.ReadBinFile averages background and
 * touch scans and refuses bad files, and that CopyDirectory copies nested folders. xUnit creates a
 * new instance for each test and calls Dispose after it, so the folder made in the constructor is
 * deleted with its contents when that test ends.
 */
using System;
using System.IO;
using QTouch.Servies;
using Xunit;

namespace QTouch.Tests
{
    public class FileServiceTests : IDisposable
    {
        /// <summary>
        /// The header and every record have this size, so record n starts at byte 256 * (n + 1).
        /// </summary>
        private const int RecordLength = 256;

        /// <summary>
        /// These six bytes go into header bytes 2 to 7; the malformed-file test changes only the
        /// second byte and expects the file to be refused.
        /// </summary>
        private static readonly byte[] VersionInfo = { 0x20, 0x15, 0x09, 0x30, 0xB1, 0x00 };

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so every instance gets its own
        /// folder and tests running side by side do not share files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "QTouchTests_" + Guid.NewGuid().ToString("N"));

        public FileServiceTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A capture record: 16 key counts, 4 group counts and the InKey count, padded to 256 bytes.
        /// </summary>
        private static byte[] Record(int[] keys, int group, int inKey)
        {
            // Only the first 42 bytes (21 counts of 2 bytes) are written; the rest stays zero.
            // Keys beyond the given array also get zero, and all four groups get the same count.
            var record = new byte[RecordLength];
            var offset = 0;
            for (var i = 0; i < 16; i++)
            {
                offset = PutCount(record, offset, i < keys.Length ? keys[i] : 0);
            }

            for (var i = 0; i < 4; i++)
            {
                offset = PutCount(record, offset, group);
            }

            PutCount(record, offset, inKey);
            return record;
        }

        private static int PutCount(byte[] record, int offset, int count)
        {
            // A count is split into its low 5 bits, shifted up 3 in the first byte, and the next 7
            // bits in the second, so only 0 to 4095 fit and higher bits are lost. For 1000, 1000 &
            // 0x1F = 8 gives 0x40, and 1000 >> 5 = 31 gives 0x1F.
            record[offset] = (byte)((count & 0x1F) << 3);
            record[offset + 1] = (byte)((count >> 5) & 0x7F);
            return offset + 2;
        }

        private string WriteCapture(byte scanTimes, byte keyNumber, byte[] version, params byte[][] records)
        {
            // FileMode.Create replaces an existing file, so each call in one test rewrites the
            // same capture.bin.
            var path = Path.Combine(_folder, "capture.bin");
            using (var stream = new FileStream(path, FileMode.Create))
            {
                var header = new byte[RecordLength];
                header[0] = scanTimes;
                header[1] = keyNumber;
                Array.Copy(version, 0, header, 2, version.Length);
                stream.Write(header, 0, header.Length);
                foreach (var record in records)
                {
                    stream.Write(record, 0, record.Length);
                }
            }

            return path;
        }

        [Fact]
        public void ReadBinFileAveragesBackgroundAndEachKeysOwnTouchScans()
        {
            // With scan times 2, the first two records are background, then two records for each
            // of the two keys, which makes six. Backgrounds are expected to be means, for example
            // (1000 + 1010) / 2 = 1005, and key 1's touch value is (600 + 620) / 2 = 610.
            var path = WriteCapture(2, 2, VersionInfo,
                Record(new[] { 1000, 2000 }, 900, 3000),
                Record(new[] { 1010, 2010 }, 910, 3010),
                // key 1 (PA0) touched twice, then key 2 (PA1) touched twice
                Record(new[] { 600, 2000 }, 500, 3000),
                Record(new[] { 620, 2000 }, 520, 3000),
                Record(new[] { 1000, 1500 }, 700, 3000),
                Record(new[] { 1000, 1540 }, 740, 3000));

            var info = FileService.ReadBinFile(path);

            Assert.Equal(1005, info.KeyInfoList[0].Background);
            Assert.Equal(2005, info.KeyInfoList[1].Background);
            Assert.Equal(905, info.GroupInfoList[0].Background);
            Assert.Equal(3005, info.InKeyValue);
            Assert.Equal(610, info.KeyInfoList[0].TouchValue);
            Assert.Equal(1520, info.KeyInfoList[1].TouchValue);
            // 720 is the mean of the group counts 700 and 740 in the two records where key 2 was
            // touched.
            Assert.Equal(720, info.GroupInfoList[1].TouchValue);
            // Key 3 lies beyond the key number 2 and its counts are zero, so its background is
            // expected to be 0.
            Assert.Equal(0, info.KeyInfoList[2].Background);
        }

        [Fact]
        public void ReadBinFileRefusesMissingOrMalformedFiles()
        {
            // A missing file is expected to give ArgumentException, not FileFormatException. The
            // other three cases are zero scan times with no records, a key number of 17, above the
            // 16 a record holds, and a changed version byte.
            Assert.Throws<ArgumentException>(() => FileService.ReadBinFile(Path.Combine(_folder, "none.bin")));
            Assert.Throws<FileFormatException>(() => FileService.ReadBinFile(WriteCapture(0, 2, VersionInfo)));
            Assert.Throws<FileFormatException>(() => FileService.ReadBinFile(WriteCapture(2, 17, VersionInfo)));
            Assert.Throws<FileFormatException>(() => FileService.ReadBinFile(WriteCapture(2, 2, new byte[] { 0x20, 0x16, 0x09, 0x30, 0xB1, 0x00 })));
        }

        [Fact]
        public void ReadBinFileRefusesAFileTooShortForItsScans()
        {
            // These 8 bytes claim 200 scans of 16 keys with no records after them, so the reader
            // is expected to reject the file by its size, with a message containing "too small".
            var path = Path.Combine(_folder, "short.bin");
            var header = new byte[8];
            header[0] = 200;
            header[1] = 16;
            Array.Copy(VersionInfo, 0, header, 2, VersionInfo.Length);
            File.WriteAllBytes(path, header);

            var exception = Assert.Throws<FileFormatException>(() => FileService.ReadBinFile(path));
            Assert.Contains("too small", exception.Message);
        }

        [Fact]
        public void CopyDirectoryCopiesNestedFoldersAndOverwritesFiles()
        {
            // The target already holds main.asm with other text, and lib\inc exists only in the
            // source, so the test covers both overwriting and creating nested folders.
            var source = Path.Combine(_folder, "demo");
            var target = Path.Combine(_folder, "project");
            Directory.CreateDirectory(Path.Combine(source, "lib", "inc"));
            File.WriteAllText(Path.Combine(source, "main.asm"), "new main");
            File.WriteAllText(Path.Combine(source, "lib", "inc", "key.h"), "key");
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(target, "main.asm"), "old main");

            Assert.True(FileService.CopyDirectory(source, target));

            Assert.Equal("new main", File.ReadAllText(Path.Combine(target, "main.asm")));
            Assert.Equal("key", File.ReadAllText(Path.Combine(target, "lib", "inc", "key.h")));
        }
    }
}
