/*
 * Contract for building a job's XML report from an attribute set, with front and back side headers
 * and color sections, saving embedded resources and setting up an image folder.
 */
using System.Reflection;
using System.Xml;
using ATSIICore.Report;
namespace Report
{
    public interface IReportBuilderCommon
    {
        XmlElement GenerateReport(int jobId, Set attributes);
        XmlElement AddSideHeader(bool front, XmlElement root);
        void AddColorSections(bool front, XmlNode jobReportRoot, int jobId, Set attributes, IReportEditor editor);
        void SaveIconFromResources(string filename, Assembly assembly, string resourceName);
        IJobInformationRow GetJobInformationRow(bool front);
        void BuildImageFolder(string filename);
    }
}
