/*
 * Deletes and recreates an empty image folder for one report, under the machine-wide common
 * application data folder plus a fixed subfolder. It records both the report-relative name and the
 * absolute path. All path joining and directory work goes through the injected file utility.
 * BuildImageFolder must run before either property is read, or they return null.
 */
using System;
using AlraLio.Utility.FileIO;

namespace Report
{
    public class ReportStructureBuilder : IReportStructureBuilder
    {
        private readonly IFileUtility fileUtility;

        private string imageFolderRelative;

        private string imageFolderAbsolute;

        public ReportStructureBuilder(IFileUtility fileUtility)
        {
            this.fileUtility = fileUtility;
        }

        /// <summary>
        /// Any existing folder of that name is deleted recursively before being recreated, so files
        /// from an earlier run do not survive. For example, "TestReport" gives
        /// CommonApplicationData\&lt;fixed subfolder&gt;\TestReport.
        /// </summary>
        public void BuildImageFolder(string reportName)
        {
            // The relative path is the report name as given, not a path below anything else.
            this.imageFolderRelative = reportName;

            string commonApplicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string baseFolderIntelliTrax = fileUtility.CombinePath(commonApplicationDataFolder, @"X-Rite\IntelliTrax");
            this.imageFolderAbsolute = fileUtility.CombinePath(baseFolderIntelliTrax, this.imageFolderRelative);
            if (fileUtility.DirectoryExists(this.imageFolderAbsolute))
            {
                fileUtility.DeleteDirectory(this.imageFolderAbsolute, true);
            }

            fileUtility.CreateDirectory(this.imageFolderAbsolute);
        }

        public string ImageFolderRelative
        {
            get
            {
                return this.imageFolderRelative;
            }
        }

        public string ImageFolderAbsolute
        {
            get
            {
                return this.imageFolderAbsolute;
            }
        }
    }
}
