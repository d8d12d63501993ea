/*
 * Holds the front and back job information rows so that rows read once can be handed to later
 * report-building calls. Both are plain get/set properties, and each starts as null until
 * something sets it.
 */
using ATSIICore.Report;

namespace Report
{
    public class ReportDataManager : IReportDataManager
    {
        #region Fields
        
        // Holders for job information (so we can link report pages)
        private IJobInformationRow backRow;
        private IJobInformationRow frontRow;
        
        #endregion
        
        #region Properties
        
        #region IReportDataManager Members

        public ATSIICore.Report.IJobInformationRow FrontRow
        {
            get { return frontRow; }
            set { frontRow = value; }
        }
        
        public ATSIICore.Report.IJobInformationRow BackRow
        {
            get { return backRow; }
            set { backRow = value; }
        }

        #endregion
        #endregion        
    }
}
