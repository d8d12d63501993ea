/*
 * Report options dialog that keeps no selection state of its own: attribute choices live in the
 * attributes panel and the open-in-browser flag lives in the checkbox, and its properties read
 * straight through to them. Button clicks and panel toggles are passed on as events with no
 * arguments, so listeners must read the properties to learn what changed. The caller fills in
 * choices with InitForm, handles the events and ends the dialog with Close(result).
 */
using System.Windows.Forms;

using ATSIICore.Report.UI;
using ATSIICore.Report;
using XRite.Localization;
using XRite.UI.Scalable.Form;
using XRite.UI;
using XRite.Utility;
using XRite.Help.UI;
using ATSIICore.Help;
using ATSIICore;
using System.Collections.Generic;
using XRite.UI.Scalable.Control;
using XRite.UI.Scalable.Control.Editor;

namespace Report.ReportOptions
{
    public class DlgReportOptions : DlgTemplate, IDlgJobReportOptions
    {
        private PnlAttributes m_pnlAttributes;
        private BtnCheckBox m_btnOpenFileInBrowser;
        private ScalableLabel scalableLabel1;
        private BtnEditorBlank m_btnGenerateReport;

        public event GenericEventHandler eGenerateReportClickedDelegate;
        public event GenericEventHandler eAttributeTypeSelectionToggledDelegate;
        public event OpenFileBrowserDelegate eOpenFileBrowserDelegate;
        
        public DlgReportOptions(IResourceBundle resources)
        {
            InitializeComponent();
            TitleText = resources.GetTranslatedString("REPORT OPTIONS");
            AdjustFormToUsersResolution();

            // Must come after InitializeComponent, which creates the panel; subscribing earlier
            // would hit a null field.
            m_pnlAttributes.eCheckBoxSelectionToggledDelegate += new PnlAttributes.CheckBoxSelectionToggledDelegate(AttributeTypeSelectionToggled);
            // Routes the dialog's help event to the report options help page.
            HelpEvent helpEv = HelpHelper.CreateHelpEventWithOutApplicationName(GetType(), this, "ReportingTool\\RT_Options.htm");
            eOnHelpEvent += helpEv.DisplayHelpDialog;
        }

        /// <summary>
        /// Returns the panel itself, seen through its density-only interface.
        /// </summary>
        public IDensityOnlyAttributes DensityOnlyAttributes
        {
            get { return m_pnlAttributes; }
        }

        public virtual Dictionary<EAttributeType, bool> AttributeTypesToSelectionMap
        {
            get { return m_pnlAttributes.AttributeTypesToSelectionMap; }
        }

        public void Close(DialogResult result)
        {
            // Set before closing so that a ShowDialog caller receives this result rather than the
            // default.
            DialogResult = result;
            Close();
        }

        public virtual void InitForm(Dictionary<EAttributeType, bool> eAttributeTypeToSelectedStateMap)
        {
            // Passes the map straight to the panel, which holds the checked states.
            m_pnlAttributes.InitForm(eAttributeTypeToSelectedStateMap);
        }

        #region Private Helper Methods
        private void AttributeTypeSelectionToggled()
        {
            OnAttributeTypeSelectionToggledDelegate();
        }

        private void OnAttributeTypeSelectionToggledDelegate()
        {
            if (eAttributeTypeSelectionToggledDelegate != null)
            {
                eAttributeTypeSelectionToggledDelegate();
            }
        }
        #endregion
        #region Generate Report Clicked Delegate Methods
        private void OnGenerateReportClickedDelegate()
        {
            // Copying to a local first means a handler removed between the null check and the call
            // cannot cause a null invocation.
            GenericEventHandler del = eGenerateReportClickedDelegate;
            if (del != null)
            {
                del();
            }
        }
        #endregion

        #region Event Handlers

        private void GenerateReportClicked(object sender, System.EventArgs e)
        {
            OnGenerateReportClickedDelegate();
        }

        #endregion
        /// <summary>
        /// Loads layout and text from the form's resources and wires both click handlers. The
        /// checkbox starts selected. Each SetChildIndex call moves a control to index 0, so the
        /// label, moved last, ends up in front.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DlgReportOptions));
            this.m_btnGenerateReport = new XRite.UI.Scalable.Control.Editor.BtnEditorBlank();
            this.m_pnlAttributes = new ATSIICore.Report.UI.PnlAttributes();
            this.m_btnOpenFileInBrowser = new XRite.UI.Scalable.Control.BtnCheckBox();
            this.scalableLabel1 = new XRite.UI.Scalable.Control.ScalableLabel();
            this.SuspendLayout();
            // 
            // m_lblClose
            // 
            this.m_lblClose.Location = ((System.Drawing.Point)(resources.GetObject("m_lblClose.Location")));
            this.m_lblClose.Name = "m_lblClose";
            // 
            // m_btnClose
            // 
            this.m_btnClose.Location = ((System.Drawing.Point)(resources.GetObject("m_btnClose.Location")));
            this.m_btnClose.Name = "m_btnClose";
            // 
            // m_btnGenerateReport
            // 
            this.m_btnGenerateReport.AccessibleDescription = resources.GetString("m_btnGenerateReport.AccessibleDescription");
            this.m_btnGenerateReport.AccessibleName = resources.GetString("m_btnGenerateReport.AccessibleName");
            this.m_btnGenerateReport.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("m_btnGenerateReport.Anchor")));
            this.m_btnGenerateReport.BackColor = System.Drawing.Color.Transparent;
            this.m_btnGenerateReport.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_btnGenerateReport.BackgroundImage")));
            this.m_btnGenerateReport.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("m_btnGenerateReport.Dock")));
            this.m_btnGenerateReport.Enabled = ((bool)(resources.GetObject("m_btnGenerateReport.Enabled")));
            this.m_btnGenerateReport.Font = ((System.Drawing.Font)(resources.GetObject("m_btnGenerateReport.Font")));
            this.m_btnGenerateReport.Icon = null;
            this.m_btnGenerateReport.IconLocation = new System.Drawing.Point(0, 0);
            this.m_btnGenerateReport.IconSize = new System.Drawing.Size(0, 0);
            this.m_btnGenerateReport.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("m_btnGenerateReport.ImeMode")));
            this.m_btnGenerateReport.InActive = false;
            this.m_btnGenerateReport.Location = ((System.Drawing.Point)(resources.GetObject("m_btnGenerateReport.Location")));
            this.m_btnGenerateReport.Name = "m_btnGenerateReport";
            this.m_btnGenerateReport.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("m_btnGenerateReport.RightToLeft")));
            this.m_btnGenerateReport.Selected = false;
            this.m_btnGenerateReport.Size = ((System.Drawing.Size)(resources.GetObject("m_btnGenerateReport.Size")));
            this.m_btnGenerateReport.TabIndex = ((int)(resources.GetObject("m_btnGenerateReport.TabIndex")));
            this.m_btnGenerateReport.Text = resources.GetString("m_btnGenerateReport.Text");
            this.m_btnGenerateReport.TextCentered = ((bool)(resources.GetObject("m_btnGenerateReport.TextCentered")));
            this.m_btnGenerateReport.TextXOffset = ((int)(resources.GetObject("m_btnGenerateReport.TextXOffset")));
            this.m_btnGenerateReport.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.m_btnGenerateReport.Visible = ((bool)(resources.GetObject("m_btnGenerateReport.Visible")));
            this.m_btnGenerateReport.XRiteFontSize = XRite.UI.EFontSize.Large;
            this.m_btnGenerateReport.XRiteFontStyle = XRite.UI.EFontStyle.Normal;
            this.m_btnGenerateReport.XRiteFontType = XRite.UI.EFontType.Courier;
            this.m_btnGenerateReport.Click += new System.EventHandler(this.GenerateReportClicked);
            // 
            // m_pnlAttributes
            // 
            this.m_pnlAttributes.AccessibleDescription = resources.GetString("m_pnlAttributes.AccessibleDescription");
            this.m_pnlAttributes.AccessibleName = resources.GetString("m_pnlAttributes.AccessibleName");
            this.m_pnlAttributes.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("m_pnlAttributes.Anchor")));
            this.m_pnlAttributes.AutoScroll = ((bool)(resources.GetObject("m_pnlAttributes.AutoScroll")));
            this.m_pnlAttributes.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("m_pnlAttributes.AutoScrollMargin")));
            this.m_pnlAttributes.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("m_pnlAttributes.AutoScrollMinSize")));
            this.m_pnlAttributes.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(205)))), ((int)(((byte)(205)))), ((int)(((byte)(205)))));
            this.m_pnlAttributes.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_pnlAttributes.BackgroundImage")));
            this.m_pnlAttributes.BackGroundImageSelected = null;
            this.m_pnlAttributes.BackGroundImageUnSelected = null;
            this.m_pnlAttributes.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("m_pnlAttributes.Dock")));
            this.m_pnlAttributes.Enabled = ((bool)(resources.GetObject("m_pnlAttributes.Enabled")));
            this.m_pnlAttributes.Font = ((System.Drawing.Font)(resources.GetObject("m_pnlAttributes.Font")));
            this.m_pnlAttributes.ForeColor = System.Drawing.Color.Black;
            this.m_pnlAttributes.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("m_pnlAttributes.ImeMode")));
            this.m_pnlAttributes.Location = ((System.Drawing.Point)(resources.GetObject("m_pnlAttributes.Location")));
            this.m_pnlAttributes.Name = "m_pnlAttributes";
            this.m_pnlAttributes.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("m_pnlAttributes.RightToLeft")));
            this.m_pnlAttributes.Selected = false;
            this.m_pnlAttributes.Size = ((System.Drawing.Size)(resources.GetObject("m_pnlAttributes.Size")));
            this.m_pnlAttributes.TabIndex = ((int)(resources.GetObject("m_pnlAttributes.TabIndex")));
            this.m_pnlAttributes.Visible = ((bool)(resources.GetObject("m_pnlAttributes.Visible")));
            // 
            // m_btnOpenFileInBrowser
            // 
            this.m_btnOpenFileInBrowser.AccessibleDescription = resources.GetString("m_btnOpenFileInBrowser.AccessibleDescription");
            this.m_btnOpenFileInBrowser.AccessibleName = resources.GetString("m_btnOpenFileInBrowser.AccessibleName");
            this.m_btnOpenFileInBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("m_btnOpenFileInBrowser.Anchor")));
            this.m_btnOpenFileInBrowser.BackColor = System.Drawing.Color.Transparent;
            this.m_btnOpenFileInBrowser.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_btnOpenFileInBrowser.BackgroundImage")));
            this.m_btnOpenFileInBrowser.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("m_btnOpenFileInBrowser.Dock")));
            this.m_btnOpenFileInBrowser.Enabled = ((bool)(resources.GetObject("m_btnOpenFileInBrowser.Enabled")));
            this.m_btnOpenFileInBrowser.Font = ((System.Drawing.Font)(resources.GetObject("m_btnOpenFileInBrowser.Font")));
            this.m_btnOpenFileInBrowser.Icon = null;
            this.m_btnOpenFileInBrowser.IconLocation = new System.Drawing.Point(0, 0);
            this.m_btnOpenFileInBrowser.IconSize = new System.Drawing.Size(0, 0);
            this.m_btnOpenFileInBrowser.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("m_btnOpenFileInBrowser.ImeMode")));
            this.m_btnOpenFileInBrowser.InActive = false;
            this.m_btnOpenFileInBrowser.Location = ((System.Drawing.Point)(resources.GetObject("m_btnOpenFileInBrowser.Location")));
            this.m_btnOpenFileInBrowser.Name = "m_btnOpenFileInBrowser";
            this.m_btnOpenFileInBrowser.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("m_btnOpenFileInBrowser.RightToLeft")));
            this.m_btnOpenFileInBrowser.Selected = true;
            this.m_btnOpenFileInBrowser.Size = ((System.Drawing.Size)(resources.GetObject("m_btnOpenFileInBrowser.Size")));
            this.m_btnOpenFileInBrowser.TabIndex = ((int)(resources.GetObject("m_btnOpenFileInBrowser.TabIndex")));
            this.m_btnOpenFileInBrowser.Text = resources.GetString("m_btnOpenFileInBrowser.Text");
            this.m_btnOpenFileInBrowser.TextCentered = ((bool)(resources.GetObject("m_btnOpenFileInBrowser.TextCentered")));
            this.m_btnOpenFileInBrowser.TextXOffset = ((int)(resources.GetObject("m_btnOpenFileInBrowser.TextXOffset")));
            this.m_btnOpenFileInBrowser.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.m_btnOpenFileInBrowser.Visible = ((bool)(resources.GetObject("m_btnOpenFileInBrowser.Visible")));
            this.m_btnOpenFileInBrowser.XRiteFontSize = XRite.UI.EFontSize.Normal;
            this.m_btnOpenFileInBrowser.XRiteFontStyle = XRite.UI.EFontStyle.Normal;
            this.m_btnOpenFileInBrowser.XRiteFontType = XRite.UI.EFontType.Courier;
            this.m_btnOpenFileInBrowser.Click += new System.EventHandler(this.OpenFileBrowserClick);
            // 
            // scalableLabel1
            // 
            this.scalableLabel1.AccessibleDescription = resources.GetString("scalableLabel1.AccessibleDescription");
            this.scalableLabel1.AccessibleName = resources.GetString("scalableLabel1.AccessibleName");
            this.scalableLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("scalableLabel1.Anchor")));
            this.scalableLabel1.AutoSize = ((bool)(resources.GetObject("scalableLabel1.AutoSize")));
            this.scalableLabel1.BackColor = System.Drawing.Color.Transparent;
            this.scalableLabel1.BorderColor = System.Drawing.Color.Red;
            this.scalableLabel1.CausesValidation = false;
            this.scalableLabel1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("scalableLabel1.Dock")));
            this.scalableLabel1.Enabled = ((bool)(resources.GetObject("scalableLabel1.Enabled")));
            this.scalableLabel1.Font = ((System.Drawing.Font)(resources.GetObject("scalableLabel1.Font")));
            this.scalableLabel1.ForeColor = System.Drawing.Color.Black;
            this.scalableLabel1.Image = ((System.Drawing.Image)(resources.GetObject("scalableLabel1.Image")));
            this.scalableLabel1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("scalableLabel1.ImageAlign")));
            this.scalableLabel1.ImageIndex = ((int)(resources.GetObject("scalableLabel1.ImageIndex")));
            this.scalableLabel1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("scalableLabel1.ImeMode")));
            this.scalableLabel1.Location = ((System.Drawing.Point)(resources.GetObject("scalableLabel1.Location")));
            this.scalableLabel1.Name = "scalableLabel1";
            this.scalableLabel1.PaintBorder = false;
            this.scalableLabel1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("scalableLabel1.RightToLeft")));
            this.scalableLabel1.Size = ((System.Drawing.Size)(resources.GetObject("scalableLabel1.Size")));
            this.scalableLabel1.TabIndex = ((int)(resources.GetObject("scalableLabel1.TabIndex")));
            this.scalableLabel1.Text = resources.GetString("scalableLabel1.Text");
            this.scalableLabel1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("scalableLabel1.TextAlign")));
            this.scalableLabel1.Visible = ((bool)(resources.GetObject("scalableLabel1.Visible")));
            this.scalableLabel1.XRiteFontSize = XRite.UI.EFontSize.Large;
            this.scalableLabel1.XRiteFontType = XRite.UI.EFontType.Courier;
            // 
            // DlgReportOptions
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.scalableLabel1);
            this.Controls.Add(this.m_btnOpenFileInBrowser);
            this.Controls.Add(this.m_pnlAttributes);
            this.Controls.Add(this.m_btnGenerateReport);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "DlgReportOptions";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.ShowHelpButton = true;
            this.SizeOfDialog = new System.Drawing.Size(904, 816);
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.Controls.SetChildIndex(this.m_btnClose, 0);
            this.Controls.SetChildIndex(this.m_lblClose, 0);
            this.Controls.SetChildIndex(this.m_btnGenerateReport, 0);
            this.Controls.SetChildIndex(this.m_pnlAttributes, 0);
            this.Controls.SetChildIndex(this.m_btnOpenFileInBrowser, 0);
            this.Controls.SetChildIndex(this.scalableLabel1, 0);
            this.ResumeLayout(false);
        }

        private void OnOpenFileBrowserClickDelegate()
        {
            OpenFileBrowserDelegate del = eOpenFileBrowserDelegate;
            if(del != null)
            {
                del();
            }
        }
        private void OpenFileBrowserClick(object sender, System.EventArgs e)
        {
            OnOpenFileBrowserClickDelegate();
        }


        /// <summary>
        /// Backed by the checkbox's Selected state, which starts as true.
        /// </summary>
        public virtual bool OpenFileInBrowser
        {
            get
            {
                return this.m_btnOpenFileInBrowser.Selected;
            }
            set
            {
                this.m_btnOpenFileInBrowser.Selected = value;
            }
        }

        public delegate void AttributeTypeSelectionToggledDelegate();
        public delegate void GenerateReportClickedDelegate();
    }
}
