/*
 * Lets a user pick a job and turns it into a report. The constructor subscribes to the chooser's
 * ProjectSelected and JobSelected events, and Run shows the chooser. When a job is picked,
 * OnJobSelected looks up its job info, optionally shows the options dialog, locks the job and asks
 * the report generator for a PDF. It passes GetXmlReport as the callback that produces the XML
 * data. The project must be selected before the job, because the stored project name feeds both
 * the lookup and the file name. The job info is kept in a field so the later callback can reach
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using ATSIICore;
using ATSIICore.Jobs;
using ATSIICore.Report;
using ATSIICore.UI;
using GenericGUI;
using AlraLio.Utility.Diagnostics;
using AlraLio.Utility.IniFile;

namespace Report
{
    public class StandardsReportController
    {
        private readonly IJobChooserView jobChooser;
        private readonly IJobDataSource jobDataSource;
        private readonly string reportsDirectory;
        private readonly ReportGenerator reportGenerator;
        private readonly ReportDataSourceFactory factory;
        private readonly IReportBuilder reportBuilder;
        /// <summary>
        /// This is not readonly because the options dialog's choice replaces it on each job
        /// selection. Without a dialog, the dictionary from the constructor is used.
        /// </summary>
        private Dictionary<EAttributeType, bool> reportOptions;
        private readonly ShowerWaitDialog shower;
        private readonly IJobLocker jobLocker;

        // state variables
        private string selectedProject;

        // dependencies
        private readonly INIFileFactory iniFileFactory;
        private readonly IReportOptionsDialogShower reportOptionsShower;
        private readonly ReportDensityOnlyController densityOnlyOptionsController;
        /// <summary>
        /// This is set on every job selection and read afterwards by GetXmlReport when the
        /// generator calls back.
        /// </summary>
        private IJobInfoDB jobInfo;

        public StandardsReportController(IJobChooserView jobChooser,
                                         IJobDataSource jobDataSource,
                                         string reportsDirectory,
                                         ReportGenerator reportGenerator,
                                         INIFileFactory iniFileFactory,
                                         ReportDataSourceFactory factory,
                                         IReportBuilder reportBuilder,
                                         Dictionary<EAttributeType, bool> reportOptions,
                                         IReportOptionsDialogShower reportOptionsShower,
                                         ReportDensityOnlyController densityOnlyOptionsController,
                                         ShowerWaitDialog shower,
                                         IJobLocker jobLocker)
        {
            this.jobChooser = jobChooser;
            this.jobDataSource = jobDataSource;
            this.reportsDirectory = reportsDirectory;
            this.reportGenerator = reportGenerator;
            this.iniFileFactory = iniFileFactory;
            this.factory = factory;
            this.reportBuilder = reportBuilder;
            this.reportOptions = reportOptions;
            this.reportOptionsShower = reportOptionsShower;
            this.densityOnlyOptionsController = densityOnlyOptionsController;
            this.shower = shower;
            this.jobLocker = jobLocker;

            // Subscribing here means a controller reacts to chooser events as soon as it is
            // constructed, even before Run.
            jobChooser.JobSelected += OnJobSelected;
            jobChooser.ProjectSelected += OnProjectSelected;
        }

        /// <summary>
        /// If no project event arrives before a job event, selectedProject is still null. The
        /// lookup then gets null, and String.Format renders it as empty, for example "_J1.pdf".
        /// </summary>
        private void OnProjectSelected(string strProject)
        {
            selectedProject = strProject;
        }

        public void Run()
        {
            jobChooser.ShowDialog();
        }

        private void OnJobSelected(string strJob)
        {
            // Both default to true, so with no options dialog the report is generated with the
            // constructor's options and then opened.
            bool optionsSetByUser = true;
            bool displayReport = true;

            // look up the report info
            jobInfo = jobDataSource.GetIJobInfo(strJob, selectedProject);

            // display report options dialog here for user to pick options and generate report
            if (reportOptionsShower != null)
            {
                // The density-only view is refreshed for this job's ID before the options dialog
                // appears.
                if (densityOnlyOptionsController != null)
                {
                    densityOnlyOptionsController.UpdateDensityOnlyView(jobInfo.GetJobID());
                }

                // A false return means the user did not confirm. Nothing is then locked or
                // generated.
                optionsSetByUser = reportOptionsShower.Show();
                reportOptions = reportOptionsShower.ReportOptions;
                displayReport = reportOptionsShower.DisplayReport;
            }

            if (optionsSetByUser)
            {
                // The using block disposes the lock on every path, including a failed lock or a
                // caught exception.
                using (IJobLock jobLock = jobLocker.Lock(jobInfo))
                {
                    // If the lock could not be taken, the selection is silently ignored, with no
                    // report and no message.
                    if (jobLock.IsLocked)
                    {
                        try
                        {
                            // The report name is used three ways. With ReportName "Std", project
                            // "P" and job "J", the output is "P_J.pdf", the template is "Std.rdlx"
                            // and the data file is "<default writer dir>\Std.xml".
                            string suffix = reportGenerator.ReportName;
                            string destinationFilename = String.Format("{0}_{1}.pdf", selectedProject, strJob);
                            string reportTemplateFilename = reportGenerator.ReportName + ".rdlx";
                            // The data file is joined with a literal backslash, so the directory
                            // from the INI factory should not end in one.
                            string dataFileSpec = iniFileFactory.GetDefaultFileWriterDirectory() + "\\" + reportGenerator.ReportName + ".xml";

                            // GetXmlReport is passed as a delegate, and the generator calls it
                            // with the attribute set to get the report's XML.
                            reportGenerator.GenerateReport(destinationFilename, suffix, reportOptions, GetXmlReport, reportTemplateFilename, dataFileSpec, shower);

                            // open the report
                            if (displayReport)
                            {
                                // ReportFileName is read only after generation, so it refers to
                                // the file just produced.
                                OpenDocument(reportGenerator.ReportFileName);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception from building names, generating or opening is shown to
                            // the user instead of propagating to the event raiser.
                            shower.PopupErrorMessageBox(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is virtual so a subclass can replace how the finished document is launched.
        /// </summary>
        protected virtual void OpenDocument(string strReportFileSpec)
        {
            ProcessUtility utility = new ProcessUtility();
            utility.OpenDocumentWhenSystemIsIdle(strReportFileSpec);
        }

        /// <summary>
        /// The builder is first prepared with the report name and then asked for XML for the
        /// current job's ID. This relies on jobInfo having been set by OnJobSelected.
        /// </summary>
        private XmlDocument GetXmlReport(Set attributes)
        {
            this.reportBuilder.PrepareForReport(reportGenerator.ReportName);
            return this.reportBuilder.GenerateReport(jobInfo.GetJobID(), attributes);
        }
    }
}
