/*
 * Drives the standards report tool end to end against a test database and settings folder, with
 * the chooser and options forms worked through queued UI actions. StartTool builds fresh forms and
 * a controller for each test, and RunTool queues one action per showing of the options dialog,
 * runs the chooser steps and then closes the chooser. The recording subclasses capture error
 * messages and opened documents in lists instead of showing them, and the tests check those lists
 * together with the XML data file and the PDF written to the settings folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ATSIICore;
using ATSIICore.Jobs;
using ATSIICore.Report;
using ATSIICore.Report.Data;
using ATSIICore.UI;
using GenericGUI;
using NUnit.Framework;
using Report.View;
using XRite.Utility;
using XRite.Utility.IniFile;

namespace Report.Tests
{
    /// <summary>The standards report, from the job chooser to the data file and the PDF.</summary>
    [TestFixture]
    public class StandardsReportTests
    {
        /// <summary>
        /// Keeps errors in a list instead of popping up a message box, so a failed report never
        /// leaves a modal box waiting on the UI thread.
        /// </summary>
        private class RecordingShower : ShowerWaitDialog
        {
            public readonly List<Exception> Errors = new List<Exception>();

            public override void PopupErrorMessageBox(Exception e)
            {
                Errors.Add(e);
            }
        }

        /// <summary>The controller as the start joins it, noting the documents it would open.</summary>
        private class RecordingController : StandardsReportController
        {
            public readonly List<string> Opened = new List<string>();

            /// <summary>
            /// Passes the given chooser, options form, generator and shower, with new defaults for
            /// the other collaborators; the same attributes dictionary goes to both the controller
            /// and the options dialog shower.
            /// </summary>
            public RecordingController(JobChooserView chooser, FrmReportOptions options, ReportGenerator generator, ShowerWaitDialog shower,
                Dictionary<EAttributeType, bool> attributes)
                : base(chooser, new JobDataSource(), null, generator, new AlraLio.Utility.IniFile.INIFileFactory(), new ReportDataSourceFactory(),
                    new ReportBuilder(new DBJobInformationDataSource(), new DBJobReportDataSource(), new JobColorResultsAverager(), new JobColorResultCalculator()),
                    attributes, new ReportOptionsDialogShower(attributes, new ReportOptionsModel(), options, new IniFile(FileLocationHelper.ToolIniFileSpec), null),
                    null, shower, new JobLocker())
            {
            }

            /// <summary>
            /// Records the path instead of opening the document, so the tests can count how often a
            /// finished report would be opened.
            /// </summary>
            protected override void OpenDocument(string strReportFileSpec)
            {
                Opened.Add(strReportFileSpec);
            }
        }

        private JobChooserView chooser;
        private FrmReportOptions options;
        private ReportGenerator generator;
        private RecordingShower shower;
        private RecordingController controller;

        /// <summary>
        /// Makes new forms, generator and controller for each test; the attribute flags are read
        /// from the local machine configuration in the test's settings folder.
        /// </summary>
        private void StartTool()
        {
            chooser = new JobChooserView();
            options = new FrmReportOptions();
            generator = new ReportGenerator("StandardsReport");
            shower = new RecordingShower();
            controller = new RecordingController(chooser, options, generator, shower, ReportBuilderHelper.GetReportAttributeTypesFromLocalMachineConfiguration());
        }

        /// <summary>Runs the steps in the chooser, then closes it; the options dialog takes one action a showing.</summary>
        private void RunTool(Action[] optionsActions, params Action[] chooserSteps)
        {
            // The options queue is consumed one action per showing; an action left over is never
            // run, and a showing beyond the queue gets no action.
            TestSettings.WhenShown(options, optionsActions);
            TestSettings.WhenShown(chooser, () =>
            {
                foreach (Action step in chooserSteps)
                {
                    step();
                }
                // Closing the chooser after the last step is what lets the run end.
                chooser.Close();
            });
            controller.Run();
        }

        private void Choose(string job)
        {
            // The project is selected before the job, then the report button starts the options
            // dialog for that job.
            TestSettings.Find<ListBox>(chooser, "projects").SelectedItem = "Demo";
            TestSettings.Find<ListBox>(chooser, "jobs").SelectedItem = job;
            TestSettings.Find<Button>(chooser, "report").PerformClick();
        }

        private void Generate()
        {
            TestSettings.Find<Button>(options, "_btnGenerateReport").PerformClick();
        }

        private static string DataFile(TestSettings settings)
        {
            // The data file the generator writes, under the settings folder's Output subfolder.
            return Path.Combine(settings.Folder, "Output", "StandardsReport.xml");
        }

        [Test]
        public void TheChosenJobsReportIsSavedWrittenAsPdfAndOpenedWhenTicked()
        {
            // The Report section turns opening off for the first run; these are the ini's first
            // two lines, ahead of the appended Database section.
            using (TestDatabase database = new TestDatabase("[Report]", "OpenFileInBrowser=false"))
            {
                StartTool();
                List<string> jobs = null;
                int openedAfterUntickedRun = -1;
                // Two Generate actions, one for each of the two report runs.
                RunTool(new Action[] { Generate, Generate },
                    () => Choose("Brochure"),
                    () => jobs = TestSettings.Find<ListBox>(chooser, "jobs").Items.Cast<string>().ToList(),
                    () => openedAfterUntickedRun = controller.Opened.Count,
                    () => File.WriteAllLines(FileLocationHelper.ToolIniFileSpec, File.ReadAllLines(FileLocationHelper.ToolIniFileSpec).Skip(2)),
                    () => Choose("Brochure"));

                // The Demo project lists exactly these two jobs, in this order.
                CollectionAssert.AreEqual(new[] { "Brochure", "Unprinted" }, jobs);
                Assert.AreEqual(0, openedAfterUntickedRun);
                XmlDocument report = new XmlDocument();
                report.Load(DataFile(database));
                XmlElement jobInfo = report.DocumentElement["JobInfo"];
                Assert.AreEqual("StandardsReport", report.DocumentElement["Text"]["ReportName"].InnerText);
                // The six JobInfo children are joined with spaces in this order, so one string
                // checks project, job, press, times and sheet count together.
                Assert.AreEqual("Demo Brochure Press 1 08:00:00 3 08:40:00", string.Join(" ", new[] { "Project", "JobName", "PressName", "StartTime", "SheetCount", "EndTime" }
                    .Select(name => jobInfo[name].InnerText)));
                foreach (string side in new[] { "Top", "Bottom" })
                {
                    XmlElement element = report.DocumentElement[side];
                    Assert.AreEqual("Gloss", element["PaperName"].InnerText);
                    Assert.AreEqual(2, element.GetElementsByTagName("Ink").Count);
                    Assert.IsTrue(element.GetElementsByTagName("ColorName").Cast<XmlNode>().Any(name => name.InnerText == "Totals"));
                    // A subset check: each side must hold all of these sections, and other
                    // children are allowed.
                    CollectionAssert.IsSubsetOf(new[] { "DENSITY", "LAB", "CTV", "TRAPPING", "GRAYBALANCE", "PAPER", "G7CMY", "G7K" },
                        element.ChildNodes.Cast<XmlNode>().Select(node => node.Name).ToList());
                }
                Assert.AreEqual("True", report.DocumentElement["JobStatus"]["IsPL"].InnerText);
                string pdf = Path.Combine(database.Folder, "Reports", "Demo_Brochure.pdf");
                // A PDF file begins with the "%PDF" header.
                StringAssert.StartsWith("%PDF", File.ReadAllText(pdf));
                // Exactly one entry, from the second run, which confirms that the first run opened
                // nothing.
                CollectionAssert.AreEqual(new[] { pdf }, controller.Opened);
                CollectionAssert.IsEmpty(shower.Errors);
            }
        }

        [Test]
        public void AJobWithoutProductionSheetsEndsInTheErrorMessage()
        {
            using (TestDatabase database = new TestDatabase())
            {
                StartTool();
                RunTool(new Action[] { Generate }, () => Choose("Unprinted"));

                // The job without sheets gives exactly one recorded error, and no data file is
                // written.
                Assert.AreEqual("Cannot generate report because the selected job does not have an OK sheet or production sheets.", shower.Errors.Single().Message);
                Assert.IsFalse(File.Exists(DataFile(database)));
                CollectionAssert.IsEmpty(controller.Opened);
            }
        }

        [Test]
        public void AClosedOptionsDialogOrAJobLockedElsewhereProducesNothing()
        {
            using (TestDatabase database = new TestDatabase())
            {
                StartTool();
                IJobLock otherHolder = null;
                // The first showing of the dialog is closed without generating; Generate is queued
                // for a possible second showing.
                RunTool(new Action[] { () => TestSettings.Find<Button>(options, "closeButton").PerformClick(), Generate },
                    () => Choose("Brochure"),
                    () => otherHolder = new JobLocker().Lock(new JobInfoDB(1)),
                    () => Choose("Brochure"));

                // The other holder's lock must survive the run, and it is released only after this
                // check.
                Assert.IsTrue(otherHolder.IsLocked);
                otherHolder.Dispose();
                Assert.IsFalse(File.Exists(DataFile(database)));
                CollectionAssert.IsEmpty(controller.Opened);
                CollectionAssert.IsEmpty(shower.Errors);
            }
        }
    }
}
