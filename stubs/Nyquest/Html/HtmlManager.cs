// Replacement for the maker's check list generator (Nyquest.Bin.Html): writes a small HTML
// check list page of a built .bin file (name, size, checksum).
using System.IO;
using System.Linq;
using System.Text;
using Nyquest.Tools;

namespace Nyquest.Bin.Html
{
    public class CheckListConfig
    {
        public CheckListConfig(string templateFile, ToolId tool)
        {
        }

        public string ForceClientName { get; set; }
    }

    public static class HtmlManager
    {
        public static void GenerateHtml(string binFile, string htmlFile, CheckListConfig config)
        {
            var data = File.ReadAllBytes(binFile);
            var checksum = data.Aggregate(0, (sum, b) => (sum + b) & 0xFFFF);
            var html = new StringBuilder();
            html.AppendLine("<html><head><title>Check List</title></head><body><table border=\"1\">");
            html.AppendFormat("<tr><td>Client</td><td>{0}</td></tr>\n", config.ForceClientName);
            html.AppendFormat("<tr><td>File</td><td>{0}</td></tr>\n", Path.GetFileName(binFile));
            html.AppendFormat("<tr><td>Size</td><td>{0} bytes</td></tr>\n", data.Length);
            html.AppendFormat("<tr><td>Checksum</td><td>0x{0:X4}</td></tr>\n", checksum);
            html.AppendLine("</table></body></html>");
            File.WriteAllText(htmlFile, html.ToString());
        }
    }
}
