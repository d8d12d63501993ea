/*
 * Declares how an XML report document is assembled, with separate front and back sheet elements
 * plus color and value elements.
 */
using System.Xml;

namespace Report
{
    public interface IReportBuilderHelper
    {
        XmlElement CreateValueElement(string elementName, string value);
        void CreateAllColorElements(bool isFront);

        void CreateFrontSheetInformation();
        void CreateBackSheetInformation();

        XmlDocument GetXmlDocument();
        XmlElement FrontElement { get; }
        XmlElement BackElement { get; }
    }
}
