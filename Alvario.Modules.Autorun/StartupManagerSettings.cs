/*
 * Supplies the relative directory path where autorun XML data is saved. Default is created on
 * first access, and an instance whose XmlSaveDirPath is null falls back to Default's value.
 */
namespace Alvario.Modules.Autorun
{
    public class StartupManagerSettings
    {
        #region private
        private static StartupManagerSettings defaultSettings;

        private string xmlSaveDirPath;        

        #endregion
        #region properties

        public static StartupManagerSettings Default
        {
            get
            {
                if (defaultSettings == null)
                {
                    defaultSettings = new StartupManagerSettings()
                    {
                        XmlSaveDirPath = @"Installer\Data\SaS_Statup\Startup"
                    };
                }
                return defaultSettings;
            }
        }

        public string XmlSaveDirPath
        {
            // Default sets its path in its own initializer, so this fallback never loops back on
            // itself.
            get { return this.xmlSaveDirPath ?? (this.xmlSaveDirPath = Default.XmlSaveDirPath); }
            set { this.xmlSaveDirPath = value; }
        }
        #endregion
    }
}
