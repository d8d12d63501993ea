/*
 * Builds the Rhino Mocks scaffolding for report options controller tests. Setup creates strict
 * mocks of the options dialog and model. It records subscriptions to the dialog's generate and
 * file-browser events so that tests can fire them. Teardown checks that no generate event was
 * caught.
 */
using NUnit.Framework;
using Report.View;
using AlraLio.Utility;
using ATSIICore.Report.Data;
using AlraLio.Utility.Rhino;

namespace Report
{
    [TestFixture]
    public class TestReportOptionsController : MockTestClass
    {
        private IDlgJobReportOptions dialog;
        private ReportOptionsModel model; 
        private Rhino.Mocks.Interfaces.IEventRaiser eGenerateReportClickedDelegateRaiser;
        private Rhino.Mocks.Interfaces.IEventRaiser eAttributeTypeSelectionToggledDelegateRaiser;
        private EventCatcher generateCatcher;
        private Rhino.Mocks.Interfaces.IEventRaiser eOpenFileBrowserDelegateRaiser;
        /// <summary>
        /// Assigning null to an event in record mode records a subscription. IgnoreArguments
        /// accepts any handler, and GetEventRaiser returns an object that can fire the event as if
        /// the dialog did.
        /// </summary>
        protected override void SetupImpl()
        {
            dialog = Mocks.CreateMock<IDlgJobReportOptions>();
            model = Mocks.CreateMock<ReportOptionsModel>();
            dialog.GenerateReportClickedDelegate += null;
            eGenerateReportClickedDelegateRaiser = LastCall.IgnoreArguments().GetEventRaiser();
            dialog.OpenFileBrowserDelegate += null;
            eOpenFileBrowserDelegateRaiser = LastCall.IgnoreArguments().GetEventRaiser();

            // An empty constructor delegate is stored, so the base class has nothing to build.
            StoreConstructor(delegate { return; });
        }

        [TearDown]
        public void TearDown()
        {          
            // Fails a test if the generate event catcher saw any events at all.
            TestHelper.AssertEventCount(generateCatcher, 0);
        }
    }
}
