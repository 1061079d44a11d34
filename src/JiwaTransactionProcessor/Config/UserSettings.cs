using System.Linq;

namespace JiwaTransactionProcessor.Config
{
    /**
     * UserSettings holds settings that the user may change at runtime
     * from the GUI, such as window behaviour
     */
    public class UserSettings : BaseSettings
    {
        /// <summary>
        /// Reads and writes the "Application" section of the ini file at AppSettings.UserSettings.
        /// </summary>
        public UserSettings() : base("Application", new IniFileLight(AppSettings.UserSettings))
        {            
        }
         
        /**
         * whether the window is hidden on startup
         */
        public bool HideOnStartup
        {
            get { return Read("HideOnStartup", false); }
            set { Write("HideOnStartup", value); }
        }

        /**
         * the last saved window position
         */
        public string WindowPosition
        {
            // Empty until a position has been saved.
            get { return Read("WindowPosition", ""); }
            set { Write("WindowPosition", value); }
        }
    }
}
