using System.IO;
using System.Xml;
using System.Reflection;
using System.Drawing;

using XRite.Utility;
using XRite.IO;
using XRite.Localization;
using XRite.Collections;
using ATSIICore;
using ATSIICore.Report;

namespace Report
{
    /// <summary>
    /// The <c>ReportBuilderCommon</c> is a report building element which shares common elements of all
    /// report types: the title, the header, and placement of the Job Summary section.
    /// </summary>
    public class ReportBuilderCommon : IReportBuilderCommon
    {
        /// <summary>
        /// The <c>helper</c> class to help in building this report element
        /// </summary>
        readonly IReportBuilderHelper builderHelper;

        /// <summary>
        /// Structure builder for image folder
        /// </summary>
        readonly IReportStructureBuilder structureBuilder;

        /// <summary>
        /// Holds the front and back job rows that GenerateReport stores, so AddSideHeader,
        /// AddColorSections and GetJobInformationRow read the same rows later.
        /// </summary>
        readonly IReportDataManager dataManager;

        /// <summary>
        /// The elementName string
        /// </summary>
        readonly string elementName;

        /// <summary>
        /// A system utility class
        /// </summary>
        readonly IFileUtility fileUtility;

        /// <summary>
        /// Information from the database
        /// </summary>
        readonly DBJobInformationDataSource jobInformationDataSource;

        /// <summary>
        /// Strings used for naming tags and their attributes
        /// </summary>
        readonly IResourceBundle resources;

        /// <summary>
        /// Needed for system calls (resource streams and images)
        /// </summary>
        readonly ISystemHelper systemHelper;

        /// <summary>
        /// The xmlDocument provides factory methods for creating nodes and elements.
        /// </summary>
        readonly XmlDocument xmlDocument;

        /// <summary>
        /// A class that simplifies using the xmlDocument
        /// </summary>
        readonly IXmlHelper xmlHelper;

        /// <summary>
        /// Initializes a new instance of the <c>ReportBuilderCommon</c> class.
        /// </summary>
        /// <param name="helper">An <c>IReportBuilderHelper</c> which helps with constructing this class</param>
        /// <param name="structureBuilder">An <c>IReportStructureBuilder</c> helps with constructing this class</param>
        /// <param name="xmlHelper">An <c>IXmlHelper</c> which helps with constructing this class</param>
        /// <param name="jobInformationDataSource">An <c>DBJobInformationDataSource</c> which holds job information</param>
        /// <param name="dataManager">An <c>IReportDataManager</c> which holds the front and back rows</param>
        /// <param name="xmlDocument">An <c>XmlDocument</c> which is being built into a report</param>
        /// <param name="resources">An <c>IResourceBundle</c> containing report resources</param>
        /// <param name="fileUtility">An <c>IFileUtility</c></param>
        /// <param name="systemHelper">An <c>ISystemHelper</c></param>
        /// <param name="elementName">The <c>string</c> name for this element</param>
        public ReportBuilderCommon(IReportBuilderHelper helper, IReportStructureBuilder structureBuilder,
            IXmlHelper xmlHelper, DBJobInformationDataSource jobInformationDataSource, IReportDataManager dataManager, XmlDocument xmlDocument,
            IResourceBundle resources, IFileUtility fileUtility, ISystemHelper systemHelper, string elementName)
        {
            // Arguments are stored as given with no null checks, so a null dependency only fails
            // when a method first uses it.
            this.builderHelper = helper;
            this.structureBuilder = structureBuilder;
            this.xmlHelper = xmlHelper;
            this.jobInformationDataSource = jobInformationDataSource;
            this.dataManager = dataManager;
            this.xmlDocument = xmlDocument;
            this.resources = resources;
            this.fileUtility = fileUtility;
            this.systemHelper = systemHelper;
            this.elementName = elementName;
        }

        #region IReportBuilderCommon Members

        /// <summary>
        /// The <c>GenerateReport</c> method builds a XmlNode representing this element of the report
        /// </summary>
        /// <param name="jobId">The <c>integer</c> id of the job to report.</param>
        /// <param name="attributes">A <c>Set</c> containing the attributes to further identify the job</param>
        /// <returns>An <c>XmlNode</c> that represents this portion of the report</returns>
        public XmlElement GenerateReport(int jobId, Set attributes)
        {
            // Create and fill root node
            XmlElement root = xmlDocument.CreateElement(elementName);

            // The title element's name is derived from elementName; with "elementName" it becomes
            // "elementName_text".
            xmlHelper.AppendChildToNode(root, builderHelper.CreateValueElement(elementName + "_text", resources.GetTranslatedString("name")));

            // The logo is optional. When the bundle has no "logoFile" key, neither the icon
            // element nor its alt element is written.
            if (resources.KeyExists("logoFile"))  // the logo is not required
            {
                // The path is built from the relative image folder, so the report can refer to the
                // logo from its own location. SaveIconFromResources writes the same file name
                // under the absolute folder.
                string logoRelativePath = fileUtility.CombinePath(structureBuilder.ImageFolderRelative, resources.GetTranslatedString("logoFile"));
                xmlHelper.AppendChildToNode(root, builderHelper.CreateValueElement(elementName + "_icon", logoRelativePath));
                // The alt element is always written with an empty value whenever the icon element
                // is present.
                xmlHelper.AppendChildToNode(root, builderHelper.CreateValueElement(elementName + "_icon_alt", ""));
            }

            // This element name is fixed and does not use elementName, unlike the title and icon
            // elements.
            xmlHelper.AppendChildToNode(root, builderHelper.CreateValueElement("JobSummary_text", resources.GetTranslatedString("Job Summary")));

            // sets the front and back rows
            IJobInformationRow frontRow = jobInformationDataSource.ReadJobInformationRow(jobId, true);
            // Both rows are stored here, and AddSideHeader and AddColorSections read them back
            // later. Those methods therefore depend on GenerateReport having run first for the
            // same job.
            dataManager.FrontRow = frontRow;
            // The back row may be null for a job with no back side; later callers check for that
            // before using it.
            dataManager.BackRow = jobInformationDataSource.ReadJobInformationRow(jobId, false);

            // Add the Job Report Summary Information to the job report
            xmlHelper.AppendChildToNode(root,builderHelper.GenerateJobInformationElement(frontRow));

            // The returned root is not attached to the document. The caller has to place it.
            return root;
        }

        /// <summary>
        /// The <c>AddSideHeader</c> method adds the side header (either front or back)
        /// to the Top-level node, typically this is called after the GenerateReport method has been called.
        /// </summary>
        /// <param name="front">A <c>bool</c> indicating whether we are adding the front side information or back</param>
        /// <param name="root">An <c>XmlNode</c> for the top-level node, to which to add this to as a child</param>
        /// <returns>An <c>XmlNode</c> that was added</returns>
        public XmlElement AddSideHeader(bool front, XmlElement root)
        {
            XmlElement el;

            // The front row is used without a null check, so the front side is expected to exist
            // after GenerateReport.
            if (front)
            {
                el = builderHelper.GenerateFrontSheetSideInformation(dataManager.FrontRow);
                xmlHelper.AppendChildToNode(root, el);
                return el;
            }

            IJobInformationRow row = dataManager.BackRow;

            // When there is no back side, nothing is appended and null is returned. Callers must
            // allow for a null result.
            if (row != null)
            {
                XmlElement back = builderHelper.GenerateBackSheetSideInformation(row);
                xmlHelper.AppendChildToNode(root, back);
                return back;
            }

            return null;
        }

        /// <summary>
        /// The <c>AddColorSections</c> method adds the color sections (either front or back)
        /// to the Top-level node, typically this is called after the GenerateReport method has been called.
        /// </summary>
        /// <param name="front">A <c>bool</c> indicating whether we are adding the front side information or back</param>
        /// <param name="jobReportRoot">An <c>XmlNode</c> for the top-level node, to which to add this to as a child</param>
        /// <param name="jobId">the <c>integer</c> representing the jobId for this report</param>
        /// <param name="attributes">An <c>Set</c> containing the attributes to further identify the job, such as the
        /// id_Targets, id_DataSets, etc from the openJob.aspx that generated this report</param>
        /// <param name="editor">An <c>IReportEditor</c> representing the logged-in user</param>
        public void AddColorSections(bool front, XmlNode jobReportRoot, int jobId, Set attributes, IReportEditor editor)
        {
            // The front path reads FrontRow.IDEParams directly, so it throws if GenerateReport has
            // not set the front row.
            if (front)
            {
                // front
                xmlHelper.AppendChildToNode(jobReportRoot, builderHelper.GenerateColorsElement(jobId, attributes, dataManager.FrontRow.IDEParams, true, editor));
                return;
            }

            IJobInformationRow row = dataManager.BackRow;
            // With no back row, no color section is added and the method returns silently.
            if (row != null)
            {
                xmlHelper.AppendChildToNode(jobReportRoot, builderHelper.GenerateColorsElement(jobId, attributes, row.IDEParams, false, editor));
            }
        }

        /// <summary>
        /// Copies an embedded image resource to the absolute image folder, using the logo file name
        /// from the resource bundle. The filename argument is not used. Every exception, including
        /// a missing "logoFile" key or a missing resource, is swallowed, so a failed copy leaves
        /// the report with no logo file and reports no error.
        /// </summary>
        public void SaveIconFromResources(string filename, Assembly assembly, string resourceName)
        {
            try
            {
                string imageFolder = structureBuilder.ImageFolderAbsolute;

                string iconPath = fileUtility.CombinePath(imageFolder, resources.GetTranslatedString("logoFile"));
                using (Stream ms = systemHelper.GetResourceStreamFromAssembly(assembly, resourceName))
                using (Image bitmap = systemHelper.CreateBitmap(ms))
                {
                    systemHelper.SaveImage(bitmap, iconPath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the <c>IJobInformationRow</c> for the front or back side of the measurement.
        /// </summary>
        /// <param name="front">True for front, false for back</param>
        /// <returns>An <c>IJobInformationRow</c> for the front or back side measurement</returns>
        public IJobInformationRow GetJobInformationRow(bool front)
        {
            // Returns null for the back side when the job has no back row.
            return front ? dataManager.FrontRow : dataManager.BackRow;
        }

        #endregion

        #region IReportBuilderCommon Members

        /// <summary>
        /// Passes the call on to the structure builder, which owns the image folder that the logo
        /// paths point into.
        /// </summary>
        public void BuildImageFolder(string filename)
        {
            structureBuilder.BuildImageFolder(filename);
        }

        #endregion
    }
}
