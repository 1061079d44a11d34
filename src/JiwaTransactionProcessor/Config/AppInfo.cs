using System;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;

namespace JiwaTransactionProcessor.Config
{
    public static class AppInfo
    {
        /// <summary>
        /// Uses the title attribute unless it is missing or empty. In that case it falls back to
        /// the executable's file name without its extension, taken from CodeBase.
        /// </summary>
        public static string Title
        {
            get
            {
                object[] attributes =
                    Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                return Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().CodeBase);
            }
        }

        public static string Version
        {
            get
            {
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }

        public static string AppId
        {
            get
            {
                // Returns the assembly's GuidAttribute value, or an empty string when there is
                // none.
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((GuidAttribute)attributes[0]).Value;
            }
        }

        public static string Description
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(
                                                               typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public static string Product
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(
                                                              typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "No product name";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public static string Copyright
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(
                                                         typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "Not Defined";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public static string Updated
        {
            get
            {
                try
                {
                    string codeBase = Assembly.GetEntryAssembly().CodeBase;
                    if (codeBase.StartsWith("file://"))
                        codeBase = codeBase.Substring(8);
                    FileInfo fi = new FileInfo(codeBase);
                    DateTime lastModified = fi.LastWriteTime;
                    return lastModified.ToString("dd MMM yyyy HH:mm");
                }
                catch (Exception)
                {
                    return "n/a";
                }
            }
        }

        public static string CompanyName
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(
                                                             typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "No Name";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        public static string BaseRegistyKey
        {
            get
            {
                // With company X and product Y, this gives SOFTWARE\X\Y.
                return @"SOFTWARE\" + CompanyName + @"\" + Product;
            }
        }
    }
}
