namespace QTouch.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// 強型別資源類別 (Properties\Resources.resx)
    /// </summary>
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("QTouch.Properties.Resources", typeof(Resources).Assembly);
                }

                return _resourceManager;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string timesCellString
        {
            get { return ResourceManager.GetString("timesCellString", Culture); }
        }

        internal static string normalCellString
        {
            get { return ResourceManager.GetString("normalCellString", Culture); }
        }

        internal static string touchedCellString
        {
            get { return ResourceManager.GetString("touchedCellString", Culture); }
        }

        internal static string disabledCellString
        {
            get { return ResourceManager.GetString("disabledCellString", Culture); }
        }
    }
}
