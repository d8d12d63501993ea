/*
 * Report-options window that raises plain Action events for its generate button and its launch-PDF
 * checkbox, so a controller can react without touching the controls. The checkbox state is read
 * directly, but writes are marshalled onto the thread that created the form.
 */
using System.Windows.Forms;
using ATSIICore.Help;
using XRite.UI.TigerStudio;

namespace Report.View
{
    public partial class FrmReportOptions : FrmTemplate, IDlgJobReportOptions
    {
        #region Constructors

        public FrmReportOptions()
        {
            InitializeComponent();
            CenterPanelVisible = true;
            HelpVisible = false;
            InfoVisible = false;
            CloseVisible = true;

            XRite.Help.UI.HelpEvent helpEvent = HelpHelper.CreateHelpEvent(GetType(), this, "ReportingTool\\RT_Options.htm");
            HelpAction += helpEvent.DisplayHelpDialog;

            AdjustFormToUsersResolution();
        }

        #endregion Constructors

        #region Members

        public event System.Action GenerateReportClickedDelegate;
        
        /// <summary>
        /// DialogResult is set before Close so a modal caller sees that result once the form has
        /// closed.
        /// </summary>
        public void Close(DialogResult result)
        {
            DialogResult = result;
            Close();
        }

        public virtual bool OpenFileInBrowser
        {
            get { return m_CbxLaunchPDF.IsChecked; }
            // The setter goes through the creating thread because it changes a control. The getter
            // reads the checkbox from whatever thread calls it.
            set { XRite.Utility.SynchronizedInvokeHelper.ExecuteOnCreateThread(this, () => { m_CbxLaunchPDF.IsChecked = value; }); }
        }

        public event System.Action OpenFileBrowserDelegate;
        
        #endregion Members
        
        #region Event Handlers
        private void OnGenerateReportClicked(object sender, System.EventArgs e)
        {
            if (GenerateReportClickedDelegate != null)
            {
                GenerateReportClickedDelegate.Invoke();                
            }
        }

        /// <summary>
        /// The new checked value is not passed on. Subscribers must read OpenFileInBrowser to learn
        /// it.
        /// </summary>
        private void OnOpenInPdfCheckChanged(bool isChecked)
        {
            if (this.OpenFileBrowserDelegate != null)
            {
                this.OpenFileBrowserDelegate.Invoke();
            }
        }        

        #endregion Event Handlers
    }
}
