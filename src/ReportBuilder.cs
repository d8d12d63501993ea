using System.Xml;
using ATSIICore;
using ATSIICore.Report;

namespace Report
{
    /// <summary>
    /// Builds the standards report through a ReportBuilderHelper made for each report, calling
    /// its steps in the order their comments require.
    /// </summary>
    public class ReportBuilder : IReportBuilder
    {
        private readonly DBJobInformationDataSource jobInformationDataSource;
        private readonly IDBJobReportDataSource jobReportDataSource;
        private readonly IJobColorResultsAverager jobColorResultsAverager;
        private readonly IJobColorResultCalculator jobColorResultCalculator;
        private ReportBuilderHelper helper;

        public ReportBuilder(DBJobInformationDataSource jobInformationDataSource, IDBJobReportDataSource jobReportDataSource,
            IJobColorResultsAverager jobColorResultsAverager, IJobColorResultCalculator jobColorResultCalculator)
        {
            this.jobInformationDataSource = jobInformationDataSource;
            this.jobReportDataSource = jobReportDataSource;
            this.jobColorResultsAverager = jobColorResultsAverager;
            this.jobColorResultCalculator = jobColorResultCalculator;
        }

        public void PrepareForReport(string reportName)
        {
            helper = new ReportBuilderHelper(reportName, jobInformationDataSource, jobReportDataSource, jobColorResultsAverager, jobColorResultCalculator);
        }

        public XmlDocument GenerateReport(int jobId, Set attributes)
        {
            helper.InitReport(jobId, attributes);
            // The patch map comes before every step that looks colour names up in it.
            helper.CreateColorPatchMap();
            helper.CreateCommonElements();
            // Inks before the attribute elements, whose display colours are found by ink number.
            helper.CreateFrontSheetInformation();
            helper.CreateBackSheetInformation();
            helper.CreateAllColorElements(true);
            helper.CreateAllColorElements(false);
            helper.CalculateJobStatistics();
            helper.CreateAllAttributeElements();
            // Last, so that every failure flag set by the steps above is written.
            helper.CreateJobStatusElement();
            return helper.GetXmlDocument();
        }
    }
}
