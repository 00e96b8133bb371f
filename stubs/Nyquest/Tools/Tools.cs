// Stand-in for the maker's tool launcher (Nyquest.Tools): NYASM, Q-Writer and NYIDE are external
// programs that are not installed here, so no tool is ever found. TempFileManager does its work for real.
using System;
using System.Collections.Generic;
using System.IO;

namespace Nyquest.Tools
{
    public enum ToolId
    {
        Invalidator,
        Nyasm,
        Writer,
        NYIDE
    }

    public enum MaskRomId
    {
        Unknown,
        NY9TS02A
    }

    public class ToolVersion
    {
        public int MajorNumber { get; set; }

        public int MinorNumber { get; set; }
    }

    public interface IInvokeParameter
    {
    }

    public class DefaultInvokeParameter : IInvokeParameter
    {
        public DefaultInvokeParameter(string[] arguments)
        {
        }
    }

    public interface IToolInfo
    {
        string InstallDir { get; }

        ToolVersion Version { get; }

        void Invoke(IInvokeParameter parameter);

        void WaitForExit();
    }

    public static class ToolInfoManager
    {
        /// <summary>
        /// 取得已安裝工具的資訊; 這裡沒有安裝任何工具
        /// </summary>
        public static bool TryGetInfo(ToolId id, out IToolInfo info)
        {
            info = null;
            return false;
        }
    }

    /// <summary>
    /// 建置時使用的暫存資料夾: 每次建置一個新資料夾, Cleanup 清除先前留下的資料夾
    /// </summary>
    public static class TempFileManager
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "Nyquest", "Q-Touch");

        private static readonly List<string> InUse = new List<string>();

        public static string GetTempDirectory()
        {
            var path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            InUse.Add(path);
            return path;
        }

        public static void Cleanup()
        {
            foreach (var path in Directory.GetDirectories(Root))
            {
                if (!InUse.Contains(path))
                {
                    Directory.Delete(path, true);
                }
            }

            InUse.RemoveAll(path => !Directory.Exists(path));
        }
    }
}

namespace Nyquest.Tools.Nyasm
{
    public class NyasmInvokeParameter : IInvokeParameter
    {
        public NyasmInvokeParameter(string sourceFile, string clientName)
        {
        }

        public MaskRomId IcBody { get; set; }

        public bool GenerateHtml { get; set; }

        public bool OutputRiff { get; set; }
    }
}

namespace Nyquest.Tools.QWriter
{
    public class QWriterInvokeParameter : IInvokeParameter
    {
        public QWriterInvokeParameter(string binFile)
        {
        }
    }
}
