/*
 * Dialog contract: generate and flag-change events, a settable open-in-browser flag, and closing
 * with a result.
 */
using XRite.UI;

namespace Report.View
{
    public interface IDlgJobReportOptions: IShowDialog
    {
        event System.Action GenerateReportClickedDelegate;

        bool OpenFileInBrowser { get; set; }

        void Close(System.Windows.Forms.DialogResult result);

        event System.Action OpenFileBrowserDelegate;        
    }
}
