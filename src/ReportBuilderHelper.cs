/*
 * Builds an XML report document for one print job by reading job rows, color results, sheet lists,
 * ink wells and color types from the database. It appends elements under a Report root that holds
 * a Top element for the front side and a Bottom element for the back side. InitReport must run
 * first, because it creates the document and resets the per-job flags. The color patch map must be
 * loaded before any method looks a color name up in it, and the ink elements must be written first
 * because they fill the ink-name slots that the density and CTV display-color entries search.
 * Per-side statistics must be calculated before attribute elements are written, and failure flags
 * raised along the way are only read when the JobStatus element is written, so that element comes
 * last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ATSIICore;
using ATSIICore.OutputGenerator;
using System.Data.SqlClient;
using XRite.Utility.DB;
using ATSIICore.Util;
using ATSIICore.Report;
using ATSIICore.Standards.G7;
using XRite.ColorEnumerations;
using XRite.Utility.Colors;
using XRite.Localization;

namespace Report
{
    /// <summary>
    /// Keeps all per-job state in mutable fields, so one instance builds one report at a time.
    /// InitReport resets the failure flags, the job-type flags and the side flags.
    /// CreateColorPatchMap resets the patch map, CreateInkElements resets the ink count, and
    /// CreateAllAttributeElements resets the G7 and CTV counters for each side. The last CTV
    /// display name is not reset anywhere.
    /// </summary>
    public class ReportBuilderHelper : IReportBuilderHelper
    {
        /// <summary>
        /// Written unchanged as the ReportName entry of the Text element.
        /// </summary>
        private readonly string _reportName;
        private readonly ATSIICore.Report.DBJobInformationDataSource _jobInformationDataSource;
        private readonly IDBJobReportDataSource _jobReportDataSource;
        private readonly ATSIICore.Report.IJobColorResultsAverager _jobColorResultsAverager;
        private readonly ATSIICore.IJobColorResultCalculator _jobColorResultCalculator;
        /// <summary>
        /// Created by InitReport. Every element-building method creates its nodes through this
        /// document, so calling any of them before InitReport throws a NullReferenceException.
        /// </summary>
        private XmlDocument _xmlDocument;
        /// <summary>
        /// Row whose project, job, press, time and calibration details fill JobInfo.
        /// CreateCommonElements sets it to the front row, or to the back row when there is no front
        /// row.
        /// </summary>
        private IJobInformationRow _jobInformationRow;
        private XmlElement _xmlRoot;
        /// <summary>
        /// The front side's content goes under the "Top" element and the back side's content under
        /// the "Bottom" element; both are created by InitReport.
        /// </summary>
        private XmlElement _frontElement;
        private XmlElement _backElement;
        /// <summary>
        /// Both start true. They are cleared when a side has no job row or no color data.
        /// CreateJobStatusElement writes their inverses as HideFrontSide and HideBackSide.
        /// </summary>
        private bool _hasFrontData = true;
        private bool _hasBackData = true;
        /// <summary>
        /// Failure flags are raised by CheckJobStatus for either side and are only cleared in
        /// InitReport. One failing entry on the front or back therefore marks the whole job.
        /// </summary>
        private bool _solidInkDensityFailure;
        private bool _trappingFailure;
        private bool _dotGainFailure;
        private bool _ctvFailure;
        private bool _grayBalanceFailure;
        private bool _paperFailure;

        /// <summary>
        /// Job-type flags written to JobStatus. _isNP comes from a job row and _isPL from the ink
        /// wells, while _isG7 and _isISO change only through their setters after InitReport clears
        /// them.
        /// </summary>
        private bool _isG7 = false;
        private bool _isISO = false;
        private bool _isPL = false;
        private bool _isNP = false;
        private int _jobID;
        /// <summary>
        /// Attribute selection passed to the color-data query and to the per-sheet statistics
        /// calculation.
        /// </summary>
        private Set _attributes;
        private string _jobNotes;
        private ATSIICore.Report.IJobInformationRow _frontRow;
        private ATSIICore.Report.IJobInformationRow _backRow;
        /// <summary>
        /// Per-side statistics averaged over sheets by CalculateJobStatistics.
        /// CreateAllAttributeElements iterates these lists, so they must be filled for every side
        /// that has a row.
        /// </summary>
        private List<ATSIICore.Report.ColorAttributeStatistics> _frontJobStats;
        private List<ATSIICore.Report.ColorAttributeStatistics> _backJobStats;
        /// <summary>
        /// Bundle used for every translated label text, fetched once when the instance is created.
        /// </summary>
        private XRite.Localization.IResourceBundle _resources = ATSIICore.Report.ResourceBundleReport.GetResourceBundle();
        /// <summary>
        /// Maps each raw color name of the job to its patch type. Lookups use the indexer, so a
        /// name missing from the map throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, ColorBar.EPatchType> _colorPatch = new Dictionary<string, ColorBar.EPatchType>();

        /// <summary>
        /// Counts of G7CMY, G7K and CTV entries written on the current side, plus the running CTV
        /// block number written as ColorNumber. CreateAllAttributeElements zeroes all four at the
        /// start of each side.
        /// </summary>
        private int _G7CMYCount = 0;
        private int _G7KCount = 0;
        private int _CTVCount = 0;
        private int _CTVcolorNumber = 0;
        /// <summary>
        /// Number of inks read by the last CreateInkElements call. Inks occupy slots 1 to
        /// _inkNumber of the two arrays below, and slot 0 stays unused.
        /// </summary>
        private int _inkNumber = 0;
        private ColorCalculator _colorCalculator = new ColorCalculator();
        /// <summary>
        /// Display name of the CTV block currently open. CreateAttributeElement compares each
        /// entry's name with it to decide when to close that block with a 100-target entry.
        /// </summary>
        private string _lastDisplayName = "";
        /// <summary>
        /// Base ink names by ink number. Each CreateInkElements call overwrites them, so they
        /// always reflect the side that was read last.
        /// </summary>
        string[] _inkName = new string[16];
        /// <summary>
        /// Named display color chosen for each ink number by CreateDensityDisplayColor.
        /// CreateCTVDisplayColor later reads the same slot.
        /// </summary>
        string[] _inkDisplayColor = new string[16];
        /// <summary>
        /// Candidate named colors; FindClosestKnownColor returns the enum name of the one nearest a
        /// target Lab value.
        /// </summary>
        private KnownColor[] knownColors = new KnownColor[]{ KnownColor.Maroon, KnownColor.DarkRed, KnownColor.Brown, KnownColor.Firebrick, KnownColor.Crimson, KnownColor.Red,
                KnownColor.Tomato, KnownColor.Coral, KnownColor.IndianRed, KnownColor.LightCoral, KnownColor.DarkSalmon, KnownColor.Salmon, KnownColor.LightSalmon,
                KnownColor.OrangeRed, KnownColor.DarkOrange, KnownColor.Orange, KnownColor.Gold, KnownColor.DarkGoldenrod, KnownColor.Goldenrod, KnownColor.PaleGoldenrod,
                KnownColor.DarkKhaki, KnownColor.Khaki, KnownColor.Olive, KnownColor.Yellow, KnownColor.YellowGreen, KnownColor.DarkOliveGreen, KnownColor.OliveDrab,
                KnownColor.LawnGreen, KnownColor.Chartreuse, KnownColor.GreenYellow, KnownColor.DarkGreen, KnownColor.Green, KnownColor.ForestGreen, KnownColor.Lime,
                KnownColor.LimeGreen, KnownColor.LightGreen, KnownColor.PaleGreen, KnownColor.DarkSeaGreen, KnownColor.MediumSpringGreen, KnownColor.SpringGreen,
                KnownColor.SeaGreen, KnownColor.MediumAquamarine, KnownColor.MediumSeaGreen, KnownColor.LightSeaGreen, KnownColor.DarkSlateGray, KnownColor.Teal,
                KnownColor.DarkCyan, KnownColor.Aqua, KnownColor.Cyan, KnownColor.LightCyan, KnownColor.DarkTurquoise, KnownColor.Turquoise, KnownColor.MediumTurquoise,
                KnownColor.PaleTurquoise, KnownColor.Aquamarine, KnownColor.PowderBlue, KnownColor.CadetBlue, KnownColor.SteelBlue, KnownColor.CornflowerBlue,
                KnownColor.DeepSkyBlue, KnownColor.DodgerBlue, KnownColor.LightBlue, KnownColor.SkyBlue, KnownColor.LightSkyBlue, KnownColor.MidnightBlue, KnownColor.Navy,
                KnownColor.DarkBlue, KnownColor.MediumBlue, KnownColor.Blue, KnownColor.RoyalBlue, KnownColor.BlueViolet, KnownColor.Indigo, KnownColor.DarkSlateBlue,
                KnownColor.SlateBlue, KnownColor.MediumSlateBlue, KnownColor.MediumPurple, KnownColor.DarkMagenta, KnownColor.DarkViolet, KnownColor.DarkOrchid,
                KnownColor.MediumOrchid, KnownColor.Purple, KnownColor.Thistle, KnownColor.Plum, KnownColor.Violet, KnownColor.Magenta, KnownColor.Orchid, KnownColor.MediumVioletRed,
                KnownColor.PaleVioletRed, KnownColor.DeepPink, KnownColor.HotPink, KnownColor.LightPink, KnownColor.Pink, KnownColor.AntiqueWhite, KnownColor.Beige, KnownColor.Bisque,
                 KnownColor.BlanchedAlmond, KnownColor.Wheat, KnownColor.Cornsilk, KnownColor.LemonChiffon, KnownColor.LightGoldenrodYellow, KnownColor.LightYellow,
                KnownColor.SaddleBrown, KnownColor.Sienna, KnownColor.Chocolate, KnownColor.Peru, KnownColor.SandyBrown, KnownColor.BurlyWood, KnownColor.Tan, KnownColor.RosyBrown,
                 KnownColor.Moccasin, KnownColor.NavajoWhite, KnownColor.PeachPuff, KnownColor.MistyRose, KnownColor.LavenderBlush, KnownColor.Linen, KnownColor.OldLace,
                 KnownColor.PapayaWhip, KnownColor.SeaShell, KnownColor.MintCream, KnownColor.SlateGray, KnownColor.LightSlateGray, KnownColor.LightSteelBlue, KnownColor.Lavender,
                 KnownColor.FloralWhite, KnownColor.AliceBlue, KnownColor.GhostWhite, KnownColor.Honeydew, KnownColor.Ivory, KnownColor.Azure, KnownColor.Snow, KnownColor.Black,
                 KnownColor.DimGray, KnownColor.Gray, KnownColor.DarkGray, KnownColor.Silver, KnownColor.LightGray, KnownColor.Gainsboro, KnownColor.WhiteSmoke, KnownColor.White
            };
        /// <summary>
        /// Row i is read as the L, a and b values of knownColors[i]. Both arrays must therefore
        /// keep the same order and length whenever either one is edited.
        /// </summary>
        private double[,] knownColorLab = new double[,] {
            { 25.53, 46.97, 36.43 },
                { 28.08, 49.86, 39.35 },
                { 37.52, 48.36, 25.36 },
                { 39.11, 54.53, 32.84 },
                { 47.03, 69.3, 27.3 },
                { 53.23, 78.3, 62.85 },
                { 62.2, 55.98, 39 },
                { 67.29, 43.43, 39.43 },
                { 53.39, 43.19, 13.93 },
                { 66.15, 40.92, 9.31 },
                { 69.85, 26.28, 17.62 },
                { 67.26, 43.3, 19.49 },
                { 74.7, 29.47, 24.33 },
                { 57.57, 65.96, 64.12 },
                { 69.48, 34.9, 69.47 },
                { 74.93, 21.95, 72.43 },
                { 86.93, -4.03, 79.56 },
                { 59.22, 8.27, 57.12 },
                { 70.82, 6.7, 61.98 },
                { 91.14, -9.52, 18.07 },
                { 73.38, -10.59, 29.66 },
                { 90.33, -11.15, 33.38 },
                { 51.87, -14.27, 51.62 },
                { 97.14, -23.78, 86.05 },
                { 76.54, -39.71, 58.79 },
                { 42.23, -19.94, 24.74 },
                { 54.65, -29.54, 43.64 },
                { 88.88, -69.69, 76.92 },
                { 89.87, -69.92, 77.67 },
                { 91.96, -54.46, 73.12 },
                { 36.2, -44.24, 37.82 },
                { 46.23, -52.73, 45.09 },
                { 50.59, -50.72, 39.16 },
                { 87.74, -87.91, 75.16 },
                { 72.61, -68.63, 53.78 },
                { 86.55, -48.22, 25.22 },
                { 90.75, -50.26, 26.32 },
                { 72.09, -25.52, 6.81 },
                { 87.34, -72.47, 20.24 },
                { 88.47, -78.68, 35.87 },
                { 51.54, -40.91, 11.97 },
                { 75.69, -40.04, -4.25 },
                { 65.27, -49.66, 14.58 },
                { 65.79, -39.01, -18.69 },
                { 31.26, -12.63, -10.87 },
                { 48.26, -30.03, -18.48 },
                { 52.21, -31.87, -19.62 },
                { 91.12, -50.06, -30.81 },
                { 91.12, -50.06, -30.81 },
                { 97.87, -12.24, -20.13 },
                { 75.29, -41.72, -27.85 },
                { 81.27, -45.87, -18.43 },
                { 76.88, -39.09, -22.49 },
                { 90.06, -21.72, -22.28 },
                { 92.04, -47.53, -5.09 },
                { 86.13, -16.12, -23.45 },
                { 61.15, -21.17, -19.2 },
                { 52.47, -5.46, -44.79 },
                { 61.93, 7.69, -64.7 },
                { 72.55, -19.39, -58.91 },
                { 59.38, 8.37, -79.61 },
                { 83.81, -12.89, -26.88 },
                { 79.21, -16.72, -36.83 },
                { 79.73, -12.74, -44.74 },
                { 15.86, 30.91, -58.34 },
                { 12.98, 46.68, -74.32 },
                { 14.76, 49.56, -78.89 },
                { 24.98, 66.02, -105.1 },
                { 32.3, 77.82, -123.89 },
                { 47.83, 24.83, -79.97 },
                { 42.19, 68.33, -89.45 },
                { 20.47, 50.7, -63.06 },
                { 30.83, 24.97, -52.39 },
                { 45.34, 34.61, -71.49 },
                { 52.16, 39.48, -80.74 },
                { 54.98, 35.17, -64.56 },
                { 32.6, 61.27, -49.01 },
                { 39.58, 74.83, -84.31 },
                { 43.38, 63.63, -73.73 },
                { 53.64, 57.36, -61.46 },
                { 29.78, 57.72, -46.18 },
                { 80.08, 11.18, -23.9 },
                { 73.37, 30.54, -36.76 },
                { 69.69, 54.34, -52.3 },
                { 60.32, 96.21, -76.97 },
                { 62.8, 53.41, -48.69 },
                { 44.76, 69.42, -25.24 },
                { 60.56, 43.73, -10.64 },
                { 55.95, 82.67, -16.59 },
                { 65.48, 62.27, -23.33 },
                { 81.05, 25.84, -8.58 },
                { 83.58, 21.98, -10.8 },
                { 93.73, -0.43, -3.38 },
                { 95.95, -6.47, -3.13 },
                { 92.01, 2.19, 4.98 },
                { 93.92, -0.14, 2.56 },
                { 89.35, -0.66, 10.78 },
                { 97.46, -4.54, -0.92 },
                { 97.65, -7.74, 7.66 },
                { 97.37, -8.78, 4.45 },
                { 99.28, -7.45, -0.59 },
                { 37.47, 25.22, 36.69 },
                { 43.8, 27.96, 29.98 },
                { 55.99, 35.4, 51.1 },
                { 61.75, 19.7, 40.7 },
                { 73.95, 21.07, 37.71 },
                { 77.02, 5.1, 19.08 },
                { 74.97, 3.13, 13.32 },
                { 63.61, 15.3, -4.35 },
                { 91.72, 0.21, 12.99 },
                { 90.1, 2.31, 15.3 },
                { 89.35, 5.88, 7.55 },
                { 92.66, 6.47, -10.47 },
                { 96.07, 3.56, -16.85 },
                { 95.31, -0.62, -9.57 },
                { 96.78, -2.15, -7.46 },
                { 95.08, -1.02, -0.32 },
                { 97.12, -0.17, -11.43 },
                { 99.16, -6.51, -15.3 },
                { 52.84, -3.55, -21.41 },
                { 55.92, -3.71, -22.44 },
                { 78.45, -3.21, -30.15 },
                { 91.83, 1.48, -26.07 },
                { 98.4, -2.39, -10.72 },
                { 97.18, -3.67, -20.99 },
                { 97.76, -1.1, -20.08 },
                { 98.57, -9.88, -10.64 },
                { 99.64, -4.92, -8.96 },
                { 98.93, -7.22, -18.45 },
                { 98.64, -0.71, -15.95 },
                { 0, 0, 0 },
                { 44.41, -1.24, -8.74 },
                { 53.59, -1.43, -10.06 },
                { 69.24, -1.75, -12.33 },
                { 77.7, -1.92, -13.55 },
                { 84.56, -2.07, -14.54 },
                { 87.76, -2.13, -15.01 },
                { 96.54, -2.31, -16.28 },
                { 100, -2.38, -16.78 }
            };
        /// <summary>
        /// When true, sheet lists come from the query without the state filter and are narrowed to
        /// a single sheet before use.
        /// </summary>
        public bool IsG7SpecialReport { get; set; }

        /// <summary>
        /// 1-based position of the sheet to use in G7 special mode. Any value outside 1 to the
        /// sheet count, including the constructor default of -1, selects the last sheet.
        /// </summary>
        private int CurrentG7Sheet { get; set; }

        public XmlElement FrontElement
        {
            get { return _frontElement; }
        }

        public XmlElement BackElement
        {
            get { return _backElement; }
        }

        public ATSIICore.Report.IJobInformationRow FrontRow
        {
            get { return _frontRow; }
        }

        public ATSIICore.Report.IJobInformationRow BackRow
        {
            get { return _backRow; }
        }

        /// <summary>
        /// Set false by InitReport when the side has no row, and by CreateAllColorElements when the
        /// side's color data is missing or empty.
        /// </summary>
        public bool HasFrontData
        {
            get { return _hasFrontData; }
            set { _hasFrontData = value; }
        }

        public bool HasBackData
        {
            get { return _hasBackData; }
            set { _hasBackData = value; }
        }

        public bool IsG7
        {
            get { return _isG7; }
            set { _isG7 = value; }
        }

        public bool IsISO
        {
            get { return _isISO; }
            set { _isISO = value; }
        }

         public bool IsPL
        {
            get { return _isPL; }
            set { _isPL = value; }
        }


        public bool IsNP
         {
            get { return _isNP; }
            set { _isNP = value; }
         }


        /// <summary>
        /// Only stores the data sources and options. No database access happens until InitReport.
        /// </summary>
        public ReportBuilderHelper(string reportName, ATSIICore.Report.DBJobInformationDataSource jobInformationDataSource, IDBJobReportDataSource jobReportDataSource, ATSIICore.Report.IJobColorResultsAverager jobColorResultsAverager,
            ATSIICore.IJobColorResultCalculator jobColorResultCalculator, bool G7SpecialReport = false, int desiredSheet = -1)
        {
            this._reportName = reportName;
            this._jobInformationDataSource = jobInformationDataSource;
            this._jobReportDataSource = jobReportDataSource;
            this._jobColorResultsAverager = jobColorResultsAverager;
            this._jobColorResultCalculator = jobColorResultCalculator;
            this.IsG7SpecialReport = G7SpecialReport;
            this.CurrentG7Sheet = desiredSheet;
        }

        /// <summary>
        /// Starts a new report for a job. It clears the flags, reads the front and back rows, and
        /// builds the document skeleton. A side whose row is null is flagged as having no data, yet
        /// its Top or Bottom element is still created, so the skeleton always has both.
        /// </summary>
        public void InitReport(int jobID, Set attributes)
        {
            this._jobID = jobID;
            this._attributes = attributes;

            _solidInkDensityFailure = false;
            _trappingFailure = false;
            _dotGainFailure = false;
            _ctvFailure = false;
            _grayBalanceFailure = false;
            _paperFailure = false;

            _jobNotes = "";
            _isG7 = false;
            _isISO = false;
            _isPL = false;
            _isNP = false;
            HasFrontData = true;
            HasBackData = true;

            // The boolean argument selects the side: true for the front row, false for the back
            // row.
            _frontRow = _jobInformationDataSource.ReadJobInformationRow(_jobID, true);
            if (_frontRow == null)
            {
                HasFrontData = false;// don't create front side xml elements
            }
            _backRow = _jobInformationDataSource.ReadJobInformationRow(_jobID, false);
            if (_backRow == null)
            {
                HasBackData = false;// don't create back side xml elements
            }
            // The NP flag comes from the front row when it exists, otherwise from the back row.
            // With neither row it stays false.
            if (HasFrontData)
            {
                _isNP = _frontRow.IsNetProfilerJob;
            }
            else if (HasBackData)
            {
                _isNP = _backRow.IsNetProfilerJob;
            }

            // create the XmlDocument header and root element
            _xmlDocument = new XmlDocument();
            _xmlDocument.AppendChild(_xmlDocument.CreateXmlDeclaration("1.0", "UTF-16", null));
            // Report is the single document element; the Text, JobInfo and JobStatus elements are
            // appended to it later, after Top and Bottom.
            _xmlRoot = _xmlDocument.CreateElement("Report");
            _xmlDocument.AppendChild(_xmlRoot);
            // create the second level structure: "Top" and "Bottom"
            _frontElement = _xmlDocument.CreateElement("Top");
            // Top is appended before Bottom, so the front side always comes first among the root's
            // children.
            _xmlRoot.AppendChild(_frontElement);
            _backElement = _xmlDocument.CreateElement("Bottom");
            _xmlRoot.AppendChild(_backElement);
        }

        public XmlDocument GetXmlDocument()
        {
            return _xmlDocument;
        }

        /// <summary>
        /// Returns a detached element holding one text node. The caller chooses where to append it.
        /// </summary>
        public XmlElement CreateValueElement(string elementName, string value)
        {
            XmlElement element = _xmlDocument.CreateElement(elementName);
            element.AppendChild(_xmlDocument.CreateTextNode(value));
            return element;
        }

        /// <summary>
        /// Writes the paper name and library for the front side, then its ink list. It writes
        /// nothing when there is no front row.
        /// </summary>
        public void CreateFrontSheetInformation()
        {
            if (_frontRow == null)
            {
                return; // don't create front side xml elements
            }
            // The paper name passes through PaperDisplayName, so a single-digit "(n)" suffix is
            // removed before it is written.
            CreateSheetSideInformation(_frontElement, _frontRow.PaperName, _frontRow.PaperGroupName);

            // add ink information
            CreateInkElements( true);
        }

        /// <summary>
        /// Back-side counterpart of CreateFrontSheetInformation, writing under Bottom. Its ink
        /// query overwrites the ink-name slots filled for the front.
        /// </summary>
        public void CreateBackSheetInformation()
        {
            if (_backRow == null)
            {
                return; // don't create back side xml elements
            }
            CreateSheetSideInformation(_backElement, _backRow.PaperName, _backRow.PaperGroupName);

            // add ink information
            CreateInkElements( false);
        }

        /// <summary>
        /// Writes the two paper entries for one side. The library name is written as given.
        /// </summary>
        private void CreateSheetSideInformation(XmlElement parent, string strPaperName, string strPaperGroupName)
        {
            parent.AppendChild(CreateValueElement("PaperName", PaperDisplayName(strPaperName)));
            parent.AppendChild(CreateValueElement("PaperLibrary", strPaperGroupName));
        }

        /// <summary>
        /// Writes Computation rows for one side. Each color key gets one row per attribute plus a
        /// Total row, and the side ends with Totals rows from the averaged results and a final
        /// Total row. Example: one color with 10 keys and 2 out and another with 30 keys and 4 out
        /// give a final row of 40 keys, 6 out and PercentOut "15".
        /// </summary>
        public void CreateAllColorElements(bool isFront)
        {
            int totalKeys = 0;
            int totalKeysOut = 0;
            XmlElement CurrentParent = null;
            IDeltaEParameters parameters = null;
            if (isFront == true)
            {
                if (_frontRow == null)
                {
                    return; // don't create front side xml elements
                }
                CurrentParent = _frontElement;
                // Each side's delta-E parameters come from its own job row and are passed to the
                // color-data query.
                parameters = _frontRow.IDEParams;
            }
            else
            {
                if (_backRow == null)
                {
                    return; // don't create back side xml elements
                }
                CurrentParent = _backElement;
                parameters = _backRow.IDEParams;
            }
            JobColorResults jobColorData = _jobReportDataSource.GetJobColorData(_jobID, _attributes, parameters, isFront);
            
            // Missing data, no sheets or no color keys all clear the side's data flag, so
            // JobStatus marks that side hidden and no rows are written for it.
            if (jobColorData == null || jobColorData.NumberSheets == 0 || jobColorData.NumberColorKeys == 0)
            {
                if (isFront)
                {
                    HasFrontData = false;
                }
                else
                {
                    HasBackData = false;
                }
                return; // don't include empty /missing data
            }

            foreach (ColorKey colorKey in jobColorData.ColorKeys)
            {
                int totalKeysForThisColor;
                int totalKeysOutForThisColor;
                CreateColorElement(CurrentParent, colorKey, jobColorData.GetJobAttributeColorResultsFor(colorKey), out totalKeysForThisColor, out totalKeysOutForThisColor);
                totalKeys += totalKeysForThisColor;
                totalKeysOut += totalKeysOutForThisColor;
            }

            // Averaging runs over the whole result set after the per-color rows are written. The
            // key counters summed in the loop feed the final Total row.
            CreateTotalsElement(CurrentParent, _jobColorResultsAverager.AverageAttributeResults(jobColorData), totalKeys, totalKeysOut);
        }

        //  -------------------
        //  Totals
        //  -------------------
        private void CreateTotalsElement(XmlElement parent, JobAttributeColorResults jobAttributeColorResults, int totalKeys, int totalKeysOut)
        {
            string colorName = _resources.GetTranslatedString("Totals");
            // Sorting by enum order fixes the row order of the totals, whatever order the results
            // arrive in. Only the first sorted attribute gets the title entries.
            List<EAttributeType> sortedAttributeList = jobAttributeColorResults.AttributeTypes;
            sortedAttributeList.Sort();
            int attributeIndex = 0;
            foreach (EAttributeType supportedAttribute in sortedAttributeList)
            {
                CreateComputationElement(parent, colorName, jobAttributeColorResults.GetColorResultFor(supportedAttribute), supportedAttribute, attributeIndex++);
            }
            CreateColorSummaryElement(parent, colorName, totalKeys, totalKeysOut, 1);
        }

        //  -------------------
        //  Computation section
        //  -------------------
        private void CreateComputationElement(XmlElement parent, string colorName, JobColorResult colorResult, EAttributeType attributeType, int attributeIndex)
        {
            bool totals = colorName == _resources.GetTranslatedString("Totals");
            
            XmlElement computationElement = _xmlDocument.CreateElement("Computation");
            parent.AppendChild(computationElement);
            // Title entries go only into the first row of each color group, the one with attribute
            // index 0.
            if (attributeIndex == 0)
            {
                CreateTitles(computationElement);
            }

            string attribute = ResourceBundleEAttributeType.GetResourceBundle().GetString(attributeType);
            // Totals attribute names get a "Δ" prefix unless the translated name already starts
            // with one.
            if (totals && !attribute.StartsWith("Δ"))
                attribute = attribute.Insert(0, "Δ");
            computationElement.AppendChild(CreateValueElement("ColorName", colorName));
            computationElement.AppendChild(CreateValueElement("AttributeName", attribute));
            computationElement.AppendChild( CreateValueElement("TotalKeys", colorResult.TotalKeys.ToString()));
            computationElement.AppendChild( CreateValueElement("KeysOut", colorResult.KeysOut.ToString()));
            // PercentOut is rounded to a whole number and is 0 when there are no keys. For
            // example, 3 keys out of 20 gives 15.0 and is written as "15".
            computationElement.AppendChild( CreateValueElement("PercentOut", String.Format("{0:f0}", colorResult.TotalKeys == 0 ? 0 : (((double)colorResult.KeysOut / (double)colorResult.TotalKeys) * 100f))));
            if (totals)
            {
                // Totals rows show "N/A" for the mean; Min, Max, Range and StdDev are still
                // written from the result.
                computationElement.AppendChild( CreateValueElement("Mean", "N/A"));
            }
            else
            {
                // The format string is built from NUM_SIG_DIGITS. If that constant were 2, the
                // string would be "{0:f2}" and 1.236 would be written as "1.24".
                computationElement.AppendChild( CreateValueElement("Mean", string.Format(@"{0:f" + ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", colorResult.AverageValue)));
            }
            computationElement.AppendChild( CreateValueElement("Min", string.Format("{0:f" + ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", colorResult.MinimumActualValue)));
            computationElement.AppendChild( CreateValueElement("Max", string.Format("{0:f" + ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", colorResult.MaximumActualValue)));
            // Range is the maximum actual value minus the minimum actual value, formatted like the
            // other statistics.
            computationElement.AppendChild(CreateValueElement("Range", string.Format("{0:f" + ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", (colorResult.MaximumActualValue - colorResult.MinimumActualValue))));
            computationElement.AppendChild(CreateValueElement("StdDev", string.Format("{0:f" + ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", colorResult.StandardDeviation)));
        }

        /// <summary>
        /// Adds the translated column titles. CreateComputationElement calls it only for the first
        /// row of a group.
        /// </summary>
        private void CreateTitles(XmlElement computationElement)
        {
            computationElement.AppendChild(CreateValueElement("ComputationTitle", _resources.GetTranslatedString("Computation")));
            computationElement.AppendChild(CreateValueElement("TotalKeysTitle", _resources.GetTranslatedString("TotalKeys")));
            computationElement.AppendChild(CreateValueElement("KeysOutTitle", _resources.GetTranslatedString("KeysOut")));
            computationElement.AppendChild(CreateValueElement("PercentOutTitle", _resources.GetTranslatedString("PercentOut")));
            computationElement.AppendChild(CreateValueElement("MeanValueTitle", _resources.GetTranslatedString("MeanValue")));
            computationElement.AppendChild(CreateValueElement("MinValueTitle", _resources.GetTranslatedString("MinValue")));
            computationElement.AppendChild(CreateValueElement("MaxValueTitle", _resources.GetTranslatedString("MaxValue")));
            computationElement.AppendChild(CreateValueElement("RangeTitle", _resources.GetTranslatedString("Range")));
            computationElement.AppendChild(CreateValueElement("StdDevTitle", _resources.GetTranslatedString("StdDev")));
        }

        /// <summary>
        /// Writes one row per attribute of a color and returns, through the out parameters, the
        /// color's summed key and out counts. These are also written in the color's Total row. Each
        /// attribute is also passed to CheckJobStatus.
        /// </summary>
        private void CreateColorElement(XmlElement parent, ColorKey colorKey, JobAttributeColorResults jobAttributeColorResults,
            out int totalKeysForCurrentColor, out int totalKeysOutForCurrentColor)
        {
            //    Color summary
            //  -------------------

            string colorName = GetDisplayName(colorKey.ColorName);
            totalKeysOutForCurrentColor = 0;
            totalKeysForCurrentColor = 0;


            int attributeIndex = 0;
            foreach (EAttributeType supportedAttribute in jobAttributeColorResults.AttributeTypes)
            {
                var colorResult = jobAttributeColorResults.GetColorResultFor(supportedAttribute);
                // The calculator runs on each result before its TotalKeys and KeysOut are read and
                // written.
                _jobColorResultCalculator.CalculateJobColorResultValuesFromActualValues(colorResult);
                totalKeysForCurrentColor += colorResult.TotalKeys;
                totalKeysOutForCurrentColor += colorResult.KeysOut;

                CreateComputationElement(parent, colorName, colorResult, supportedAttribute, attributeIndex++);
                // Takes the raw color name rather than the display name, because the patch map is
                // keyed by raw names.
                CheckJobStatus(colorKey.ColorName, supportedAttribute, colorResult.KeysOut);
            }
            CreateColorSummaryElement(parent, colorName, totalKeysForCurrentColor, totalKeysOutForCurrentColor, 1);
        }

        //
        //  Get percision display name that may have appened color density or ('1')
        public string GetDisplayName(string colorName)
        {
            ColorBar.EPatchType colorType = _colorPatch[colorName];
            string displayName = ColorDisplayName(colorName); 
            if (colorType == ColorBar.EPatchType.cbpGRAYBALANCE)
            {
                displayName = GrayBalanceDisplayName(colorName);
            }
            if (colorType == ColorBar.EPatchType.cbpPAPER)
            {
                displayName = PaperDisplayName(colorName);
            }
            return displayName;
        }

        /// <summary>
        /// Writes a Total row for a color or for the totals group. PercentOut is the string "0"
        /// when totalKeys is 0, otherwise the rounded percentage.
        /// </summary>
        private void CreateColorSummaryElement(XmlElement parent, string colorName, int totalKeys, int totalKeysOut, int sampleSize)
        {
            XmlElement computationElement = _xmlDocument.CreateElement("Computation");
            parent.AppendChild(computationElement);
            string attribute = _resources.GetTranslatedString("Total");
            computationElement.AppendChild(CreateValueElement("ColorName", colorName));
            computationElement.AppendChild(CreateValueElement("AttributeName", attribute));
            computationElement.AppendChild(CreateValueElement("TotalKeys", totalKeys.ToString()));
            computationElement.AppendChild(CreateValueElement("KeysOut", totalKeysOut.ToString()));
            computationElement.AppendChild(CreateValueElement("PercentOut", totalKeys == 0 ? "0" : String.Format("{0:f0}", (((double)totalKeysOut / (double)totalKeys) * 100f))));
        }

         /// <summary>
         /// Reads the ui section of the local machine configuration and returns whether each report
         /// attribute type is shown. Grouped attributes combine several keys with the
         /// non-short-circuit |, so every key is read and the group is shown when any read returns
         /// true. The three G7 types are always true.
         /// </summary>
         public static Dictionary<EAttributeType, bool> GetReportAttributeTypesFromLocalMachineConfiguration(XRite.Utility.IniFile.INIFileFactory iniFileFactory)
        {
            Dictionary<EAttributeType, bool> attributesToShow = new Dictionary<EAttributeType, bool>();
            
            PressToolOptionsEditor.LocalMachineConfigurationToolIniFile localMachineConfigurationToolIniFile = new PressToolOptionsEditor.LocalMachineConfigurationToolIniFile(iniFileFactory);
            // All keys are read from this one section, each with true passed as the third
            // argument.
            var section = "ui";

            // Density / Solid+Tint+Paper+Extras
            bool show_density = localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_density_solid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_density_tint", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_density_paper", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_density_overprint", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_density_graysolid", true);

            // Hue Error / Solid+Overprint
            bool show_hue_error = localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_hue_error_solid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_hue_error_overprint", true);

            // Grayness combines its solid and overprint keys, so it is shown if either read
            // returns true.
            bool show_grayness = localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_grayness_solid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_grayness_overprint", true);

            // Each delta-E group, Lab and the three formulas, combines four keys: solid,
            // overprint, gray solid and gray tint.
            bool show_lab = localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_lab_solid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_lab_overprint", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_lab_graysolid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_lab_graytint", true);
            bool show_deltae_cmc = localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cmc_solid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cmc_overprint", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cmc_graysolid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cmc_graytint", true);
            bool show_deltae_cie94 = localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cie94_solid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cie94_overprint", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cie94_graysolid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cie94_graytint", true);
            bool show_deltae_cie2000 = localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cie2000_solid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cie2000_overprint", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cie2000_graysolid", true)
                | localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_deltae_cie2000_graytint", true);

            // Each attribute type is added once; Dictionary.Add would throw if a type were listed
            // twice.
            attributesToShow.Add(EAttributeType.attributeTypeDENSITY, show_density);
            attributesToShow.Add(EAttributeType.attributeTypeHUEERROR, show_hue_error);
            attributesToShow.Add(EAttributeType.attributeTypeGRAYNESS, show_grayness);
            attributesToShow.Add(EAttributeType.attributeTypeLAB, show_lab);
            attributesToShow.Add(EAttributeType.attributeTypeDELTAECMC, show_deltae_cmc);
            attributesToShow.Add(EAttributeType.attributeTypeDELTAECIE94, show_deltae_cie94);
            attributesToShow.Add(EAttributeType.attributeTypeDELTAECIE2000, show_deltae_cie2000);
            // These attributes map to exactly one configuration key each.
            attributesToShow.Add(EAttributeType.attributeTypeBRIGHTNESS, localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_brightness_paper", true));
            attributesToShow.Add(EAttributeType.attributeTypeDOTGAIN, localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_dot_gain_tint", true));
            attributesToShow.Add(EAttributeType.attributeTypeCTV, localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_ctv_tint", true));
            attributesToShow.Add(EAttributeType.attributeTypeTRAPPING, localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_trapping_overprint", true));
            attributesToShow.Add(EAttributeType.attributeTypePRINTCONTRAST, localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_print_contrast_tint", true));
            attributesToShow.Add(EAttributeType.attributeTypeGRAYBALANCE, localMachineConfigurationToolIniFile.GetBool(section, "show_attribute_gray_balance_graytint", true));
            // The G7 attribute types are not configurable here and are always shown.
            attributesToShow.Add(EAttributeType.attributeTypeG7CMYL, true);
            attributesToShow.Add(EAttributeType.attributeTypeG7KL, true);
            attributesToShow.Add(EAttributeType.attributeTypeG7AB, true);
            return attributesToShow;
        }

        /// <summary>
        /// Builds the ini file factory from the current application type, the Belrero application
        /// check and the density-only scanner setting, then delegates to the overload above.
        /// </summary>
        public static Dictionary<EAttributeType, bool> GetReportAttributeTypesFromLocalMachineConfiguration()
        {
            XRite.Utility.Application.EApplicationType applicationType = new ApplicationTypeModel().ApplicationType;
            bool isBelreroApplication = new AUIUtility(new BelreroApplicationLevel(), applicationType).IsBelreroApplication();

            var configurationSettings = ConfigurationSettingsFactory.GetConfigurationSettings(applicationType);
            bool isDensityOnlyScanner = configurationSettings.IsDensityOnly();

            return GetReportAttributeTypesFromLocalMachineConfiguration(new XRite.Utility.IniFile.INIFileFactory(new XRite.Utility.FileLocationHelper(isBelreroApplication, applicationType, isDensityOnlyScanner)));
        }

        //  -------------------
        //  Common elements
        //  -------------------
        public void CreateCommonElements()
        {
            // The translated Text element is written even when neither side has a row. JobInfo is
            // written only when a row exists, and the front row is preferred.
            CreateLocalizedElement(_xmlRoot);
            if (_frontRow != null)
            {
                _jobInformationRow = _frontRow;
            }
            else if (_backRow != null)
            {
                _jobInformationRow = _backRow;
            }
            else
            {
                return; // no data
            }
            CreateJobInformationElement(_xmlRoot);
        }

        /// <summary>
        /// Writes the translated label texts under a Text element. Entry names match their resource
        /// keys, except SolidInkLab, which takes the SolidsAndOverprints text.
        /// </summary>
        private void CreateLocalizedElement(XmlNode xmlRoot)
        {
            XmlElement localizedElement = _xmlDocument.CreateElement("Text");
            xmlRoot.AppendChild(localizedElement);

            localizedElement.AppendChild(CreateValueElement("ReportName", _reportName));
            localizedElement.AppendChild(CreateValueElement("JobSummary", _resources.GetTranslatedString("JobSummary")));
            localizedElement.AppendChild(CreateValueElement("ProjectName", _resources.GetTranslatedString("ProjectName")));
            localizedElement.AppendChild(CreateValueElement("JobName", _resources.GetTranslatedString("JobName")));
            localizedElement.AppendChild(CreateValueElement("PressName", _resources.GetTranslatedString("PressName")));
            localizedElement.AppendChild(CreateValueElement("SheetCount", _resources.GetTranslatedString("SheetCount")));
            localizedElement.AppendChild(CreateValueElement("SheetNumber", _resources.GetTranslatedString("SheetNumber")));
            localizedElement.AppendChild(CreateValueElement("SheetState", _resources.GetTranslatedString("SheetState")));
            localizedElement.AppendChild(CreateValueElement("StartDate", _resources.GetTranslatedString("StartDate")));
            localizedElement.AppendChild(CreateValueElement("StartTime", _resources.GetTranslatedString("StartTime")));
            localizedElement.AppendChild(CreateValueElement("EndDate", _resources.GetTranslatedString("EndDate")));
            localizedElement.AppendChild(CreateValueElement("EndTime", _resources.GetTranslatedString("EndTime")));
            localizedElement.AppendChild(CreateValueElement("Configuration", _resources.GetTranslatedString("Configuration")));
            localizedElement.AppendChild(CreateValueElement("CalibrationStandard", _resources.GetTranslatedString("CalibrationStandard")));
            localizedElement.AppendChild(CreateValueElement("DensityMode", _resources.GetTranslatedString("DensityMode")));
            localizedElement.AppendChild(CreateValueElement("ColorMode", _resources.GetTranslatedString("ColorMode")));
            localizedElement.AppendChild(CreateValueElement("DensityStatus", _resources.GetTranslatedString("DensityStatus")));
            localizedElement.AppendChild(CreateValueElement("IllumObs", _resources.GetTranslatedString("IllumObs")));

            localizedElement.AppendChild(CreateValueElement("JobSide", _resources.GetTranslatedString("JobSide")));
            localizedElement.AppendChild(CreateValueElement("Inks", _resources.GetTranslatedString("Inks")));
            localizedElement.AppendChild(CreateValueElement("Paper", _resources.GetTranslatedString("Paper")));
            localizedElement.AppendChild(CreateValueElement("Name", _resources.GetTranslatedString("Name")));
            localizedElement.AppendChild(CreateValueElement("Library", _resources.GetTranslatedString("Library")));
            localizedElement.AppendChild(CreateValueElement("Notes", _resources.GetTranslatedString("Notes")));
            localizedElement.AppendChild(CreateValueElement("Top", _resources.GetTranslatedString("Top")));
            localizedElement.AppendChild(CreateValueElement("Bottom", _resources.GetTranslatedString("Bottom")));
            localizedElement.AppendChild(CreateValueElement("DataDisplayed", _resources.GetTranslatedString("DataDisplayed")));

            localizedElement.AppendChild(CreateValueElement("StatusOverview", _resources.GetTranslatedString("StatusOverview")));
            localizedElement.AppendChild(CreateValueElement("SolidInkDensity", _resources.GetTranslatedString("SolidInkDensity")));
            localizedElement.AppendChild(CreateValueElement("Trapping", _resources.GetTranslatedString("Trapping")));
            localizedElement.AppendChild(CreateValueElement("DotGain", _resources.GetTranslatedString("DotGain")));
            localizedElement.AppendChild(CreateValueElement("TVI", _resources.GetTranslatedString("TVI")));
            localizedElement.AppendChild(CreateValueElement("CTV", _resources.GetTranslatedString("CTV")));
            localizedElement.AppendChild(CreateValueElement("GrayBalance", _resources.GetTranslatedString("GrayBalance")));

            localizedElement.AppendChild(CreateValueElement("SolidInkLab", _resources.GetTranslatedString("SolidsAndOverprints")));
            localizedElement.AppendChild(CreateValueElement("Ink", _resources.GetTranslatedString("Ink")));
            localizedElement.AppendChild(CreateValueElement("Measured", _resources.GetTranslatedString("Measured")));
            localizedElement.AppendChild(CreateValueElement("Lab", _resources.GetTranslatedString("Lab")));
            localizedElement.AppendChild(CreateValueElement("Min", _resources.GetTranslatedString("Min")));
            localizedElement.AppendChild(CreateValueElement("Max", _resources.GetTranslatedString("Max")));
            localizedElement.AppendChild(CreateValueElement("Mean", _resources.GetTranslatedString("Mean")));
            localizedElement.AppendChild(CreateValueElement("Target", _resources.GetTranslatedString("Target")));
            localizedElement.AppendChild(CreateValueElement("Tolerance", _resources.GetTranslatedString("Tolerance")));
            localizedElement.AppendChild(CreateValueElement("PercentInTolerance", _resources.GetTranslatedString("PercentInTolerance")));
            localizedElement.AppendChild(CreateValueElement("Nominal", _resources.GetTranslatedString("Nominal")));
            localizedElement.AppendChild(CreateValueElement("Delta", _resources.GetTranslatedString("Delta")));
            localizedElement.AppendChild(CreateValueElement("PercentTint", _resources.GetTranslatedString("PercentTint")));
        }

        /// <summary>
        /// Writes the job's project, job and press names, start date and time, measurement
        /// settings, and notes, then the sheet count and end time. Any exception from the sheet
        /// step leaves JobInfo partly filled.
        /// </summary>
        private XmlNode CreateJobInformationElement(XmlNode xmlRoot)
        {
            XmlElement JobInfoElement = _xmlDocument.CreateElement("JobInfo");
            xmlRoot.AppendChild(JobInfoElement);

            JobInfoElement.AppendChild(MakeTextElement("Project", _jobInformationRow.ProjectName));
            JobInfoElement.AppendChild(MakeTextElement("JobName", _jobInformationRow.JobName));
            JobInfoElement.AppendChild(MakeTextElement("PressName", _jobInformationRow.PressName));

            DateTime dateTime = _jobInformationRow.CreationTime;
            // Splitting DateTime.Date.ToString() on a space keeps the culture's date part.
            // Splitting TimeOfDay on '.' drops the fractional seconds, so 14:05:09.1234567 becomes
            // "14:05:09".
            string dateStr = dateTime.Date.ToString().Split(' ')[0];
            string timeStr = dateTime.TimeOfDay.ToString().Split('.')[0];
            JobInfoElement.AppendChild(MakeTextElement("StartDate", dateStr));
            JobInfoElement.AppendChild(MakeTextElement("StartTime", timeStr));

            string calSpace = CalibrationSpaceTypeStrings.GetCalSpaceDescription(_jobInformationRow.CalSpaceType);
            JobInfoElement.AppendChild(MakeTextElement("CalibrationStandard", calSpace));
            JobInfoElement.AppendChild(MakeTextElement("DensityMode", _jobInformationRow.DensitometricMeasurementCondition.ToString()));
            JobInfoElement.AppendChild(MakeTextElement("ColorMode", _jobInformationRow.ColorimetricMeasurementCondition.ToString()));
            JobInfoElement.AppendChild(MakeTextElement("DensityStatus", _jobInformationRow.DensityStatus.ToString()));
            // The illuminant and observer entry is always the D50/2 name, whatever the job's
            // settings.
            JobInfoElement.AppendChild(MakeTextElement("IllumObs", FileWriterUtil.GetIllumName(EIllumObs.eIllumObs_D50_2)));
            // The notes entry comes from the _jobNotes field, which InitReport sets to an empty
            // string.
            JobInfoElement.AppendChild(MakeTextElement("Notes", _jobNotes));

            CreateSheetElements(JobInfoElement);

            return JobInfoElement;
        }

        /// <summary>
        /// Pairs a sheet number with its scanning time, as read by the sheet queries. Both fields
        /// are readonly after construction.
        /// </summary>
        public class ProductionSheet
        {
            public readonly int _sheetNumber;
            public readonly DateTime _dateTime;

            public ProductionSheet(int sheetNumber, DateTime dateTime)
            {
                _sheetNumber = sheetNumber;
                _dateTime = dateTime;
            }
        }


        /// <summary>
        /// Writes SheetCount and the end date and time of the last sheet in the list. In G7 special
        /// mode the list is narrowed to one sheet, so SheetCount is "1". Throws with a localized
        /// message when no sheet remains.
        /// </summary>
        public void CreateSheetElements(XmlElement parent)
        {
            List<ProductionSheet> productionSheets = GetProductionSheets();
            if (IsG7SpecialReport)
            {
                List<ProductionSheet> lastSheet = new List<ProductionSheet>();
                productionSheets = GetG7SpecialSheet();
                // Example: with 5 sheets and a desired sheet of 3, the third sheet in scan order
                // is used. With the default of -1, or a value above 5, the fifth sheet is used.
                if(CurrentG7Sheet > 0 && CurrentG7Sheet <= productionSheets.Count)
                    lastSheet.Add(productionSheets[CurrentG7Sheet - 1]);
                else if (productionSheets.Count > 0)
                    lastSheet.Add(productionSheets[productionSheets.Count - 1]);
                productionSheets = lastSheet;
            }
            // An empty list aborts the whole report here, because there is no end time to show.
            if (productionSheets.Count < 1)
            {
                throw new Exception(ResourceBundleATSIICore.GetResourceBundle().GetString("Cannot generate report because the selected job does not have an OK sheet or production sheets."));
            }
            // get the last production sheet
            ProductionSheet lastProductionSheet = productionSheets[productionSheets.Count - 1];
            // the sheet count is the number of production sheets
            parent.AppendChild(MakeTextElement("SheetCount", productionSheets.Count.ToString()));

            // The sheet lists are ordered by scanning time, so the last entry gives the latest end
            // date and time.
            string dateStr = lastProductionSheet._dateTime.Date.ToString().Split(' ')[0];
            string timeStr = lastProductionSheet._dateTime.TimeOfDay.ToString().Split('.')[0];
            parent.AppendChild(MakeTextElement("EndDate", dateStr));
            parent.AppendChild(MakeTextElement("EndTime", timeStr));
        }

        /// <summary>
        /// Returns the job's sheets whose state is 1 or 2, as distinct number and scan-time pairs
        /// in ascending scan order. Only sheets reachable through the job's colors, zone averages
        /// and zones are returned.
        /// </summary>
        public List<ProductionSheet> GetProductionSheets()
        {
            using (new ThreadSafeSql())
            {
                List<ProductionSheet> productionSheets = new List<ProductionSheet>();
                string select =
                    @"SELECT DISTINCT SheetNumbers.snNumber, Sheets.shScanningDateTime FROM Jobs INNER JOIN Colors ON Jobs.jbID = Colors.cojbID INNER JOIN ZoneAverages ON Colors.coID = ZoneAverages.zacoID INNER JOIN Zones ON ZoneAverages.zazoID = Zones.zoID INNER JOIN Sheets ON Zones.zoshID = Sheets.shID INNER JOIN SheetNumbers ON Sheets.shID = SheetNumbers.snshID WHERE Jobs.jbID = @jbID AND (Sheets.shState = 1 OR Sheets.shState = 2) ORDER BY shScanningDateTime";
                SqlConnection connection = ATSIIAppsHelper.GetSqlConnection();
                SqlCommand command = new SqlCommand(select, connection);
                // The job id is passed as a typed parameter, not concatenated into the SQL text.
                command.Parameters.Add("@jbID", SqlDbType.Int).Value = _jobID;
                SqlDataReader dataReader = command.ExecuteReader();
                try
                {
                    while (dataReader.Read())
                    {
                        int sheetNumber = dataReader.GetInt32(0);
                        DateTime dateTime = dataReader.GetDateTime(1);
                        productionSheets.Add(new ProductionSheet(sheetNumber, dateTime));
                    }
                }
                finally
                {
                    // The reader is closed in finally, so an exception while reading rows still
                    // releases it.
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                }
                return productionSheets;
            }
        }
         /// <summary>
         /// Same query as GetProductionSheets without the sheet-state filter, so sheets in every
         /// state are returned, in ascending scan order.
         /// </summary>
         public List<ProductionSheet> GetG7SpecialSheet()
         {
            using (new ThreadSafeSql())
            {
                List<ProductionSheet> productionSheets = new List<ProductionSheet>();
                string select =
                    "SELECT DISTINCT SheetNumbers.snNumber, Sheets.shScanningDateTime FROM Jobs INNER JOIN Colors ON Jobs.jbID = Colors.cojbID INNER JOIN ZoneAverages ON Colors.coID = ZoneAverages.zacoID INNER JOIN Zones ON ZoneAverages.zazoID = Zones.zoID INNER JOIN Sheets ON Zones.zoshID = Sheets.shID INNER JOIN SheetNumbers ON Sheets.shID = SheetNumbers.snshID WHERE Jobs.jbID = @jbID ORDER BY shScanningDateTime";
                SqlConnection connection = ATSIIAppsHelper.GetSqlConnection();
                SqlCommand command = new SqlCommand(select, connection);
                command.Parameters.Add("@jbID", SqlDbType.Int).Value = _jobID;
                SqlDataReader dataReader = command.ExecuteReader();
                try
                {
                    while (dataReader.Read())
                    {
                        int sheetNumber = dataReader.GetInt32(0);
                        DateTime dateTime = dataReader.GetDateTime(1);
                        productionSheets.Add(new ProductionSheet(sheetNumber, dateTime));
                    }
                }
                finally
                {
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                }

                return productionSheets;
            }
        }


        /// <summary>
        /// Reads the side's ink wells and writes one Ink entry per row, numbered from 1. It also
        /// records each ink's base name for the display-color lookups and sets the PL flag when any
        /// ink has a non-null PL GUID.
        /// </summary>
        public void CreateInkElements(bool isFront)
        {
            using (new ThreadSafeSql())
            {
                SqlConnection connection = ATSIIAppsHelper.GetSqlConnection();
                SqlCommand command = null;
                XmlElement CurrentParent = null;

                if (isFront == true)
                {
                    if (_frontRow == null)
                    {
                        return; // don't create front side xml elements
                    }
                    CurrentParent = _frontElement;
                    // The side decides which stored procedure runs; both are called with the same
                    // @jbID parameter.
                    command = new SqlCommand("sp_InkWellsFrontSelect", connection);
                }
                else
                {
                    if (_backRow == null)
                    {
                        return; // don't create back side xml elements 
                    }
                    CurrentParent = _backElement;
                    command = new SqlCommand("sp_InkWellsBackSelect", connection); 
                }

                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@jbID", SqlDbType.Int).Value = _jobID;
                command.CommandTimeout = 60;  // don't want to timeout on swollen tables
                SqlDataReader dataReader = command.ExecuteReader();
              {
                 try
                 {
                    // The count restarts for every call, so ink numbers start at 1 on each side
                    // and the slots from the other side are overwritten.
                    _inkNumber = 0;
                  int colorIndex = dataReader.GetOrdinal("coName");
                  int inkIndex = dataReader.GetOrdinal("cogrName");
                  // GetOrdinal throws if the stored procedure's result lacks any of these three
                  // columns.
                  int iPLGUIDIndex = dataReader.GetOrdinal("codPLGUID");


                  while (dataReader.Read())
                  {
                      // The count is raised before it is used, so the first ink goes into slot 1
                      // and is numbered "1".
                      _inkNumber++;
                      string colorName = dataReader.GetString(colorIndex);
                      string inkName = dataReader.GetString(inkIndex);
                      // _isPL is only ever set to true here, never back to false; InitReport is
                      // where it is cleared.
                      if (dataReader.GetValue(iPLGUIDIndex) != DBNull.Value)
                        _isPL = true;

                      // The stored base name is what CreateDensityDisplayColor and
                      // CreateCTVDisplayColor compare against. For example, "Yellow(2.6)" is
                      // stored as "Yellow".
                      _inkName[_inkNumber] = ColorBaseName(colorName);

                       XmlElement inkElement = _xmlDocument.CreateElement("Ink");
                      CurrentParent.AppendChild(inkElement);

                      inkElement.AppendChild(MakeTextElement("InkNumber", _inkNumber.ToString()));

                      // The written ink name keeps everything except "(d.d)" groups, while the
                      // stored base name is cut at the first '(' or '_'.
                      inkElement.AppendChild(MakeTextElement("InkName", ColorDisplayName(colorName)));

                      inkElement.AppendChild(MakeTextElement("InkGroup", inkName));
                  }
                  }
                 finally
                 {
                     dataReader.Close();
                 }
              }
            }
        }

        /// <summary>
        /// Loads the name and patch type of every color of the job into the patch map. Every
        /// display-name, status and attribute method depends on this map, so it must run before
        /// them.
        /// </summary>
        public void CreateColorPatchMap()
        {
            using(new ThreadSafeSql())
            {
            string select =
                    "SELECT Colors.coName, ColorTypes.cotType FROM Colors INNER JOIN ColorTypes ON Colors.cocotID = ColorTypes.cotID INNER JOIN Jobs ON Colors.cojbID = Jobs.jbID WHERE (Jobs.jbID = @jbID) ";
                SqlConnection connection = ATSIIAppsHelper.GetSqlConnection();
                SqlCommand command = new SqlCommand(select, connection);
                command.Parameters.Add("@jbID", SqlDbType.Int).Value = _jobID;
                SqlDataReader dataReader = command.ExecuteReader();
                try
                {
                   int colorNameIndex = dataReader.GetOrdinal("coName");
                   int colorTypeIndex = dataReader.GetOrdinal("cotType");
                   // Clearing first means a second call replaces the map rather than adding to it.
                   _colorPatch.Clear();

                    while (dataReader.Read())
                    {
                        string colorName = dataReader.GetString(colorNameIndex);
                        // The stored integer type is cast straight to the patch enum.
                        ColorBar.EPatchType colorType = (ColorBar.EPatchType)dataReader.GetInt32(colorTypeIndex);
                        // Dictionary.Add throws ArgumentException if the job has two colors with
                        // the same name.
                        _colorPatch.Add(colorName, colorType);
                    }
                }
                finally
                {
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Raises a job-level failure flag when an entry has at least one key out. The flag raised
        /// depends on the color's patch type and the attribute; ink strip, auxiliary and unlisted
        /// patch types raise nothing. Flags are only set here and never cleared.
        /// </summary>
        public void CheckJobStatus(string colorName, EAttributeType attributeType, int keysOut)
        {

            // This uses the same patch map lookup as GetDisplayName, so a name not in the map
            // throws.
            ColorBar.EPatchType colorType = _colorPatch[colorName];

            // A zero or negative count leaves every flag as it is.
            if (keysOut > 0)
            {
                switch (colorType)
                {
                    case ColorBar.EPatchType.cbpINKSTRIP:
                    case ColorBar.EPatchType.cbpAUXILIARY:
                    {
                        break;
                    }
                    case ColorBar.EPatchType.cbpSOLIDTINT:
                    {
                        // Only density failures on solid tint patches count as solid ink density
                        // failures.
                        if (attributeType == EAttributeType.attributeTypeDENSITY)
                            _solidInkDensityFailure = true;
                        break;
                    }
                    case ColorBar.EPatchType.cbpTINTSTRIP:
                    {
                        // Tint strip patches feed two separate flags: dot gain and CTV.
                        if (attributeType == EAttributeType.attributeTypeDOTGAIN)
                            _dotGainFailure = true;
                        if (attributeType == EAttributeType.attributeTypeCTV)
                            _ctvFailure = true;
                        break;
                    }
                    case ColorBar.EPatchType.cbpOVERPRINTSTRIP:
                    {
                        if (attributeType == EAttributeType.attributeTypeTRAPPING)
                            _trappingFailure = true;
                        break;
                    }
                    case ColorBar.EPatchType.cbpGRAYBALANCE:
                    {
                        // Gray balance patches fail on gray balance, on any Lab or delta-E
                        // attribute, or on G7 CMY L.
                        if (attributeType == EAttributeType.attributeTypeGRAYBALANCE ||
                            attributeType == EAttributeType.attributeTypeLAB ||
                            attributeType == EAttributeType.attributeTypeDELTAECMC ||
                            attributeType == EAttributeType.attributeTypeDELTAECIE94 ||
                            attributeType == EAttributeType.attributeTypeDELTAECIE2000 ||
                            attributeType == EAttributeType.attributeTypeG7CMYL)
                            _grayBalanceFailure = true;
                        break;
                    }
                    case ColorBar.EPatchType.cbpPAPER:
                    {
                        // Paper patches fail on density, brightness, any Lab or delta-E attribute,
                        // or G7 CMY L.
                        if (attributeType == EAttributeType.attributeTypeDENSITY ||
                            attributeType == EAttributeType.attributeTypeLAB ||
                            attributeType == EAttributeType.attributeTypeDELTAECMC ||
                            attributeType == EAttributeType.attributeTypeDELTAECIE94 ||
                            attributeType == EAttributeType.attributeTypeDELTAECIE2000 ||
                            attributeType == EAttributeType.attributeTypeBRIGHTNESS ||
                            attributeType == EAttributeType.attributeTypeG7CMYL)
                            _paperFailure = true;
                        break;
                    }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the job-type flags, the side-hiding flags and the six failure flags.
        /// bool.ToString gives "True" or "False". It reflects only the checks that ran before it
        /// was called.
        /// </summary>
        public void CreateJobStatusElement()
        {
            XmlElement jobStatusElement = _xmlDocument.CreateElement("JobStatus");
            _xmlRoot.AppendChild(jobStatusElement);
            jobStatusElement.AppendChild(MakeTextElement("IsG7", IsG7.ToString()));
            jobStatusElement.AppendChild(MakeTextElement("IsISO", IsISO.ToString()));
            jobStatusElement.AppendChild(MakeTextElement("IsPL", IsPL.ToString()));
            jobStatusElement.AppendChild(MakeTextElement("IsNP", IsNP.ToString()));
            // The side flags are written inverted: a side without data is written as hidden.
            jobStatusElement.AppendChild(MakeTextElement("HideFrontSide", (!HasFrontData).ToString()));
            jobStatusElement.AppendChild(MakeTextElement("HideBackSide", (!HasBackData).ToString()));
            jobStatusElement.AppendChild(MakeTextElement("SolidInkDensityFailure", _solidInkDensityFailure.ToString()));
            jobStatusElement.AppendChild(MakeTextElement("TrappingFailure", _trappingFailure.ToString()));
            jobStatusElement.AppendChild(MakeTextElement("DotGainFailure", _dotGainFailure.ToString()));
            jobStatusElement.AppendChild(MakeTextElement("CTVFailure", _ctvFailure.ToString()));
            jobStatusElement.AppendChild(MakeTextElement("GrayBalanceFailure", _grayBalanceFailure.ToString()));
            jobStatusElement.AppendChild(MakeTextElement("PaperFailure", _paperFailure.ToString()));
        }

        /// <summary>
        /// Calculates averaged statistics for each side that has a job row; a side without a row
        /// keeps its previous list.
        /// </summary>
        public void CalculateJobStatistics()
        {
            if (_frontRow != null)
            {
                CalculateJobStatistics(true);
            }
            if (_backRow != null)
            {
                CalculateJobStatistics(false);
            }
        }

        /// <summary>
        /// Combines the per-sheet statistics of one side into a single list. Measured, target and
        /// delta values are summed and then divided by the number of sheets used. Total and fail
        /// counts stay as sums. Example: two sheets with mean delta 1.0 and 2.0 and fail counts 1
        /// and 2 give a mean delta of 1.5 and a fail count of 3.
        /// </summary>
        public void CalculateJobStatistics(bool isFront)
        {
            int sheetCount = 0;
            List<ColorAttributeStatistics> resultStats = new List<ColorAttributeStatistics>();
            DBSheetStatistics dBSheetStatistics = new DBSheetStatistics();
            List<ProductionSheet> productionSheets;
            // The G7 special path picks a single sheet, so its averages equal that sheet's values.
            if (IsG7SpecialReport)
            {
                List<ProductionSheet> lastSheet = new List<ProductionSheet>();
                productionSheets = GetG7SpecialSheet();
                if (CurrentG7Sheet > 0 && CurrentG7Sheet <= productionSheets.Count)
                    lastSheet.Add(productionSheets[CurrentG7Sheet - 1]);
                else if (productionSheets.Count > 0)
                    lastSheet.Add(productionSheets[productionSheets.Count - 1]);
                productionSheets = lastSheet;
            }
            else
            {
                productionSheets = GetProductionSheets();
            }
            foreach (ProductionSheet sheet in productionSheets)
            {
                // A sheet that yields null statistics, or a list of another length than the first
                // sheet's, is skipped entirely and does not count towards the divisor.
                List<ColorAttributeStatistics> sheetStats = dBSheetStatistics.Calculate(_jobID, isFront, sheet._sheetNumber, _attributes);
                if (sheetStats != null)
                {
                    sheetCount++;
                    // The first usable sheet's list becomes the accumulator itself. Later sheets
                    // are added into it entry by entry, matched by position.
                    if (sheetCount == 1)
                    {
                        resultStats = sheetStats;
                    }
                    else
                    {
                        if (resultStats.Count == sheetStats.Count)
                        {
                            for (int i = 0; i < resultStats.Count; i++)
                            {
                                // The minimum and maximum fields are summed here and divided
                                // below, so the report shows per-sheet extremes averaged over the
                                // sheets, not the extremes across the whole job.
                                resultStats[i].maxDelta += sheetStats[i].maxDelta;
                                resultStats[i].maxMeasured += sheetStats[i].maxMeasured;
                                resultStats[i].meanDelta += sheetStats[i].meanDelta;
                                resultStats[i].meanMeasured += sheetStats[i].meanMeasured;
                                resultStats[i].meanMeasuredLab.L += sheetStats[i].meanMeasuredLab.L;
                                resultStats[i].meanMeasuredLab.a += sheetStats[i].meanMeasuredLab.a;
                                resultStats[i].meanMeasuredLab.b += sheetStats[i].meanMeasuredLab.b;
                                resultStats[i].meanTargetLab.L += sheetStats[i].meanTargetLab.L;
                                resultStats[i].meanTargetLab.a += sheetStats[i].meanTargetLab.a;
                                resultStats[i].meanTargetLab.b += sheetStats[i].meanTargetLab.b;
                                resultStats[i].meanTarget += sheetStats[i].meanTarget;
                                resultStats[i].minMeasured += sheetStats[i].minMeasured;
                                // Counts are summed but not divided below, so PercentInTol is
                                // computed from the job-wide totals.
                                resultStats[i].totalCount += sheetStats[i].totalCount;
                                resultStats[i].failCount += sheetStats[i].failCount;
                            }
                        }
                        else
                        {
                            sheetCount--;
                        }
                    }
                }
            }
            // sheetCount is at least 1 whenever this list is non-empty, because the list only
            // fills from a counted sheet and a mismatch only subtracts its own increment. An empty
            // list skips the loop.
            for (int i = 0; i < resultStats.Count; i++)
            {
                resultStats[i].maxDelta /= sheetCount;
                resultStats[i].maxMeasured /= sheetCount;
                resultStats[i].meanDelta /= sheetCount;
                resultStats[i].meanMeasured /= sheetCount;
                resultStats[i].meanMeasuredLab.L /= sheetCount;
                resultStats[i].meanMeasuredLab.a /= sheetCount;
                resultStats[i].meanMeasuredLab.b /= sheetCount;
                resultStats[i].meanTargetLab.L /= sheetCount;
                resultStats[i].meanTargetLab.a /= sheetCount;
                resultStats[i].meanTargetLab.b /= sheetCount;
                resultStats[i].meanTarget /= sheetCount;
                resultStats[i].minMeasured /= sheetCount;
            }
            // The result replaces that side's list, which CreateAllAttributeElements then
            // iterates.
            if (isFront)
            {
                _frontJobStats = resultStats;
            }
            else
            {
                _backJobStats = resultStats;
            }
        }

        /// <summary>
        /// Adds a Color{n} entry under the side's first DENSITY element, naming the known color
        /// closest to this entry's target Lab. The ink number n comes from matching the entry's
        /// base name against the ink slots; when no ink matches, the loop ends with n equal to
        /// _inkNumber + 1.
        /// </summary>
        private void CreateDensityDisplayColor(XmlElement xmlRoot, ColorAttributeStatistics stats)
        {
            XmlElement parent;
            XmlNodeList nodeList = xmlRoot.GetElementsByTagName("DENSITY");
            // GetElementsByTagName searches every descendant, so all entries collect under the
            // first DENSITY element of the side.
            if (nodeList == null || nodeList.Count == 0) return;
           
            parent = (XmlElement)(nodeList[0]);
            int inkNumber;
            string colorName = ColorBaseName(stats.colorName);
            for (inkNumber = 1; inkNumber <= _inkNumber; inkNumber++)
            {
                if (_inkName[inkNumber] == colorName)
                    break;
            }
            // The closest color is found from the mean target Lab, not from the measured Lab.
            string knownColor = FindClosestKnownColor(stats.meanTargetLab);
            // This stores the chosen display color by ink number. CreateCTVDisplayColor later reads
            // it, so a color's DENSITY statistics must be processed before its CTV statistics for
            // the CTV entry to carry a color.
            _inkDisplayColor[inkNumber] = knownColor;
            // For example, the third ink gets an element named Color3.
            string ColorName = string.Format("Color{0}", inkNumber);
            parent.AppendChild(MakeTextElement(ColorName, knownColor));
        }

        /// <summary>
        /// Adds a Color{n} entry under the side's first CTV element, reusing the display color
        /// stored for the ink whose base name equals the given name. CreateAttributeElement passes
        /// the CTV block's base name, which is the same form stored in the ink slots.
        /// </summary>
        private void CreateCTVDisplayColor(XmlElement xmlRoot, string displayName)
        {
            XmlElement parent;
            XmlNodeList nodeList = xmlRoot.GetElementsByTagName("CTV");
            if (nodeList == null || nodeList.Count == 0) return;

            parent = (XmlElement)nodeList[0];
            int inkNumber;
            for (inkNumber = 1; inkNumber <= _inkNumber; inkNumber++)
            {
                if (_inkName[inkNumber] == displayName)
                    break;
            }
            string knownColor = _inkDisplayColor[inkNumber];
            string ColorName = string.Format("Color{0}", inkNumber);
            parent.AppendChild(MakeTextElement(ColorName, knownColor));
        }

        /// <summary>
        /// Adds the known color closest to the entry's target Lab under the side's first TRAPPING
        /// element, using the first free slot name from Color1 to Color16. Example: if Color1 and
        /// Color2 already exist, Color3 is written; if all 16 exist, the name stays Color16.
        /// </summary>
        private void CreateTrappingDisplayColor(XmlElement xmlRoot, ColorAttributeStatistics stats)
        {
            XmlElement parent;
            XmlNodeList nodeList = xmlRoot.GetElementsByTagName("TRAPPING");
            if (nodeList == null || nodeList.Count == 0) return;

            parent = (XmlElement)(nodeList[0]);
            int inkNumber = 0;
            string colorName = "";
            for (inkNumber = 1; inkNumber <= 16; inkNumber++)
            {
                colorName = string.Format("Color{0}", inkNumber);
                nodeList = parent.GetElementsByTagName(colorName);
                if (nodeList.Count == 0)
                    break;
            }
            string knownColor = FindClosestKnownColor(stats.meanTargetLab);
            parent.AppendChild(MakeTextElement(colorName, knownColor));
        }


  /// <summary>
  /// Writes the titles, the pipe-joined target and measured Lab, the tolerance, the measured range
  /// and the delta statistics for a Lab entry. The separate L, a and b entries are filled only when
  /// the target is not close to neutral.
  /// </summary>
  private void CreateLabElement(XmlElement parent, ColorAttributeStatistics stats)
        {
            // Target
            string targetName = _resources.GetTranslatedString("Lab");
            // With an OK-sheet target, the target title changes to the mean Lab text.
            if (stats.usesOKSheet)
                targetName = _resources.GetTranslatedString("MeanLab"); 
            parent.AppendChild(MakeTextElement("TargetTitle", targetName));
            parent.AppendChild(MakeTextElement("ToleranceTitle", _resources.GetTranslatedString("ToleranceDE")));
            parent.AppendChild(MakeTextElement("MeasuredTitle", _resources.GetTranslatedString("MeanLab")));
            parent.AppendChild(MakeTextElement("MeanDeltaTitle", _resources.GetTranslatedString("MeanDE")));
            parent.AppendChild(MakeTextElement("MaxDeltaTitle", _resources.GetTranslatedString("MaxDE")));


            // Target and Measured are each three fixed-point values joined by '|', in L|a|b order.
            string target = string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{1:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{2:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}",
                    stats.meanTargetLab.L,
                    stats.meanTargetLab.a,
                    stats.meanTargetLab.b);
            string measured = string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{1:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{2:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}",
                    stats.meanMeasuredLab.L,
                    stats.meanMeasuredLab.a,
                    stats.meanMeasuredLab.b);

            parent.AppendChild(MakeTextElement("Target", target));
            parent.AppendChild(MakeTextElement("Measured", measured));
            parent.AppendChild(MakeTextElement("Tolerance", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.tolerance)));
            parent.AppendChild(MakeTextElement("Min", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.minMeasured)));
            parent.AppendChild(MakeTextElement("Max", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.maxMeasured)));
            parent.AppendChild(MakeTextElement("MeanDelta", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanDelta)));
            parent.AppendChild(MakeTextElement("MaxDelta", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.maxDelta)));
            // When both target a and b are within 10 of zero, for example a = -3 and b = 4, all
            // six channel entries are written empty.
            if ((Math.Abs(stats.meanTargetLab.a) < 10d) && (Math.Abs(stats.meanTargetLab.b) < 10d))
            {
                parent.AppendChild(MakeTextElement("TargetL", ""));
                parent.AppendChild(MakeTextElement("TargetA", ""));
                parent.AppendChild(MakeTextElement("TargetB", ""));
                parent.AppendChild(MakeTextElement("MeanL", ""));
                parent.AppendChild(MakeTextElement("MeanA", ""));
                parent.AppendChild(MakeTextElement("MeanB", ""));
            }
            else
            {
                parent.AppendChild(MakeTextElement("TargetL", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.L)));
                parent.AppendChild(MakeTextElement("TargetA", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.a)));
                parent.AppendChild(MakeTextElement("TargetB", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.b)));
                parent.AppendChild(MakeTextElement("MeanL", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.L)));
                parent.AppendChild(MakeTextElement("MeanA", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.a)));
                parent.AppendChild(MakeTextElement("MeanB", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.b)));
            }
        }

        /// <summary>
        /// Writes a density entry: ink color number, titles, and target, tolerance, mean, minimum,
        /// maximum and mean delta, all to NUM_SIG_DIGITS decimals.
        /// </summary>
        private void CreateDensityElement(XmlElement parent, ColorAttributeStatistics stats)
        {
            parent.AppendChild(MakeTextElement("ColorNumber", stats.colorNumber.ToString()));
            // Target
            string targetName = _resources.GetTranslatedString("Density");
            if (stats.usesOKSheet)
                targetName = _resources.GetTranslatedString("MeanDensity");

            parent.AppendChild(MakeTextElement("TargetTitle", targetName));
            parent.AppendChild(MakeTextElement("ToleranceTitle", _resources.GetTranslatedString("ToleranceDDensity")));
            parent.AppendChild(MakeTextElement("MeasuredTitle", _resources.GetTranslatedString("MeanDensity")));
            parent.AppendChild(MakeTextElement("MinTitle", _resources.GetTranslatedString("MinDensity")));
            parent.AppendChild(MakeTextElement("MaxTitle", _resources.GetTranslatedString("MaxDensity")));
            parent.AppendChild(MakeTextElement("MeanDeltaTitle", _resources.GetTranslatedString("MeanDelta")));
           
            parent.AppendChild(MakeTextElement("Target", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTarget)));
            parent.AppendChild(MakeTextElement("Tolerance", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.tolerance)));
            parent.AppendChild(MakeTextElement("Measured", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasured)));
            parent.AppendChild(MakeTextElement("Min", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.minMeasured)));
            parent.AppendChild(MakeTextElement("Max", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.maxMeasured)));
            parent.AppendChild(MakeTextElement("MeanDelta", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanDelta)));
        }

        /// <summary>
        /// Same layout as the density entry, but every trapping value is rounded to a whole number
        /// with f0, so 23.6 is written as "24".
        /// </summary>
        private void CreateTrappingElement(XmlElement parent, ColorAttributeStatistics stats)
        {
            parent.AppendChild(MakeTextElement("ColorNumber", stats.colorNumber.ToString()));

            // Target
            string targetName = _resources.GetTranslatedString("Trapping");
            if (stats.usesOKSheet)
                targetName = _resources.GetTranslatedString("MeanTrapping");
            parent.AppendChild(MakeTextElement("TargetTitle", targetName));
            parent.AppendChild(MakeTextElement("ToleranceTitle", _resources.GetTranslatedString("ToleranceDTrapping")));
            parent.AppendChild(MakeTextElement("MeasuredTitle", _resources.GetTranslatedString("MeanTrapping")));
            parent.AppendChild(MakeTextElement("MinTitle", _resources.GetTranslatedString("MinTrapping")));
            parent.AppendChild(MakeTextElement("MaxTitle", _resources.GetTranslatedString("MaxTrapping")));
            parent.AppendChild(MakeTextElement("MeanDeltaTitle", _resources.GetTranslatedString("MeanDelta")));

            parent.AppendChild(MakeTextElement("Target", string.Format("{0:f0}", stats.meanTarget)));
            parent.AppendChild(MakeTextElement("Measured", string.Format("{0:f0}", stats.meanMeasured)));
            parent.AppendChild(MakeTextElement("Tolerance", string.Format("{0:f0}", stats.tolerance)));
            parent.AppendChild(MakeTextElement("Min", string.Format("{0:f0}", stats.minMeasured)));
            parent.AppendChild(MakeTextElement("Max", string.Format("{0:f0}", stats.maxMeasured)));
            parent.AppendChild(MakeTextElement("MeanDelta", string.Format("{0:f0}", stats.meanDelta)));
        }

        /// <summary>
        /// Writes a gray balance entry like the Lab entry, but always fills the channel values and
        /// adds a chart scale from CalculateLabScale. It does not write Min and Max.
        /// </summary>
        private void CreateGrayBalanceElement(XmlElement parent, ColorAttributeStatistics stats)
        {
            // Target
            string targetName = _resources.GetTranslatedString("Lab");
            if (stats.usesOKSheet)
                targetName = _resources.GetTranslatedString("MeanLab"); 
            parent.AppendChild(MakeTextElement("TargetTitle", targetName));
            parent.AppendChild(MakeTextElement("ToleranceTitle", _resources.GetTranslatedString("ToleranceDE")));
            parent.AppendChild(MakeTextElement("MeasuredTitle", _resources.GetTranslatedString("MeanLab")));
            parent.AppendChild(MakeTextElement("MeanDeltaTitle", _resources.GetTranslatedString("MeanDE")));
            parent.AppendChild(MakeTextElement("MaxDeltaTitle", _resources.GetTranslatedString("MaxDE")));


            string target = string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{1:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{2:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}",
                    stats.meanTargetLab.L,
                    stats.meanTargetLab.a,
                    stats.meanTargetLab.b);
            string measured = string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{1:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{2:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}",
                    stats.meanMeasuredLab.L,
                    stats.meanMeasuredLab.a,
                    stats.meanMeasuredLab.b);

            parent.AppendChild(MakeTextElement("Target", target));
            parent.AppendChild(MakeTextElement("Measured", measured));
            parent.AppendChild(MakeTextElement("Tolerance", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.tolerance)));
            parent.AppendChild(MakeTextElement("MeanDelta", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanDelta)));
            parent.AppendChild(MakeTextElement("MaxDelta", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.maxDelta)));


            parent.AppendChild(MakeTextElement("TargetL", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.L)));
            parent.AppendChild(MakeTextElement("TargetA", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.a)));
            parent.AppendChild(MakeTextElement("TargetB", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.b)));
            parent.AppendChild(MakeTextElement("MeanL", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.L)));
            parent.AppendChild(MakeTextElement("MeanA", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.a)));
            parent.AppendChild(MakeTextElement("MeanB", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.b)));

            // The scale is the smallest step of the 1, 2, 5, 10, 20, 50, 100 series that is larger
            // than the padded largest channel difference.
            double scale = CalculateLabScale(stats);
            parent.AppendChild(MakeTextElement("Scale", string.Format("{0:f0}",scale)));
        }

        /// <summary>
        /// Writes the column titles shared by the paper Lab, density and brightness entries.
        /// </summary>
        private void CreatePaperTitles(XmlElement parent)
        {
            parent.AppendChild(MakeTextElement("TargetTitle", "Target"));
            parent.AppendChild(MakeTextElement("ToleranceTitle", _resources.GetTranslatedString("Tolerance")));
            parent.AppendChild(MakeTextElement("MeasuredTitle", _resources.GetTranslatedString("Measured")));
            parent.AppendChild(MakeTextElement("MeanDeltaTitle", _resources.GetTranslatedString("MeanDelta")));
            parent.AppendChild(MakeTextElement("MaxDeltaTitle", _resources.GetTranslatedString("MaxDelta")));

        }

        /// <summary>
        /// Writes a paper Lab entry: pipe-joined target and measured Lab, tolerance, mean and
        /// maximum delta, the six channel values and a scale. Channels are always filled, whatever
        /// the a and b values.
        /// </summary>
        private void CreatePaperLabElement(XmlElement parent, ColorAttributeStatistics stats)
        {
                CreatePaperTitles(parent);

                string target = string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{1:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{2:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}",
                    stats.meanTargetLab.L,
                    stats.meanTargetLab.a,
                    stats.meanTargetLab.b);
                string measured = string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{1:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}|{2:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}",
                    stats.meanMeasuredLab.L,
                    stats.meanMeasuredLab.a,
                    stats.meanMeasuredLab.b);

                parent.AppendChild(MakeTextElement("Target", target));
                parent.AppendChild(MakeTextElement("Measured", measured));
                parent.AppendChild(MakeTextElement("Tolerance", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.tolerance)));
                parent.AppendChild(MakeTextElement("MeanDelta", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanDelta)));
                parent.AppendChild(MakeTextElement("MaxDelta", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.maxDelta)));

                parent.AppendChild(MakeTextElement("TargetL", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.L)));
                parent.AppendChild(MakeTextElement("TargetA", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.a)));
                parent.AppendChild(MakeTextElement("TargetB", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.b)));
                parent.AppendChild(MakeTextElement("MeanL", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.L)));
                parent.AppendChild(MakeTextElement("MeanA", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.a)));
                parent.AppendChild(MakeTextElement("MeanB", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.b)));

                double scale = CalculateLabScale(stats);
                parent.AppendChild(MakeTextElement("Scale", string.Format("{0:f0}", scale)));
        }


        /// <summary>
        /// Writes a paper density entry of single values, using the same titles as the paper Lab
        /// entry.
        /// </summary>
        private void CreatePaperDensityElement(XmlElement parent, ColorAttributeStatistics stats)
        {
            // target
            CreatePaperTitles(parent);

                    parent.AppendChild(MakeTextElement("Target", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTarget)));
                    parent.AppendChild(MakeTextElement("Measured", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasured)));
                    parent.AppendChild(MakeTextElement("Tolerance", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.tolerance)));
                    parent.AppendChild(MakeTextElement("MeanDelta", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanDelta)));
                    parent.AppendChild(MakeTextElement("MaxDelta", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.maxDelta)));
        }

        /// <summary>
        /// Brightness entries use exactly the paper density layout.
        /// </summary>
        private void CreatePaperBrightnessElement(XmlElement parent, ColorAttributeStatistics stats)
        {
            CreatePaperDensityElement(parent, stats);
        }

        /// <summary>
        /// Writes a marker entry in a G7 group with blank G7Name, Failures and PercentInTol.
        /// CreateAttributeElement writes one with tone 0 and target 0 before a side's first entry
        /// of the group; CreateAllAttributeElements writes one with tone 100 and a fixed target
        /// after the side's entries.
        /// </summary>
        private void CreateG7SpecialElement(XmlElement parent, string groupName, string attributeName, string displayName, double toneValue, double target)
        {
            XmlElement xmlAttribute = _xmlDocument.CreateElement(groupName);
            parent.AppendChild(xmlAttribute);
            xmlAttribute.AppendChild(MakeTextElement("Attribute", attributeName));
            xmlAttribute.AppendChild(MakeTextElement("ColorName", displayName));
            xmlAttribute.AppendChild(MakeTextElement("G7Name", ""));
            xmlAttribute.AppendChild(MakeTextElement("ToneValue", string.Format("{0:f0}", toneValue)));
            xmlAttribute.AppendChild(MakeTextElement("Target", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", target)));
            xmlAttribute.AppendChild(MakeTextElement("Value", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", target)));
            xmlAttribute.AppendChild(MakeTextElement("Failures", ""));
            xmlAttribute.AppendChild(MakeTextElement("PercentInTol", ""));
        }

         private void CreateG7CMY300OverprintElement(XmlElement parent, string groupName, string attributeName, string displayName)
        {
            XmlElement xmlAttribute = _xmlDocument.CreateElement(groupName);
            parent.AppendChild(xmlAttribute);
            xmlAttribute.AppendChild(MakeTextElement("Attribute", attributeName));
            xmlAttribute.AppendChild(MakeTextElement("ColorName", displayName));
            xmlAttribute.AppendChild(MakeTextElement("G7Name", ""));
            xmlAttribute.AppendChild(MakeTextElement("Failures", ""));
            xmlAttribute.AppendChild(MakeTextElement("PercentInTol", ""));
        }

        /// <summary>
        /// Writes a G7 entry. It derives a G7 patch name and a tone value from the color name, then
        /// writes the target, the value, the measured and target Lab, and the tolerance. Names that
        /// match neither naming pattern get an empty G7Name and a ToneValue of "-1".
        /// </summary>
        private void CreateG7Element(XmlElement parent, ColorAttributeStatistics stats)
        {
            string g7Name = "";
            int[] cmyk = new int[3] { -1, -1, -1 };
            string gbDisplayName = GrayBalanceDisplayName(stats.colorName);
            // Matches a space followed by three slash-separated numbers in the gray balance
            // display name. For example, " 50/40/40" gives 50, 40 and 40 after the split;
            // int.TryParse accepts the leading space.
            Regex pattern = new Regex(@" \d+/\d+/\d+");
            Match match = pattern.Match(gbDisplayName);
            if (match.Success)
            {
                string[] cmykText = match.ToString().Split('/');
                int.TryParse(cmykText[0], out cmyk[0]);
                int.TryParse(cmykText[1], out cmyk[1]);
                int.TryParse(cmykText[2], out cmyk[2]);
            }
            // The three-value lookup runs only when all three numbers are positive. Otherwise the
            // raw name is tried as a neutral tint.
            if (cmyk[0] > 0 && cmyk[1] > 0 && cmyk[2] > 0)
             {
            // see if we can find a GC
                EG7GrayBalancePatch patchType = G7Utility.GetGrayTintPatchType(ColorBar.EPatchType.cbpGRAYBALANCE,
                                                                            cmyk[0], cmyk[1], cmyk[2]);
                // Only the HR, SC and HC patch types get a name; every other result leaves G7Name
                // empty.
                switch (patchType)
                {
                    case EG7GrayBalancePatch.G7PatchHR:
                        g7Name = "HR";
                        break;
                    case EG7GrayBalancePatch.G7PatchSC:
                        g7Name = "SC";
                        break;
                    case EG7GrayBalancePatch.G7PatchHC:
                        g7Name = "HC";
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // Looks for an underscore followed by digits and a percent sign in the raw color
                // name.
                Regex neutralPattern = new Regex(@"_\d+%");
                match = neutralPattern.Match(stats.colorName);
                if (match.Success)
                {
                    // The digits between the underscore and the percent sign are parsed. For example,
                    // "_50%" gives 50.
                    int.TryParse(match.ToString().Substring(1, match.Length - 2), out cmyk[0]);
                    EG7GrayBalancePatch patchType = G7Utility.GetNeutralTintPatchType(cmyk[0]);
                    switch (patchType)
                    {
                        case EG7GrayBalancePatch.G7PatchHR:
                            g7Name = "HR";
                            break;
                        case EG7GrayBalancePatch.G7PatchSC:
                            g7Name = "SC";
                            break;
                        case EG7GrayBalancePatch.G7PatchHC:
                            g7Name = "HC";
                            break;

                        default:
                            break;
                    }
                }
            }

            parent.AppendChild(MakeTextElement("G7Name", g7Name));
            // ToneValue is the first parsed number. It stays -1 only when neither pattern matched,
            // and becomes 0 when a match failed to parse.
            parent.AppendChild(MakeTextElement("ToneValue", string.Format("{0:f0}", cmyk[0])));
            parent.AppendChild(MakeTextElement("Target", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTarget)));
            // G7 CMY L entries report the mean delta as their value and add a chart scale. The
            // other G7 attributes report the mean measured value.
            if (stats.attributeType == EAttributeType.attributeTypeG7CMYL)
            {
                parent.AppendChild(MakeTextElement("Value", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanDelta)));  
                double scale = CalculateLabScale(stats);
                parent.AppendChild(MakeTextElement("Scale", string.Format("{0:f0}", scale)));
                }
            else
            {
               parent.AppendChild(MakeTextElement("Value", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasured)));
            }
            parent.AppendChild(MakeTextElement("MeasuredL", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.L)));
            parent.AppendChild(MakeTextElement("MeasuredA", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.a)));
            parent.AppendChild(MakeTextElement("MeasuredB", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.b)));
            parent.AppendChild(MakeTextElement("TargetL", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.L)));
            parent.AppendChild(MakeTextElement("TargetA", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.a)));
            parent.AppendChild(MakeTextElement("TargetB", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTargetLab.b)));
            parent.AppendChild(MakeTextElement("Tolerance", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.tolerance)));
        }

         /// <summary>
         /// Writes a CTV marker entry for a color at the given target. It builds a statistics
         /// object whose name is the color and target joined by '_', for example "Cyan_100", and
         /// passes it to CreateCTVElement.
         /// </summary>
         private void CreateCTVSpecialElement(XmlElement parent, string colorName, double target)
        {
                XmlElement xmlAttribute = _xmlDocument.CreateElement("CTV");
                parent.AppendChild(xmlAttribute);
                xmlAttribute.AppendChild(MakeTextElement("Attribute", "CTV"));
                xmlAttribute.AppendChild(MakeTextElement("ColorName", colorName));
                ColorAttributeStatistics stats = new ColorAttributeStatistics();
                stats.colorName = string.Format("{0}_{1}", colorName, target);
                stats.colorNumber = 0;
                stats.meanTarget = target;
                stats.maxMeasured = 0;
                stats.tolerance = 0;
                stats.minMeasured = 0;
                stats.maxMeasured = 0;
                stats.meanDelta = 0;
                CreateCTVElement(xmlAttribute, stats);
        }

        /// <summary>
        /// Writes a CTV entry's titles and values. ColorNumber comes from the running CTV block
        /// counter, not from the statistics, so every entry in a block shares one number.
        /// </summary>
        private void CreateCTVElement(XmlElement xmlAttribute, ColorAttributeStatistics stats)
        {
            int target = 0;
            string colorName = ColorDisplayName(stats.colorName);
            char[] delimiterChars = { '_', '%' };
            String[] parsed = colorName.Split(delimiterChars,StringSplitOptions.RemoveEmptyEntries);
            int.TryParse(parsed[parsed.Length - 1], out target);
            xmlAttribute.AppendChild(MakeTextElement("ColorNumber", _CTVcolorNumber.ToString()));
            string title = _resources.GetTranslatedString("CTV");
            // With an OK-sheet target, the target title changes to the mean CTV text.
            if (stats.usesOKSheet)
                title = _resources.GetTranslatedString("MeanCTV");
            xmlAttribute.AppendChild(MakeTextElement("TargetTitle", title));
            xmlAttribute.AppendChild(MakeTextElement("ToleranceTitle", _resources.GetTranslatedString("ToleranceDCTV")));
            xmlAttribute.AppendChild(MakeTextElement("MeasuredTitle", _resources.GetTranslatedString("MeanCTV")));
            xmlAttribute.AppendChild(MakeTextElement("MinTitle", _resources.GetTranslatedString("MinCTV")));
            xmlAttribute.AppendChild(MakeTextElement("MaxTitle", _resources.GetTranslatedString("MaxCTV")));
            xmlAttribute.AppendChild(MakeTextElement("MeanDeltaTitle", _resources.GetTranslatedString("MeanDelta")));
            xmlAttribute.AppendChild(MakeTextElement("Target", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanTarget)));
            xmlAttribute.AppendChild(MakeTextElement("Measured", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasured)));
            xmlAttribute.AppendChild(MakeTextElement("Tolerance", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.tolerance)));
            xmlAttribute.AppendChild(MakeTextElement("Min", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.minMeasured)));
            xmlAttribute.AppendChild(MakeTextElement("Max", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.maxMeasured)));
            xmlAttribute.AppendChild(MakeTextElement("MeanDelta", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanDelta)));
            xmlAttribute.AppendChild(MakeTextElement("MeanL", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.L)));
            xmlAttribute.AppendChild(MakeTextElement("MeanA", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.a)));
            xmlAttribute.AppendChild(MakeTextElement("MeanB", string.Format("{0:f" + ATSIICore.ATSIIConstants.NUM_SIG_DIGITS.ToString() + "}", stats.meanMeasuredLab.b)));
        }


        /// <summary>
        /// Writes the attribute entries of each side that has a row, from its statistics list. At
        /// the side's end it closes any open CTV block and adds the closing G7 markers. Counters
        /// are reset per side, so the front side's blocks never carry over to the back.
        /// </summary>
        public void CreateAllAttributeElements()
        {
            if (_frontRow != null)
            {
                // Zeroing these means a new side starts with no open CTV block and numbers its CTV
                // blocks from 1.
                _G7CMYCount = 0;
                _G7KCount = 0;
                _CTVCount = 0;
                _CTVcolorNumber = 0;
                foreach (ColorAttributeStatistics stats in _frontJobStats)
                {
                    CreateAttributeElement(_frontElement, stats);
                }
                // These close a CTV block still open at the side's end with its 100-target entry,
                // and the G7 groups with a 100-tone entry using the fixed targets shown. A G7
                // entry is written only if at least one entry of that group appeared on this side.
                if (_CTVCount > 0)
                {
                    CreateCTVSpecialElement(_frontElement, _lastDisplayName, 100);
                }
                if (_G7CMYCount > 0)
                {
                    CreateG7SpecialElement(_frontElement, "G7CMY", "", "", 100, 1.40);
                }
                if (_G7KCount > 0)
                {
                    CreateG7SpecialElement(_frontElement, "G7K", "", "", 100, 1.64);
                }
            }
            if (_backRow != null)
            {
                _G7CMYCount = 0;
                _G7KCount = 0;
                _CTVCount = 0;
                _CTVcolorNumber = 0;
                foreach (ColorAttributeStatistics stats in _backJobStats)
                {
                    CreateAttributeElement(_backElement, stats);
                }
                if (_CTVCount > 0)
                {
                    CreateCTVSpecialElement(_backElement, _lastDisplayName, 100);
                }
                if (_G7CMYCount > 0)
                {
                    CreateG7SpecialElement(_backElement, "G7CMY", "", "", 100, 1.40);
                }
                if (_G7KCount > 0)
                {
                    CreateG7SpecialElement(_backElement, "G7K", "", "", 100, 1.64);
                }
            }
        }

        /// <summary>
        /// Writes one attribute entry under a side element, whose element name is the statistics
        /// group name. It first opens or closes CTV blocks and writes G7 group markers as needed.
        /// The element then gets its group-specific content, a failure count and a percentage in
        /// tolerance, and the entry's failures are checked for the job status.
        /// </summary>
        private void CreateAttributeElement(XmlElement parent, ColorAttributeStatistics stats)
        {
            string displayName;
            // The patch lookup runs for every entry, including CTV entries, so every statistics
            // color name must be in the map.
            ColorBar.EPatchType colorType = _colorPatch[stats.colorName];
            if (stats.groupName == "CTV")
            {
                // CTV entries are grouped by base name. For example, "Cyan_50%" and "Cyan_75%"
                // both become "Cyan" and fall into one block.
                displayName = ColorBaseName(stats.colorName);
            }
            else if (colorType == ColorBar.EPatchType.cbpPAPER)
            {
                displayName = PaperDisplayName(stats.colorName);
            }
            else if (colorType == ColorBar.EPatchType.cbpGRAYBALANCE)
            {
                displayName = GrayBalanceDisplayName(stats.colorName);
            }
            else
            {
                displayName = ColorDisplayName(stats.colorName);
            }
            // A change of name while a CTV block is open closes that block with a 100-target
            // marker. Example: after two Cyan CTV entries, the first Magenta CTV entry writes the
            // closing Cyan marker, then opens a Magenta block below.
            if (displayName != _lastDisplayName && _CTVCount != 0)
            {
                CreateCTVSpecialElement(parent, _lastDisplayName, 100);
                _lastDisplayName = displayName;
                _CTVCount = 0;
            }

            switch (stats.groupName)
            {
                case "G7CMY":
                    // Only the side's first G7CMY or G7K entry is preceded by a zero-tone marker,
                    // because the counters rise as entries are written.
                    if (_G7CMYCount == 0)
                    {
                        CreateG7SpecialElement(parent, stats.groupName, "", "", 0, 0);

                    }
                    break;
                case "G7K":
                    if (_G7KCount == 0)
                    {
                        CreateG7SpecialElement(parent, stats.groupName, "", "", 0, 0);

                    }
                    break;
                 case "CTV":
                    // Opening a block numbers it, writes its zero-target marker, attaches the
                    // ink's display color under the side's first CTV element and records the
                    // block's name.
                    if (_CTVCount == 0)
                    {
                        _CTVcolorNumber++;
                        CreateCTVSpecialElement(parent, displayName, 0);
                        CreateCTVDisplayColor(parent, displayName);
                         _lastDisplayName = displayName;
                        _CTVCount++;
                    }
                    break;
            }

            // The group name is used directly as the element name, so it must be a valid XML name.
            XmlElement xmlAttribute = _xmlDocument.CreateElement(stats.groupName);
            parent.AppendChild(xmlAttribute);
            string attributeName = ResourceBundleEAttributeType.GetResourceBundle().GetString(stats.attributeType);
            xmlAttribute.AppendChild(MakeTextElement("Attribute", attributeName));
            xmlAttribute.AppendChild(MakeTextElement("ColorName", displayName));

            switch (stats.groupName)
            {
                case "LAB":
                    CreateLabElement(xmlAttribute, stats);
                    break;
                case "DENSITY":
                    CreateDensityElement(xmlAttribute, stats);
                    // Called after the DENSITY entry is appended, so the side always has a DENSITY
                    // element to hold the color.
                    CreateDensityDisplayColor(parent, stats);
                    break;
              case "CTV":
                    CreateCTVElement(xmlAttribute, stats);
                    _CTVCount++;
                    break;
                case "TRAPPING":
                    CreateTrappingElement(xmlAttribute, stats);
                    CreateTrappingDisplayColor(parent, stats);
                    break;
                case "GRAYBALANCE":
                    CreateGrayBalanceElement(xmlAttribute, stats);
                    break;
                // Paper entries choose a layout by attribute. Attribute types not listed get only
                // the Attribute, ColorName, Failures and PercentInTol entries.
                case "PAPER":
                    switch (stats.attributeType)
                    {
                          case EAttributeType.attributeTypeLAB:
                             case EAttributeType.attributeTypeDELTAECMC:
                                case EAttributeType.attributeTypeDELTAECIE94:
                                 case EAttributeType.attributeTypeDELTAECIE2000:
                                 case EAttributeType.attributeTypeG7CMYL:
                        CreatePaperLabElement(xmlAttribute, stats);
                         break;
                    case EAttributeType.attributeTypeDENSITY:
                        CreatePaperDensityElement(xmlAttribute, stats);
                        break;
                    case EAttributeType.attributeTypeBRIGHTNESS:
                        CreatePaperBrightnessElement(xmlAttribute, stats);
                        break;
                    
                    }
                    break;
                case "G7CMY":
                    CreateG7Element(xmlAttribute, stats);
                    _G7CMYCount++;
                    break;
                case "G7K":
                    CreateG7Element(xmlAttribute, stats);
                    _G7KCount++;
                    break;
                case "G7AB":
                    CreateG7Element(xmlAttribute, stats);
                    break;
            }


            xmlAttribute.AppendChild(MakeTextElement("Failures", stats.failCount.ToString()));
            // Percentage of keys within tolerance, rounded to a whole number. For example, 20
            // total and 3 failed give 85.0, written as "85".
            double inTolerance = ((double)(stats.totalCount - stats.failCount) / (double)stats.totalCount) * 100f;
            xmlAttribute.AppendChild(MakeTextElement("PercentInTol", string.Format("{0:f0}", inTolerance)));
            // The fail count, summed over sheets, is the count that decides whether a job-level
            // flag is raised.
            CheckJobStatus(stats.colorName, stats.attributeType, stats.failCount);
        }

        /// <summary>
        /// Picks a chart scale from the largest absolute difference between the measured and target
        /// L, a and b, after padding it by 2 percent. Example: differences of 0.3, 1.5 and 0.8 give
        /// 1.53, which passes 1 but not 2, so the scale is 2. Any padded difference of 50 or more
        /// gives 100.
        /// </summary>
        private double CalculateLabScale(ColorAttributeStatistics stats)
        {
            double maxDelta = Math.Max(Math.Max(Math.Abs(stats.meanMeasuredLab.L - stats.meanTargetLab.L),
                            Math.Abs(stats.meanMeasuredLab.a - stats.meanTargetLab.a)),
                            Math.Abs(stats.meanMeasuredLab.b - stats.meanTargetLab.b)) * 1.02; // add some for rounding
            double scale = 1.0;
            if (maxDelta >= scale)
                scale = 2.0;
            if (maxDelta >= scale)
                scale = 5.0;
            if (maxDelta >= scale)
                scale = 10.0;
            if (maxDelta >= scale)
                scale = 20.0;
            if (maxDelta >= scale)
                scale = 50.0;
            if (maxDelta >= scale)
                scale = 100.0;
            return scale;
        }



        /// <summary>
        /// Builds the same detached single-text element as CreateValueElement; it is used by the
        /// private writers.
        /// </summary>
        private XmlElement MakeTextElement(string strElementName, string strElementValue)
        {
            XmlElement element = _xmlDocument.CreateElement(strElementName);
            element.AppendChild(_xmlDocument.CreateTextNode(strElementValue));
            return element;
        }

        /// <summary>
        /// Removes the first "(n)" group with exactly one digit, so "Coated(2)" becomes "Coated".
        /// Groups with more digits, such as "(12)", are kept.
        /// </summary>
        private string PaperDisplayName(string fullName)
        {
            // format paper name by removing the production sheet multiple indicator
            string displayName = fullName;
            Regex pattern = new Regex(@"\(\d\)");
            Match match = pattern.Match(displayName);
            if (match.Success)
            {
                displayName = displayName.Remove(match.Index, match.Length);
            }
            return displayName;
        }

        /// <summary>
        /// Removes every "(d.d)" group, one digit on each side of the dot, by matching again after
        /// each removal. "Cyan(1.4)(1.5)" becomes "Cyan", while "(12.5)" is kept.
        /// </summary>
        private string ColorDisplayName(string fullName)
        {
            // format color name by removing the appended density
            // ie Yellow(2.6)

            string displayName = fullName;
            Regex pattern = new Regex(@"\(\d\.\d\)");
            Match match = pattern.Match(displayName);
            while (match.Success)
            {
                displayName = displayName.Remove(match.Index, match.Length);
                match = pattern.Match(displayName);
            }

            return displayName;
        }

        /// <summary>
        /// Returns the text before the first '(' or '_', ignoring empty pieces: "Cyan_50%" gives
        /// "Cyan" and "_Cyan" also gives "Cyan". A name made only of these delimiters, or an empty
        /// name, leaves no piece, so indexing throws IndexOutOfRangeException.
        /// </summary>
        private string ColorBaseName(string fullName)
        {
            
            char[] delimiterChars = { '(', '_'};
            return fullName.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries)[0];
        }

        /// <summary>
        /// Builds the translated gray balance attribute name, a space, and every percentage found
        /// in the name joined by '/'. For example, "Gray_50%_40%_40%" gives that name followed by "
        /// 50/40/40", which CreateG7Element later parses.
        /// </summary>
        private string GrayBalanceDisplayName(string fullName)
        {
            int i = 0;
            string displayName = ResourceBundleEAttributeType.GetResourceBundle().GetString(EAttributeType.attributeTypeGRAYBALANCE) + " ";
            // One or more underscores may precede each number, and only the digits of capture
            // group 1 are appended.
            Regex pattern = new Regex(@"_+(\d+)\%");
            for (Match match = pattern.Match(fullName); match.Success; match = match.NextMatch())
            {
                i++;
                if (i > 1) displayName += "/";
                displayName += match.Groups[1];
            }
            return displayName;
        }
        /// <summary>
        /// Returns the enum name of the known color with the smallest CIEDE2000 difference from the
        /// given Lab value. It scans every entry in table order, keeps the earlier entry on a tie,
        /// and stops early on an exact match.
        /// </summary>
        private string FindClosestKnownColor(XRite.ColorEnumerations.ColorStructs.CIELABCOORD lab)
        {
            double distance = 0.0d;
            double minDistance = 100000000;
            int index = 0;
            for (int i = 0; i < knownColors.Length; i++)
            {
                XRite.ColorEnumerations.ColorStructs.CIELABCOORD knownLab = new XRite.ColorEnumerations.ColorStructs.CIELABCOORD( knownColorLab[i,0],knownColorLab[i,1],knownColorLab[i,2]);
                // The argument passed by ref is compared with one table row per step.
                distance = _colorCalculator.GetLabToDE2000(ref lab, ref knownLab, 3, 1, 1);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    index = i;
                }
                // A distance of zero cannot be beaten, so the scan ends there.
                if (distance == 0)
                    break;
            }

            // Returns the enum name as text, for example "Red", and that text becomes the
            // display-color entry's value.
            return knownColors[index].ToString();

        }
    }
}
