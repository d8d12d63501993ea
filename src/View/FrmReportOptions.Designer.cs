using XRite.UI.Scalable.Control;
using XRite.UI.TigerStudio;
using System;
using XRite.UI.TigerStudio.Buttons;

namespace Report.View
{
    public partial class FrmReportOptions
    {
        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmReportOptions));
            this._btnGenerateReport = new BtnAction();
            this._lblLaunchPDF = new ScalableLabel();
            this.m_CbxLaunchPDF = new Checkbox();
            this.SuspendLayout();
            // 
            // _btnGenerateReport
            // 
            resources.ApplyResources(this._btnGenerateReport, "_btnGenerateReport");
            this._btnGenerateReport.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(196)))), ((int)(((byte)(204)))), ((int)(((byte)(210)))));
            this._btnGenerateReport.ForeColor = System.Drawing.Color.White;
            this._btnGenerateReport.Icon = null;
            this._btnGenerateReport.IconLocation = new System.Drawing.Point(0, 0);
            this._btnGenerateReport.IconSize = new System.Drawing.Size(0, 0);
            this._btnGenerateReport.InActive = false;
            this._btnGenerateReport.Name = "_btnGenerateReport";
            this._btnGenerateReport.Selected = false;
            this._btnGenerateReport.TextVerticalCentered = true;
            this._btnGenerateReport.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this._btnGenerateReport.XRiteFontSize = XRite.UI.EFontSize.Large;
            this._btnGenerateReport.XRiteFontStyle = XRite.UI.EFontStyle.Bold;
            this._btnGenerateReport.XRiteFontType = XRite.UI.EFontType.Arial;
            this._btnGenerateReport.Click += new EventHandler(this.OnGenerateReportClicked);
            // 
            // _lblLaunchPDF
            // 
            resources.ApplyResources(this._lblLaunchPDF, "_lblLaunchPDF");
            this._lblLaunchPDF.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(196)))), ((int)(((byte)(204)))), ((int)(((byte)(210)))));
            this._lblLaunchPDF.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(196)))), ((int)(((byte)(204)))), ((int)(((byte)(210)))));
            this._lblLaunchPDF.CausesValidation = false;
            this._lblLaunchPDF.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(91)))), ((int)(((byte)(91)))), ((int)(((byte)(91)))));
            this._lblLaunchPDF.Name = "_lblLaunchPDF";
            this._lblLaunchPDF.PaintBorder = false;
            this._lblLaunchPDF.XRiteFontSize = XRite.UI.EFontSize.Large;
            this._lblLaunchPDF.XRiteFontStyle = XRite.UI.EFontStyle.Bold;
            this._lblLaunchPDF.XRiteFontType = XRite.UI.EFontType.Arial;
            // 
            // m_CbxLaunchPDF
            // 
            resources.ApplyResources(this.m_CbxLaunchPDF, "m_CbxLaunchPDF");
            this.m_CbxLaunchPDF.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(196)))), ((int)(((byte)(204)))), ((int)(((byte)(210)))));
            this.m_CbxLaunchPDF.BackGroundImageSelected = null;
            this.m_CbxLaunchPDF.BackGroundImageUnSelected = null;
            this.m_CbxLaunchPDF.IsChecked = true;
            this.m_CbxLaunchPDF.IsEnabled = true;
            this.m_CbxLaunchPDF.Name = "m_CbxLaunchPDF";
            this.m_CbxLaunchPDF.Selected = false;
            this.m_CbxLaunchPDF.CheckBoxCheckedChanged += new System.Action<bool>(OnOpenInPdfCheckChanged);
            // 
            // FrmReportOptions
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CenterPanelVisible = true;
            resources.ApplyResources(this, "$this");
            this.CloseVisible = true;
            this.Controls.Add(this._lblLaunchPDF);
            this.Controls.Add(this.m_CbxLaunchPDF);
            this.Controls.Add(this._btnGenerateReport);
            this.Name = "FrmReportOptions";
            this.Controls.SetChildIndex(this._btnGenerateReport, 0);
            this.Controls.SetChildIndex(this.m_CbxLaunchPDF, 0);
            this.Controls.SetChildIndex(this._lblLaunchPDF, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private BtnAction _btnGenerateReport;
        private ScalableLabel _lblLaunchPDF;
        private Checkbox m_CbxLaunchPDF;
    }
}
