/*
 * Wires the standards report tool together and starts it. The attribute types read from the
 * machine's configuration go to both the options dialog shower and the controller. A ReportBuilder
 * gets its job data sources and colour calculators, and control then passes to
 * StandardsReportController.Run.
 */
using System;
using System.Windows.Forms;
using ATSIICore;
using ATSIICore.Jobs;
using ATSIICore.Report;
using ATSIICore.Report.Data;
using ATSIICore.UI;
using GenericGUI;
using Report.View;
using XRite.Utility;
using XRite.Utility.IniFile;

namespace Report
{
    /// <summary>
    /// The report tool's start: joins the real classes and runs the standards report controller.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms dialogs need the UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // This runs before any form is created, so the controls draw with visual styles.
            Application.EnableVisualStyles();
            var reportOptions = ReportBuilderHelper.GetReportAttributeTypesFromLocalMachineConfiguration();
            var reportOptionsShower = new ReportOptionsDialogShower(reportOptions, new ReportOptionsModel(), new FrmReportOptions(),
                new IniFile(FileLocationHelper.ToolIniFileSpec), null);
            var reportBuilder = new ReportBuilder(new DBJobInformationDataSource(), new DBJobReportDataSource(),
                new JobColorResultsAverager(), new JobColorResultCalculator());
            new StandardsReportController(new JobChooserView(), new JobDataSource(), null, new ReportGenerator("StandardsReport"),
                new AlraLio.Utility.IniFile.INIFileFactory(), new ReportDataSourceFactory(), reportBuilder, reportOptions,
                reportOptionsShower, null, new ShowerWaitDialog(), new JobLocker()).Run();
        }
    }
}
