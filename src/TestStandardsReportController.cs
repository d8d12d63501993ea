/*
 * Tests StandardsReportController with Rhino Mocks in record-and-replay style. SetUp creates
 * strict mocks and stores a delegate that builds the controller. Each test first records the
 * constructor's two event subscriptions through ExpectConstructor, which captures raisers for
 * those events. It then records the calls it expects from OnJobSelected and finally hands
 * ReplayAndVerify an action. That action raises the project event and then the job event, in that
 * order, so the controller already holds "project" when it looks up the job. The tests cover an
 * exception, a normal run, a failed lock and a run that does not open the report.
 */
using System.Collections.Generic;
using ATSIICore;
using ATSIICore.Jobs;
using ATSIICore.Report;
using ATSIICore.UI;
using GenericGUI;
using NUnit.Framework;
using Rhino.Mocks;
using Rhino.Mocks.Constraints;
using Rhino.Mocks.Interfaces;
using AlraLio.Utility.Collections;
using AlraLio.Utility.IniFile;
using AlraLio.Utility.Rhino;

namespace Report
{
    [TestFixture]
    public class TestStandardsReportController : MockTestClass
    {
        /// <summary>
        /// This constraint accepts any argument and keeps it as a GetReportDelegate. A test can
        /// then get hold of the callback the controller handed to the generator.
        /// </summary>
        internal class SaveGetReportElementConstraint : AbstractConstraint
        {
            public GetReportDelegate SavedDelegate = null;

            public override bool Eval(object obj)
            {
                // The "as" cast yields null for a non-delegate argument, but Eval still returns
                // true, so this constraint never rejects a call.
                SavedDelegate = obj as GetReportDelegate;
                return true;
            }

            /// <summary>
            /// Rhino shows this text only when Eval returns false.
            /// </summary>
            public override string Message
            {
                get { return "SaveGetReportElementConstraint failure message"; }
            }
        }

        private StandardsReportController target;
        private IJobChooserView jobChooserMock;
        /// <summary>
        /// This and the project raiser are only assigned inside ExpectConstructor, so every test
        /// that fires events must call it first.
        /// </summary>
        private IEventRaiser jobSelectedEventRaiser;
        private ShowerWaitDialog showerMock;
        private INIFileFactory iniFileFactoryMock;
        private ReportDataSourceFactory reportDataSourceFactoryMock;
        private IReportBuilder g7ReportBuilderMock;
        private ReportGenerator generatorMock;
        private IJobDataSource dataSourceMock;
        private IFormattedINIFile iniMock;
        private IEventRaiser projectSelectedEventRaiser;
        /// <summary>
        /// Twelve attributes, all set to true. The same dictionary goes to the constructor and is
        /// returned by the dialog mock, so List.Equal compares identical content.
        /// </summary>
        private Dictionary<EAttributeType, bool> expectedReportOptions;
        private SaveGetReportElementConstraint savedGetElementConstraint;
        /// <summary>
        /// The job info mock is returned by the data source and then passed to the job locker, so
        /// the Lock expectation matches by this instance.
        /// </summary>
        private IJobInfoDB jobInfoMock;
        private IReportOptionsDialogShower reportOptionsDialogShower;
        private ReportDensityOnlyController densityOnlyOptionsControllerMock;
        private IJobLocker jobLockerMock;
        private IJobLock jobLockMock;

        [SetUp]
        protected override void SetupImpl()
        {
            jobChooserMock = Mocks.CreateMock<IJobChooserView>();
            dataSourceMock = Mocks.CreateMock<IJobDataSource>();
            // This is a mock of a concrete class built with the constructor argument "G7Report".
            // Expectations can only be set on its overridable members.
            generatorMock = Mocks.CreateMock<ReportGenerator>(@"G7Report");
            iniFileFactoryMock = Mocks.CreateMock<INIFileFactory>();
            showerMock = Mocks.CreateMock<ShowerWaitDialog>();
            iniMock = Mocks.CreateMock<IFormattedINIFile>();
            g7ReportBuilderMock = Mocks.CreateMock<IReportBuilder>();
            reportOptionsDialogShower = Mocks.CreateMock<IReportOptionsDialogShower>();
            densityOnlyOptionsControllerMock = Mocks.CreateMock<ReportDensityOnlyController>();
            jobLockerMock = Mocks.CreateMock<IJobLocker>();

            jobInfoMock = Mocks.CreateMock<IJobInfoDB>();
            jobLockMock = Mocks.CreateMock<IJobLock>();

            reportDataSourceFactoryMock = Mocks.CreateMock<ReportDataSourceFactory>();

            expectedReportOptions = new Dictionary<EAttributeType, bool>();
            expectedReportOptions.Add(EAttributeType.eATTYPE_SAMPLENAME, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_DENS_VALS, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_DENS_RMS_VALS, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_DENS_AVG_VALS, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_DENS_RMS_AVG_VALS, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_DENS_RAW_VALS, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_DENS_RAW_MEAN_VAL, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_DENS_RAW_RMS_VALS, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_DENS_RAW_MEAN_RMS_VAL, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_SOLIDTONE, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_SPOT_COLOR, true);
            expectedReportOptions.Add(EAttributeType.eATTYPE_INK_DOT_GAIN, true);

            // Construction is deferred so that the event subscription expectations can be recorded
            // before the constructor performs them.
            StoreConstructor(
                delegate
                    {
                        target = new StandardsReportController(jobChooserMock,
                                                               dataSourceMock,
                                                               @"Some Path",
                                                               generatorMock,
                                                               iniFileFactoryMock,
                                                               reportDataSourceFactoryMock,
                                                               g7ReportBuilderMock,
                                                               expectedReportOptions,
                                                               reportOptionsDialogShower,
                                                               densityOnlyOptionsControllerMock,
                                                               showerMock,
                                                               jobLockerMock);
                    }
                );
        }

        [Test]
        public void TestConstructor()
        {
            ExpectConstructor();

            // The empty action checks only the two subscriptions made by the constructor.
            ReplayAndVerify(delegate { return; });
        }

        private void ExpectConstructor()
        {
            // The null handler and IgnoreArguments let the controller's real handler match, and
            // the raiser captured here later invokes that handler.
            jobChooserMock.JobSelected += null;
            jobSelectedEventRaiser = LastCall.IgnoreArguments().GetEventRaiser();

            jobChooserMock.ProjectSelected += null;
            projectSelectedEventRaiser = LastCall.IgnoreArguments().GetEventRaiser();
        }

        [Test]
        public void TestRun()
        {
            ExpectConstructor();
            // Run must call ShowDialog exactly once. The controller ignores the returned
            // DialogResult.
            Expect.Call(jobChooserMock.ShowDialog()).Return(System.Windows.Forms.DialogResult.OK);

            ReplayAndVerify(
                delegate
                    {
                        target.Run();
                    }
                );

        }

        [Test]
        public void TestProcessSelectedJobExceptionCausesMessagebox()
        {
            ExpectConstructor();
            // Both arguments must match, which is why the project event is raised before the job
            // event.
            Expect.Call(dataSourceMock.GetIJobInfo("job", "project"))
                .Return(jobInfoMock);

            // Job ID 17 feeds UpdateDensityOnlyView. Only one GetJobID is recorded because the
            // mocked generator never calls back into GetXmlReport.
            Expect.Call(jobInfoMock.GetJobID()).Return(17);
            densityOnlyOptionsControllerMock.UpdateDensityOnlyView(17);

            Expect.Call(reportOptionsDialogShower.Show())
                .Return(true);
            Expect.Call(reportOptionsDialogShower.ReportOptions)
                .Return(expectedReportOptions);

            Expect.Call(reportOptionsDialogShower.DisplayReport)
                .Return(true);

            // The lock is looked up with the same job info instance that the data source returned.
            Expect.Call(jobLockerMock.Lock(jobInfoMock)).Return(jobLockMock);

            Expect.Call(jobLockMock.IsLocked).Return(true);

            System.Exception e = new System.Exception("exception message");
            // The first ReportName read throws, so no file names are built and GenerateReport is
            // never reached. The controller's catch must pass this same exception instance to
            // PopupErrorMessageBox.
            Expect.Call(generatorMock.ReportName).Throw(e);
            showerMock.PopupErrorMessageBox(e);

            // Dispose is still expected because the using block releases the lock after the
            // exception is caught.
            jobLockMock.Dispose();

            // perform test 
            ReplayAndVerify(
                delegate
                    {
                        // trigger job selected event --> do work
                        projectSelectedEventRaiser.Raise("project");
                        // Raising this event runs OnJobSelected synchronously inside the replay
                        // action.
                        jobSelectedEventRaiser.Raise("job");
                    }
                );
        }

        [Test]
        public void TestProcessSelectedJob()
        {
            ExpectConstructor();

            Expect.Call(dataSourceMock.GetIJobInfo("job", "project"))
                .Return(jobInfoMock);

            Expect.Call(jobInfoMock.GetJobID()).Return(17);
            densityOnlyOptionsControllerMock.UpdateDensityOnlyView(17);

            Expect.Call(reportOptionsDialogShower.Show())
                .Return(true);
            Expect.Call(reportOptionsDialogShower.ReportOptions)
                .Return(expectedReportOptions);

            Expect.Call(reportOptionsDialogShower.DisplayReport)
                .Return(true);

            Expect.Call(generatorMock.ReportName).Return("reportName");

            Expect.Call(jobLockerMock.Lock(jobInfoMock)).Return(jobLockMock);

            Expect.Call(jobLockMock.IsLocked).Return(true);

            Expect.Call(iniMock.GetIniValue("Report", "XSLFileSpec", @"Some Path\reportName.xsl"))
                .Return("xslSpec");

            // The literal arguments here, including null for the callback, are placeholders. The
            // Constraints call that follows replaces how each argument is matched.
            generatorMock.GenerateReport("prefix_project_job.html",                            
                                            "reportName",
                                            expectedReportOptions, 
                                            null, // don't know the value
                                            "xslSpec",                                            
                                            "dataPath",
                                            showerMock);
            // A new capturing constraint is created for each recording. List.Equal compares the
            // options by content, and Is.Same requires the exact wait-dialog mock instance.
            savedGetElementConstraint = new SaveGetReportElementConstraint();
            LastCall.Constraints(                                            
                                         Is.Equal("prefix_project_job.html"),
                                         Is.Equal("reportName"),
                                         List.Equal(expectedReportOptions),
                                         savedGetElementConstraint,
                                         Is.Equal("xslSpec"),
                                         Is.Equal("dataPath"),
                                         Is.Same(showerMock));
            // The lock is released when the using block ends after a successful generation.
            jobLockMock.Dispose();

            // ReportFileName is read because DisplayReport returned true, and its value goes to
            // OpenDocument.
            Expect.Call(generatorMock.ReportFileName).Return("report filename");

            // perform test 
            ReplayAndVerify(
                delegate
                    {
                        // trigger job selected event --> do work
                        projectSelectedEventRaiser.Raise("project");
                        jobSelectedEventRaiser.Raise("job");
                    }
                );
        }

        [Test]
        public void TestProcessSelectedJobLockFailed()
        {
            ExpectConstructor();

            Expect.Call(dataSourceMock.GetIJobInfo("job", "project"))
                .Return(jobInfoMock);

            Expect.Call(jobInfoMock.GetJobID()).Return(17);
            densityOnlyOptionsControllerMock.UpdateDensityOnlyView(17);

            Expect.Call(reportOptionsDialogShower.Show())
                .Return(true);
            Expect.Call(reportOptionsDialogShower.ReportOptions)
                .Return(expectedReportOptions);

            Expect.Call(reportOptionsDialogShower.DisplayReport)
                .Return(true);

            Expect.Call(jobLockerMock.Lock(jobInfoMock)).Return(jobLockMock);

            // With the lock not taken, the controller must not touch ReportName or GenerateReport.
            // The strict mocks would fail on any such call.
            Expect.Call(jobLockMock.IsLocked).Return(false);

            // Disposal is expected even though the lock was never held.
            jobLockMock.Dispose();

            // perform test 
            ReplayAndVerify(
                delegate
                {
                    // trigger job selected event --> do work
                    projectSelectedEventRaiser.Raise("project");
                    jobSelectedEventRaiser.Raise("job");
                }
                );
        }

        [Test]
        public void TestProcessSelectedJobDontShowResults()
        {
            ExpectConstructor();

            Expect.Call(dataSourceMock.GetIJobInfo("job", "project"))
                .Return(jobInfoMock);

            Expect.Call(jobInfoMock.GetJobID()).Return(17);
            densityOnlyOptionsControllerMock.UpdateDensityOnlyView(17);

            Expect.Call(reportOptionsDialogShower.Show())
                .Return(true);
            Expect.Call(reportOptionsDialogShower.ReportOptions)
                .Return(expectedReportOptions);

            // A false value exercises the branch that skips opening the generated document.
            Expect.Call(reportOptionsDialogShower.DisplayReport)
                .Return(false);

            Expect.Call(generatorMock.ReportName).Return("reportName");

            Expect.Call(jobLockerMock.Lock(jobInfoMock)).Return(jobLockMock);

            Expect.Call(jobLockMock.IsLocked).Return(true);

            Expect.Call(iniMock.GetIniValue("Report", "XSLFileSpec", @"Some Path\reportName.xsl"))
                .Return("xslSpec");

            // As in TestProcessSelectedJob, the constraints recorded next decide how the arguments
            // match, not these literals.
            generatorMock.GenerateReport("prefix_project_job.html",
                                            "reportName",
                                            expectedReportOptions,
                                            null, // don't know the value
                                            "xslSpec",
                                            "datapath",
                                            showerMock);
            savedGetElementConstraint = new SaveGetReportElementConstraint();
            LastCall.Constraints(
                                         Is.Equal("prefix_project_job.html"),
                                         Is.Equal("reportName"),
                                         List.Equal(expectedReportOptions),
                                         savedGetElementConstraint,
                                         Is.Equal("xslSpec"),
                                         Is.Equal("dataPath"),
                                         Is.Same(showerMock));
            jobLockMock.Dispose();

            Expect.Call(generatorMock.ReportFileName).Return("report filename");

            // perform test 
            ReplayAndVerify(
                delegate
                {
                    // trigger job selected event --> do work
                    projectSelectedEventRaiser.Raise("project");
                    jobSelectedEventRaiser.Raise("job");
                }
                );
        }
    }
}
