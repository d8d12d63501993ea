/*
 * Contract for a dialog whose result is per-attribute booleans and a display flag.
 */
using System.Collections.Generic;
using ATSIICore;

namespace Report
{
    public interface IReportOptionsDialogShower
    {
        bool Show();
        Dictionary<EAttributeType, bool> ReportOptions { get; }
        bool DisplayReport { get; }
    }
}
