using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;

namespace Report
{
    /// <summary>
    /// Off-screen chart host that renders one X-bar trend chart per call and returns it as an
    /// image; the pane is reused, so every call resets curves before drawing.
    /// </summary>
    public class XBarTrendGraphGenerator : UserControl, IXBarTrendGraphGenerator
    {
        #region Constructors

        public XBarTrendGraphGenerator()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Members

        /// <summary>
        /// Requires LowValues and HighValues to have at least as many entries as XBarValues. Sheets
        /// sit at x = 1..n, and the reference lines run from x = 0 to x = n + 1, so with 3 sheets
        /// the lines span 0 to 4.
        /// </summary>
        public Image GenerateXBarImage(XBarTrendGraphData data)
        {
            GraphPane graphPane = m_zedGraph.GraphPane;

            // Kept for XAxisScaledLabels, which runs later while the image is drawn and looks up
            // sheet ids from it.
            _data = data;

            AutoScaleMode = AutoScaleMode.Font;

            graphPane.XAxis.Scale.FontSpec.Size = 24;
            graphPane.YAxis.Scale.FontSpec.Size = 24;

            graphPane.Chart.Border.IsVisible = false;
            graphPane.XAxis.MajorGrid.PenWidth = 5;
            graphPane.XAxis.MajorTic.PenWidth = 5;
            graphPane.YAxis.MajorGrid.PenWidth = 5;
            graphPane.YAxis.MajorTic.PenWidth = 5;

            // Remove extra tics on the axis
            graphPane.XAxis.MinorTic.Size = 0;
            graphPane.YAxis.MinorTic.Size = 0;

            graphPane.XAxis.MajorTic.IsOpposite = false;
            graphPane.YAxis.MajorTic.IsOpposite = false;

            #region Pane and Axis titles

            // -------- Pane and Axis titles -------- //
            graphPane.Title.Text = data.Title;
            graphPane.Title.FontSpec.Size = 30;

            graphPane.XAxis.Color = Color.Black;
            graphPane.XAxis.Title.IsVisible = false;
            graphPane.XAxis.Title.Text = data.XAxisTitle;
            graphPane.XAxis.Title.FontSpec.Size = 30;

            graphPane.YAxis.Color = Color.Black;
            graphPane.YAxis.Title.Text = data.YAxisTitle;
            graphPane.YAxis.Title.FontSpec.Size = 30;

            #endregion Pane and Axis titles

            // Remove any curves from the graph
            graphPane.CurveList.RemoveRange(0, graphPane.CurveList.Count);

            #region Create data sets for the xBar curves

            // -------- Create data sets for the xBar curves -------- //
            double sheetNumber = 0; // X-axis is the run order of the sheet
            PointPairList target = new PointPairList();
            target.Add(sheetNumber, data.Target);


            //*** add data for the upper lines
            PointPairList actionTolHi = new PointPairList();
            actionTolHi.Add(sheetNumber, data.Target + data.ActionTol);

            PointPairList actionTolLo = new PointPairList();
            actionTolLo.Add(sheetNumber, data.Target - data.ActionTol);

            PointPairList controlTolHi = new PointPairList();
            controlTolHi.Add(sheetNumber, data.Target + data.ControlTol);

            PointPairList controlTolLo = new PointPairList();
            controlTolLo.Add(sheetNumber, data.Target - data.ControlTol);

            PointPairList xBarList = new PointPairList();
            int xBarEntries = data.XBarValues.Count;

            PointPairList xBarRangeList = new PointPairList();

            for (int i = 0; i < xBarEntries; i++)
            {
                // Sheets are numbered from 1, which leaves x = 0 free as the left margin of the
                // lines.
                sheetNumber = Convert.ToDouble(i + 1);
                target.Add(sheetNumber, data.Target);

                actionTolHi.Add(sheetNumber, data.Target + data.ActionTol);
                actionTolLo.Add(sheetNumber, data.Target - data.ActionTol);
                controlTolHi.Add(sheetNumber, data.Target + data.ControlTol);
                controlTolLo.Add(sheetNumber, data.Target - data.ControlTol);

                xBarList.Add(sheetNumber, data.XBarValues[i]);
                // Each sheet's range is stored as a high/low pair at the same x as its average.
                xBarRangeList.Add(sheetNumber, data.LowValues[i], data.HighValues[i]);
            }
            sheetNumber = Convert.ToDouble(xBarEntries + 1);
            target.Add(sheetNumber, data.Target);

            actionTolHi.Add(sheetNumber, data.Target + data.ActionTol);
            actionTolLo.Add(sheetNumber, data.Target - data.ActionTol);
            controlTolHi.Add(sheetNumber, data.Target + data.ControlTol);
            controlTolLo.Add(sheetNumber, data.Target - data.ControlTol);

            AddCurve(graphPane, xBarList, Color.Black, SymbolType.Circle, 7);
            HiLowBarItem item = graphPane.AddHiLowBar(string.Empty, xBarRangeList, Color.Black);
            // ZedGraph 5.2.1 has no fixed bar size (was 9): the pane's bar settings give the width.
            item.Bar.Fill = new Fill(Color.White, Color.FromArgb(0, 0, 128), 0.0f);
            #endregion Create data sets for the xBar curves

            // Ensure that the line for the lower bound of the control limits
            // is drawn after the outlier lines are drawn. The lowest line should not
            // overlay the outlier lines.
            AddCurve(graphPane, controlTolLo, Color.Red, SymbolType.Plus, 7, "loTolLine");

            // Ensure that the line for the upper bound of the control limits
            // is drawn after the outlier lines are drawn. The highest line should not
            // overlay the outlier lines.
            AddCurve(graphPane, controlTolHi, Color.Red, SymbolType.Plus, 7, "hiTolLine");

            // Y scale is computed here, before the OK-sheet bars are added, so those bars can read
            // Scale.Min and Scale.Max. Adding them first would let the gray bars stretch the axis.
            m_zedGraph.AxisChange();

            graphPane.XAxis.Scale.Min = 0;
            // Set after AxisChange so the automatic scale cannot widen the x range beyond the line
            // ends.
            graphPane.XAxis.Scale.Max = xBarEntries + 1;


            graphPane.YAxis.MajorGrid.IsZeroLine = false;

            // Enable the scaling events for the x-axis, once, as the pane is reused for each chart
            graphPane.XAxis.ScaleFormatEvent -= new Axis.ScaleFormatHandler(XAxisScaledLabels);
            graphPane.XAxis.ScaleFormatEvent += new Axis.ScaleFormatHandler(XAxisScaledLabels);

            // Change the color of the OK sheet
            if (data.OkSheetNumber > 0)
            {
                PointPairList okBarList;
                okBarList = new PointPairList();
                // OkSheetNumber is 1-based, hence the -1. The gray bars fill the column below the
                // sheet's low value and above its high value, leaving only its range open.
                okBarList.Add(data.OkSheetNumber, graphPane.YAxis.Scale.Min, data.LowValues[data.OkSheetNumber - 1]);
                graphPane.AddOHLCBar(string.Empty, okBarList, Color.Gray);

                okBarList = new PointPairList();
                okBarList.Add(data.OkSheetNumber, data.HighValues[data.OkSheetNumber - 1], graphPane.YAxis.Scale.Max);

                graphPane.AddOHLCBar(string.Empty, okBarList, Color.Gray);
            }

            AddCurve(graphPane, target, Color.Green, SymbolType.Plus, 3);

            AddCurve(graphPane, actionTolLo, Color.Yellow, SymbolType.Plus, 7);
            AddCurve(graphPane, actionTolHi, Color.Yellow, SymbolType.Plus, 7);

            // Move the "loTolLine" curve by index on top of curves list. This is done so that the line depicing the lower
            // tolerance limit will get drawn after its associated outlier curve. This same thing is applied to the
            // "hiTolLine" curve.
            int index;
            index = graphPane.CurveList.IndexOfTag("loTolLine");
            // Moving to Count puts the tagged curve last in the list. IndexOfTag must find the
            // tag, so the tags given to AddCurve and looked up here must match.
            graphPane.CurveList.Move(index, graphPane.CurveList.Count);

            index = graphPane.CurveList.IndexOfTag("hiTolLine");
            graphPane.CurveList.Move(index, graphPane.CurveList.Count);

            m_zedGraph.Invalidate();

            // Return the image of the graph
            return m_zedGraph.GetImage();
        }


        private string XAxisScaledLabels(GraphPane pane, Axis axis, double val, int index)
        {
            // The 0.01 offset absorbs floating-point error in tick values, e.g. 2.9999 still maps
            // to sheet 3.
            int sheetNumber = (int)(val + .01);

            // If linear sheets is not used, we might have more sheets than then number of divisions. It is safer at lease
            // not to have an exception, even it is not satisfying.
            if (sheetNumber <= _data.SheetIds.Count && (val > 0) && (Math.Abs(sheetNumber - val) < .01))
            {
                return _data.SheetIds[sheetNumber - 1] + "";
            }
            return "";
        }

        /// <summary>
        /// Every curve gets an empty legend label. Non-plus symbols get a white fill so the markers
        /// show hollow.
        /// </summary>
        private static void AddCurve(GraphPane myPane, IPointList xBarList, Color color, SymbolType symbol, float width, string tag)
        {
            LineItem line = myPane.AddCurve(string.Empty, xBarList, color, symbol);
            line.Line.Width = width;
            line.Tag = tag;

            if (symbol != SymbolType.Plus)
            {
                line.Symbol.Fill = new Fill(Color.White);
            }
        }

        private static void AddCurve(GraphPane myPane, IPointList xBarList, Color color, SymbolType symbol, float width)
        {
            AddCurve(myPane, xBarList, color, symbol, width, string.Empty);
        }

        #endregion Members

        #region Variables

        private XBarTrendGraphData _data;

        #endregion Variables

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_zedGraph = new ZedGraph.ZedGraphControl();
            this.SuspendLayout();
            // 
            // m_zedGraph
            // 
            this.m_zedGraph.Location = new Point(0, 0);
            this.m_zedGraph.Margin = new Padding(0);
            this.m_zedGraph.Name = "m_zedGraph";
            this.m_zedGraph.ScrollGrace = 0D;
            this.m_zedGraph.ScrollMaxX = 0D;
            this.m_zedGraph.ScrollMaxY = 0D;
            this.m_zedGraph.ScrollMaxY2 = 0D;
            this.m_zedGraph.ScrollMinX = 0D;
            this.m_zedGraph.ScrollMinY = 0D;
            this.m_zedGraph.ScrollMinY2 = 0D;
            this.m_zedGraph.Size = new System.Drawing.Size(3000, 600);
            this.m_zedGraph.TabIndex = 0;
            
            // 
            // XBarTrendGraphGenerator
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.m_zedGraph);
            this.Margin = new Padding(0);
            this.Name = "XBarTrendGraphGenerator";
            this.Size = new System.Drawing.Size(3000, 600);
            this.ResumeLayout(false);

        }

        #endregion Component Designer generated code

        private IContainer components;
        private ZedGraphControl m_zedGraph;

        #endregion Windows Form Designer generated code
    }
}
