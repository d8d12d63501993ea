using System.Xml;
using ATSIICore.Report;

namespace Report
{
    /// <summary>
    /// Builds a report's XML for one job; PrepareForReport must run before GenerateReport.
    /// </summary>
    public interface IReportBuilder
    {
        void PrepareForReport(string reportName);
        XmlDocument GenerateReport(int jobId, Set attributes);
    }
}
