/*
 * Connects an options dialog to a ReportOptionsModel. The constructor subscribes to both dialog
 * events. When the dialog signals a checkbox change, the dialog's open-in-browser flag is copied
 * into the model. A generate-report click is re-raised through this controller's own event for
 * outside listeners.
 */
using ATSIICore.Report.Data;
using Report.View;

namespace Report.ReportOptions
{
    public class ReportOptionsController
    {
        #region Constructors

        /// <summary>
        /// Leaves both readonly fields null and subscribes to nothing.
        /// </summary>
        protected ReportOptionsController()
        {
        }
        public ReportOptionsController(View.IDlgJobReportOptions dlg, ReportOptionsModel model)
        {
            this.m_DlgReportOptions = dlg;
            this.m_modelReportOptions = model;
            this.m_DlgReportOptions.GenerateReportClickedDelegate += this.OnGenerateReportClickedDelegate;
            this.m_DlgReportOptions.OpenFileBrowserDelegate += this.SetOpenFileStatusInModel;

        }        
        
        #endregion Constructors

        #region Private / Readonly
        private readonly View.IDlgJobReportOptions m_DlgReportOptions;
        private readonly ReportOptionsModel m_modelReportOptions;
        #endregion Private / Readonly

        public event XRite.Utility.GenericEventHandler eGenerateReportClickedDelegate;

        #region Delegates
        private void SetOpenFileStatusInModel()
        {
            this.m_modelReportOptions.OpenFileInBrowser = m_DlgReportOptions.OpenFileInBrowser;
        }
        
        /// <summary>
        /// Copying the event to a local before the null check means a handler removed between the
        /// check and the call cannot cause a NullReferenceException.
        /// </summary>
        private void OnGenerateReportClickedDelegate()
        {
            XRite.Utility.GenericEventHandler genericEventHandler = this.eGenerateReportClickedDelegate;
            if (genericEventHandler != null)
            {
                genericEventHandler();
            }
        }        
        #endregion Delegates
    }
}
