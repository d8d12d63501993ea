// Stand-ins for the host program's configuration classes: real ini files read from one settings
// folder (REPORT_SETTINGS_DIR, else ReportTool under the common application data folder).
// Report.ini is the tool's own ini, LocalMachineConfiguration.ini the machine's configuration.
using System;
using System.IO;

namespace XRite.Utility.Application
{
    public enum EApplicationType { Standard, DensityOnly }
}

namespace XRite.Utility.IniFile
{
    public interface IINIFile
    {
        /// <summary>The value, or null when the file, section or key is missing.</summary>
        string GetIniValue(string section, string key);
    }

    public interface IFormattedINIFile
    {
    }

    /// <summary>An ini file on disk, read afresh on every call; section and key names ignore case.</summary>
    public class IniFile : IINIFile, IFormattedINIFile
    {
        private readonly string fileSpec;

        public IniFile(string fileSpec)
        {
            this.fileSpec = fileSpec;
        }

        public string GetIniValue(string section, string key)
        {
            if (!File.Exists(fileSpec))
            {
                return null;
            }
            string currentSection = null;
            foreach (string rawLine in File.ReadAllLines(fileSpec))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals > 0 && !line.StartsWith(";") && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return null;
        }

        public string GetIniValue(string section, string key, string defaultValue)
        {
            return GetIniValue(section, key) ?? defaultValue;
        }

        /// <summary>true/1/yes and false/0/no, in any case; anything else gives the default.</summary>
        public bool GetBool(string section, string key, bool defaultValue)
        {
            switch ((GetIniValue(section, key) ?? "").ToLowerInvariant())
            {
                case "true": case "1": case "yes": return true;
                case "false": case "0": case "no": return false;
                default: return defaultValue;
            }
        }
    }

    public class INIFileFactory
    {
        private readonly XRite.Utility.FileLocationHelper fileLocationHelper;

        public INIFileFactory(XRite.Utility.FileLocationHelper fileLocationHelper)
        {
            this.fileLocationHelper = fileLocationHelper;
        }

        public string GetIniFileSpec(string fileName)
        {
            return Path.Combine(fileLocationHelper.ConfigurationFolder, fileName);
        }
    }
}

namespace XRite.Utility
{
    using XRite.Utility.Application;

    /// <summary>Where the configuration files lie: one settings folder for every application type here.</summary>
    public class FileLocationHelper
    {
        public FileLocationHelper(bool isBelreroApplication, EApplicationType applicationType, bool isDensityOnlyScanner)
        {
        }

        public string ConfigurationFolder
        {
            get { return SettingsFolder; }
        }

        public static string SettingsFolder
        {
            get
            {
                return Environment.GetEnvironmentVariable("REPORT_SETTINGS_DIR")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ReportTool");
            }
        }

        public static string ToolIniFileSpec
        {
            get { return Path.Combine(SettingsFolder, "Report.ini"); }
        }

        public const string LocalMachineConfigurationFileName = "LocalMachineConfiguration.ini";

        public static string LocalMachineConfigurationFileSpec
        {
            get { return Path.Combine(SettingsFolder, LocalMachineConfigurationFileName); }
        }
    }
}

namespace PressToolOptionsEditor
{
    using XRite.Utility.IniFile;

    public class LocalMachineConfigurationToolIniFile : IniFile
    {
        public LocalMachineConfigurationToolIniFile(INIFileFactory iniFileFactory)
            : base(iniFileFactory.GetIniFileSpec(XRite.Utility.FileLocationHelper.LocalMachineConfigurationFileName))
        {
        }
    }
}

namespace ATSIICore.Util
{
    using XRite.Utility;
    using XRite.Utility.Application;
    using XRite.Utility.IniFile;

    /// <summary>The application type that the machine's configuration names ([application] type).</summary>
    public class ApplicationTypeModel
    {
        public EApplicationType ApplicationType
        {
            get
            {
                EApplicationType type;
                string value = new IniFile(FileLocationHelper.LocalMachineConfigurationFileSpec).GetIniValue("application", "type");
                return Enum.TryParse(value, true, out type) ? type : EApplicationType.Standard;
            }
        }
    }

    /// <summary>Whether this machine runs the alternative application ([application] belrero).</summary>
    public class BelreroApplicationLevel
    {
        public bool IsBelrero
        {
            get { return new IniFile(FileLocationHelper.LocalMachineConfigurationFileSpec).GetBool("application", "belrero", false); }
        }
    }

    public class AUIUtility
    {
        private readonly BelreroApplicationLevel level;

        public AUIUtility(BelreroApplicationLevel level, EApplicationType applicationType)
        {
            this.level = level;
        }

        public bool IsBelreroApplication()
        {
            return level.IsBelrero;
        }
    }

    public class ConfigurationSettings
    {
        private readonly EApplicationType applicationType;

        public ConfigurationSettings(EApplicationType applicationType)
        {
            this.applicationType = applicationType;
        }

        public bool IsDensityOnly()
        {
            return applicationType == EApplicationType.DensityOnly;
        }
    }

    public static class ConfigurationSettingsFactory
    {
        public static ConfigurationSettings GetConfigurationSettings(EApplicationType applicationType)
        {
            return new ConfigurationSettings(applicationType);
        }
    }
}

namespace AlraLio.Utility.IniFile
{
    using XRite.Utility;

    public class INIFileFactory
    {
        /// <summary>[Report] FileWriterDirectory of the tool's ini, else Output in the settings folder.</summary>
        public virtual string GetDefaultFileWriterDirectory()
        {
            return new XRite.Utility.IniFile.IniFile(FileLocationHelper.ToolIniFileSpec).GetIniValue("Report", "FileWriterDirectory",
                Path.Combine(FileLocationHelper.SettingsFolder, "Output"));
        }
    }
}
