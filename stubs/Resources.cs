// Stand-ins for the host program's resource bundles: captions and attribute names from one plain
// resource file each (Resources/*.txt, "key=value" lines); a key with no entry gives the key.
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace XRite.Localization
{
    public interface IResourceBundle
    {
        string GetTranslatedString(string key);
    }

    public class ResourceBundle : IResourceBundle
    {
        private readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        public ResourceBundle(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        entries[line.Substring(0, equals)] = line.Substring(equals + 1);
                    }
                }
            }
        }

        public string GetTranslatedString(string key)
        {
            string value;
            return entries.TryGetValue(key, out value) ? value : key;
        }

        public string GetString(string key)
        {
            return GetTranslatedString(key);
        }
    }
}

namespace ATSIICore
{
    using XRite.Localization;

    public class AttributeTypeResourceBundle : ResourceBundle
    {
        public AttributeTypeResourceBundle() : base("EAttributeType.txt")
        {
        }

        public string GetString(EAttributeType attributeType)
        {
            return GetTranslatedString(attributeType.ToString());
        }
    }

    public static class ResourceBundleEAttributeType
    {
        private static readonly AttributeTypeResourceBundle bundle = new AttributeTypeResourceBundle();

        public static AttributeTypeResourceBundle GetResourceBundle()
        {
            return bundle;
        }
    }

    public static class ResourceBundleATSIICore
    {
        private static readonly ResourceBundle bundle = new ResourceBundle("ATSIICore.txt");

        public static ResourceBundle GetResourceBundle()
        {
            return bundle;
        }
    }

    public static class CalibrationSpaceTypeStrings
    {
        public static string GetCalSpaceDescription(string calSpaceType)
        {
            return ResourceBundleATSIICore.GetResourceBundle().GetString(calSpaceType);
        }
    }
}

namespace ATSIICore.Report
{
    using XRite.Localization;

    public static class ResourceBundleReport
    {
        private static readonly ResourceBundle bundle = new ResourceBundle("Report.txt");

        public static IResourceBundle GetResourceBundle()
        {
            return bundle;
        }
    }
}
