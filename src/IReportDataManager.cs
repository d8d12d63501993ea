/*
 * Exposes front and back job information rows, each set separately.
 */
using ATSIICore.Report;

namespace Report
{
    public interface IReportDataManager
    {
        IJobInformationRow FrontRow { get; set; }
        IJobInformationRow BackRow { get; set; }

    }
}
