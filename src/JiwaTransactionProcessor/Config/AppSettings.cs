/*
 * BaseSettings gives typed Read and Write calls over a key-value provider for one fixed section,
 * turning every value to and from text. AppSettings builds the application's folder and file paths
 * and keeps the database connection values in the "Server" section of its config file. Save passes
 * through to the provider, so persisting writes is up to that call.
 */
using System;
using System.IO;

namespace JiwaTransactionProcessor.Config
{ 
    public class BaseSettings
    {
        IKeyValueStoreProvider _provider;        
        private string _section;

        public BaseSettings(string section, IKeyValueStoreProvider provider)
        {
            _section = section;
            _provider = provider;
        }

        /// <summary>
        /// A DateTime is kept as its OLE Automation date number in text. This means a value stored
        /// by Write(DateTime) reads back through the same conversion.
        /// </summary>
        public DateTime Read(String name, DateTime defaultVal)
        {
            string sVal = Read(name, defaultVal.ToOADate().ToString());
            double dVal = defaultVal.ToOADate();
            Double.TryParse(sVal, out dVal);
            return DateTime.FromOADate(dVal);
        }

        public int Read(String name, int defaultVal)
        {
            string sVal = Read(name, defaultVal.ToString());
            int dVal = defaultVal;
            int.TryParse(sVal, out dVal);
            return dVal;
        }

        public bool Read(String name, bool defaultVal)
        {
            string sVal = Read(name, defaultVal.ToString());
            bool bVal = defaultVal;
            Boolean.TryParse(sVal, out bVal);
            return bVal;
        }

        public void Write(String name, DateTime value)
        {
            Write(name, value.ToOADate().ToString());
        }

        public void Write(String name, int value)
        {
            Write(name, value.ToString());
        }

        public void Write(String name, bool value)
        {
            Write(name, value.ToString());
        }

        /// <summary>
        /// Only a null from the provider counts as missing and yields defaultVal. A stored empty
        /// string is returned as it is.
        /// </summary>
        public String Read(String name, String defaultVal)
        {
            var rv = _provider.ReadValue(_section, name);
            return (rv == null) ? defaultVal : rv;
        }

        public void Write(String name, String value)
        {
            _provider.WriteValue(_section, name, value);
        }

        public void Save()
        {
            _provider.Save();
        }
    }

    
    public class AppSettings : BaseSettings
    {
        /// <summary>
        /// For example, title T gives SettingsFolder + "T.config".
        /// </summary>
        public static string ConfigFileName
        {
            get { return SettingsFolder + AppInfo.Title + ".config"; }
        }

        public static string LogConfigFileName
        {
            get { return SettingsFolder + "Logger.config"; }
        }

        public static string LogFileName
        {
            get { return SettingsFolder + AppInfo.Title + ".log"; }
        }

        public static string TransactionDataFile
        {
            get { return SettingsFolder + "Transactions.log"; }
        }

        //Application and user file
        public static string UserSettings
        {
            get { return UserSettingsFolder + "UserSettings.ini"; }
        }


        /// <summary>
        /// Builds CommonApplicationData\Company\Product\ and creates the folder if it does not
        /// exist. Every path property except UserSettings is built on this one, so reading any of
        /// them can create the folder.
        /// </summary>
        public static string SettingsFolder
        {
            get
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                @"\" + AppInfo.CompanyName + @"\" + AppInfo.Product + @"\";
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return folder;
            }
        }

        /// <summary>
        /// The per-user counterpart under LocalApplicationData, used only by UserSettings. It is
        /// created the same way on access.
        /// </summary>
        public static string UserSettingsFolder
        {
            get
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                @"\" + AppInfo.CompanyName + @"\" + AppInfo.Product + @"\";
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return folder;
            }
        }

        //Application Settings
        const string _Database = "JiwaDemo";         
        /// <summary>
        /// Defaults returned by Database and Server when the config file has no such key.
        /// </summary>
        const string _Server = @".\sqlexpress";

        /// <summary>
        /// A missing config file is not an error: every value then takes its default.
        /// </summary>
        public AppSettings()
            : base("Server",new IniFileLight(ConfigFileName))
        {
        }

        /// <summary>
        /// Each connection property reads and writes one key under the "Server" section passed to
        /// the base constructor.
        /// </summary>
        public string Database
        {
            get { return Read("Database", _Database); }
            set { Write("Database", value); }
        }
        
        public string Server
        {
            get { return Read("Server", _Server); }
            set { Write("Server", value); }
        }

        public String UserName
        {
            get { return Read("UserName", "Admin"); }
            set { Write("UserName", value); }
        }

        public String Password
        {
            get { return Read("Password", "password"); }
            set { Write("Password", value); }
        }        
    }
}
