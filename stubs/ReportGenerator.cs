// Stand-in for the host program's report renderer: it builds the set of ticked attributes, asks
// for the report's XML, saves it as the data file and writes a plain PDF that lists the report's
// data (no report template is rendered).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using GenericGUI;
using XRite.Utility;
using XRite.Utility.IniFile;

namespace ATSIICore.Report
{
    /// <summary>A set of attribute types.</summary>
    public class Set : HashSet<object>
    {
    }

    public interface IReportEditor
    {
    }

    public delegate XmlDocument GetReportDelegate(Set attributes);

    public class ReportGenerator
    {
        public ReportGenerator(string reportName)
        {
            ReportName = reportName;
        }

        public string ReportName { get; private set; }

        /// <summary>The PDF last written.</summary>
        public string ReportFileName { get; private set; }

        /// <summary>The PDF goes to [Report] ReportsFolder of the tool's ini, else Reports in the settings folder.</summary>
        public void GenerateReport(string destinationFilename, string suffix, Dictionary<EAttributeType, bool> reportOptions, GetReportDelegate getXmlReport,
            string reportTemplateFilename, string dataFileSpec, ShowerWaitDialog shower)
        {
            shower.ShowWait("Generating " + ReportName + "...");
            try
            {
                Set attributes = new Set();
                foreach (KeyValuePair<EAttributeType, bool> option in reportOptions)
                {
                    if (option.Value)
                    {
                        attributes.Add(option.Key);
                    }
                }
                XmlDocument report = getXmlReport(attributes);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dataFileSpec)));
                report.Save(dataFileSpec);

                string reportsFolder = new IniFile(FileLocationHelper.ToolIniFileSpec).GetIniValue("Report", "ReportsFolder",
                    Path.Combine(FileLocationHelper.SettingsFolder, "Reports"));
                Directory.CreateDirectory(reportsFolder);
                ReportFileName = Path.Combine(reportsFolder, destinationFilename);
                List<string> lines = new List<string>();
                AddLines(report.DocumentElement, "", lines);
                WritePdf(ReportFileName, ReportName, lines);
            }
            finally
            {
                shower.HideWait();
            }
        }

        /// <summary>One "path: text" line for each element that holds text.</summary>
        private static void AddLines(XmlElement element, string path, List<string> lines)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                XmlElement childElement = child as XmlElement;
                if (childElement == null)
                {
                    continue;
                }
                string childPath = path + "/" + childElement.Name;
                if (childElement.HasChildNodes && childElement.FirstChild is XmlText)
                {
                    lines.Add(childPath.Substring(1) + ": " + childElement.InnerText);
                }
                else
                {
                    AddLines(childElement, childPath, lines);
                }
            }
        }

        /// <summary>A PDF of A4 pages of Courier text, 60 lines a page.</summary>
        private static void WritePdf(string fileSpec, string title, List<string> lines)
        {
            const int linesPerPage = 60;
            int pageCount = Math.Max(1, (lines.Count + linesPerPage - 1) / linesPerPage);
            List<string> objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>" };
            StringBuilder kids = new StringBuilder();
            for (int page = 0; page < pageCount; page++)
            {
                StringBuilder content = new StringBuilder("BT /F1 9 Tf 11 TL 40 800 Td (" + Escape(title) + ") Tj T* T*");
                for (int i = page * linesPerPage; i < Math.Min(lines.Count, (page + 1) * linesPerPage); i++)
                {
                    content.Append(" (" + Escape(lines[i]) + ") '");
                }
                content.Append(" ET");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Append(objects.Count + " 0 R ");
            }
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + pageCount + " >>";

            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            using (FileStream stream = File.Create(fileSpec))
            {
                List<long> offsets = new List<long>();
                Write(stream, latin1, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(stream.Position);
                    Write(stream, latin1, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                }
                long xref = stream.Position;
                StringBuilder trailer = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                {
                    trailer.Append(offset.ToString("D10") + " 00000 n \n");
                }
                trailer.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                Write(stream, latin1, trailer.ToString());
            }
        }

        /// <summary>PDF string text: brackets and backslashes escaped, characters outside Latin-1 as '?'.</summary>
        private static string Escape(string text)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\') escaped.Append('\\');
                escaped.Append(c > 255 ? '?' : c);
            }
            return escaped.ToString();
        }

        private static void Write(Stream stream, Encoding encoding, string text)
        {
            byte[] bytes = encoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
