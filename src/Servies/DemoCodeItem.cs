/*
 * Describes one demo code package: its name and path, accumulated QTouch header text, IO settings
 * and option groups, plus optional calibration, data-scope and background-update settings.
 */
using System.Collections.Generic;
using System.Text;

namespace QTouch.Servies
{
    public class DemoCodeItem
    {
        public DemoCodeItem(string name, string path)
        {
            Name = name;
            DemoCodePath = path;
            // Created here so they are never null, and filled in place since their setters are
            // private; SupportSimulation starts true and the three settings objects start null.
            QTouchHeaderContent = new StringBuilder();
            OptionGroups = new List<OptionGroupItem>();
        }

        public string Name { get; internal set; }

        public string DemoCodePath { get; internal set; }

        public StringBuilder QTouchHeaderContent { get; private set; }

        public IoSettings IoSettings { get; } = new IoSettings();
        
        public List<OptionGroupItem> OptionGroups { get; private set; }

        public bool SupportSimulation { get; set; } = true;

        public CalibrationBinSettings CalibrationBinSettings { get; set; }

        public DataScopeSettings DataScopeSettings { get; set; }

        public UpdateTouchBackgroundSettings UpdateTouchBackgroundSettings { get; set; }
    }
}
