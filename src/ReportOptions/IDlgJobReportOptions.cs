/*
 * Contract for the report options dialog: callers fill in attribute selections with InitForm, read
 * the selections and the browser flag back, react to events with no arguments, and finish with
 * Close.
 */
using System.Windows.Forms;

using ATSIICore;
using ATSIICore.Report.UI;
using System.Collections.Generic;
using XRite.UI;
using XRite.Utility;

namespace Report.ReportOptions
{
    /// <summary>
    /// Takes no arguments, so handlers read OpenFileInBrowser to get the state.
    /// </summary>
    public delegate void OpenFileBrowserDelegate();
    public interface IDlgJobReportOptions : IShowDialog
    {
        event OpenFileBrowserDelegate eOpenFileBrowserDelegate;
        void InitForm(Dictionary<EAttributeType, bool> eAttributeTypeToSelectedStateMap);
        bool OpenFileInBrowser {get; set;}
        Dictionary<EAttributeType, bool> AttributeTypesToSelectionMap { get; }
        void Close(DialogResult result); 
        event GenericEventHandler eGenerateReportClickedDelegate;
        event GenericEventHandler eAttributeTypeSelectionToggledDelegate;
    }
}
