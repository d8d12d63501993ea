/*
 * Shows the report options dialog and hands back the user's choices. The constructor links a
 * controller to the dialog and the shared model, so that the generate-report event closes the
 * dialog with OK. Show loads the model with a copy of the available attributes and the ini-file
 * browser setting, then opens the dialog modally. Afterwards, ReportOptions and DisplayReport read
 * the results back from that model.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ATSIICore;
using ATSIICore.Report.Data;
using Report.ReportOptions;
using Report.View;
using XRite.Utility;
using XRite.Utility.IniFile;
using IDlgJobReportOptions = Report.View.IDlgJobReportOptions;

namespace Report
{
    public class ReportOptionsDialogShower : IReportOptionsDialogShower
    {
        private readonly Dictionary<EAttributeType, bool> availableAttributes;
        private readonly ReportOptionsModel reportOptionsModel;
        private readonly IDlgJobReportOptions dlgJobReportOptions;
        private readonly IFormattedINIFile iniFileReader;
        private readonly IWin32Window owner;

        public ReportOptionsDialogShower(Dictionary<EAttributeType, bool> availableAttributes, ReportOptionsModel reportOptionsModel, IDlgJobReportOptions dlgJobReportOptions, IFormattedINIFile iniFileReader, IWin32Window owner)
        {
            this.availableAttributes = availableAttributes;
            this.reportOptionsModel = reportOptionsModel;
            this.dlgJobReportOptions = dlgJobReportOptions;
            this.iniFileReader = iniFileReader;
            this.owner = owner;

            ReportOptionsController reportOptionsController = new ReportOptionsController(dlgJobReportOptions, reportOptionsModel);
            // Subscribing here lets the generate-report click close the dialog with OK, which
            // makes Show return true.
            reportOptionsController.eGenerateReportClickedDelegate += new GenericEventHandler(EndDialogWithOK);
        }

        private void EndDialogWithOK()
        {
            dlgJobReportOptions.Close(DialogResult.OK);
        }

        /// <summary>
        /// Shows the report options dialog.
        /// </summary>
        /// <returns>true if OK was clicked, otherwise false.</returns>
        public bool Show()
        {
            // Passing a new dictionary keeps the caller's availableAttributes instance separate
            // from the one the model receives.
            reportOptionsModel.InitAttributeInfo(new Dictionary<EAttributeType, bool>(availableAttributes));
            // The model starts from the value the dialog checkbox is given from the ini file;
            // DisplayReport reads the model after the dialog closes.
            reportOptionsModel.OpenFileInBrowser = GetOpenFileInBrowserFromIniFile();
            dlgJobReportOptions.OpenFileInBrowser = reportOptionsModel.OpenFileInBrowser;
            // Any result other than OK, such as closing the window, counts as cancel.
            return (dlgJobReportOptions.ShowDialog(owner) == DialogResult.OK);
        }

        public Dictionary<EAttributeType, bool> ReportOptions => reportOptionsModel.GetAttributeTypeToSelectedStateMap();

        public bool DisplayReport => reportOptionsModel.OpenFileInBrowser;

        public virtual bool GetOpenFileInBrowserFromIniFile()
        {
            string openFileInBrowser = ((IINIFile)iniFileReader).GetIniValue("Report", "OpenFileInBrowser");
            // Only the exact lowercase strings "true" and "false" are recognised, so a value such
            // as "True" falls through to the default.
            if(openFileInBrowser == "true")
            {
                return true;
            }
            else if(openFileInBrowser == "false")
            {
                return false;
            }
            else
                return true;    // default is true
        }
    }
}
