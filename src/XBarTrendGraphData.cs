/*
 * Holds every value needed to draw one XBar trend graph: the attribute name, the three titles, the
 * lists of X-bar, high and low values and sheet IDs, a target, two tolerances and an OK sheet
 * number. All fields are readonly and are set once by the public constructor and then exposed
 * through getters. The lists are stored and returned as the same instances, so anyone holding them
 * can still change their contents. The protected parameterless constructor leaves every field at
 * its default: null strings and lists, and zero numbers.
 */
using System.Collections.Generic;




namespace Report
{
    /// <summary>
    /// This class represents the data needed to create a XBar Trend
    /// graph.  There are no errors checking for how the data is passed in.
    /// </summary>
    public class XBarTrendGraphData
    {
        /// <summary>
        /// Readonly fields can only be assigned in this class's own constructors, so subclasses
        /// cannot fill them in.
        /// </summary>
        private readonly string attributeName;
        private readonly string title;
        private readonly string xAxisTitle;
        private readonly string yAxisTitle;
        private readonly List<double> xBarValues;
        private readonly int okSheetNumber;
        private readonly List<int> sheetIds;
        private readonly List<double> highValues;
        private readonly List<double> lowValues;
        private readonly double target;
        private readonly double actionTol;
        private readonly double controlTol;

        /// <summary>
        /// The parameter order differs from the field order. Sheet IDs follow the three value
        /// lists, and okSheetNumber comes last, after the three doubles, so positional callers must
        /// follow this order.
        /// </summary>
        public XBarTrendGraphData(string attributeName, string title, string xAxisTitle, string yAxisTitle,
            List<double> xBarValues, List<double> highValues, List<double> lowValues, List<int> sheetIds,
            double target, double actionTol, double controlTol, int okSheetNumber)
        {
            this.attributeName = attributeName;
            this.title = title;
            this.xAxisTitle = xAxisTitle;
            this.yAxisTitle = yAxisTitle;
            this.xBarValues = xBarValues;
            this.highValues = highValues;
            this.lowValues = lowValues;
            this.sheetIds = sheetIds;
            this.target = target;
            this.actionTol = actionTol;
            this.controlTol = controlTol;
            this.okSheetNumber = okSheetNumber;
        }

        /// <summary>
        /// Values built through this constructor leave all getters returning defaults. The only
        /// part a subclass can change is the virtual Title.
        /// </summary>
        protected XBarTrendGraphData()
        {
        }

        public string AttributeName
        {
            get { return attributeName; }
        }

        /// <summary>
        /// The stored list itself is returned, not a copy, so changes made through it are visible
        /// to every holder.
        /// </summary>
        public List<double> XBarValues
        {
            get { return xBarValues; }
        }

        public List<double> HighValues
        {
            get { return highValues; }
        }

        public List<double> LowValues
        {
            get { return lowValues; }
        }

        public double Target
        {
            get { return target; }
        }

        public double ActionTol
        {
            get { return actionTol; }
        }

        public double ControlTol
        {
            get { return controlTol; }
        }

        public int OkSheetNumber
        {
            get { return okSheetNumber; }
        }

        /// <summary>
        /// Title is the only virtual member, so it is the only value a subclass can supply
        /// differently.
        /// </summary>
        public virtual string Title
        {
            get { return title; }
        }

        public string XAxisTitle
        {
            get { return xAxisTitle; }
        }

        public string YAxisTitle
        {
            get { return yAxisTitle; }
        }

        public List<int> SheetIds
        {
            get { return sheetIds; }
        }
    }
}
