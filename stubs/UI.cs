// Stand-ins for the host program's UI framework (form templates, scalable controls, attribute
// panel, help): plain Windows Forms controls whose members do what their names say.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ATSIICore;

namespace XRite.UI
{
    public interface IShowDialog
    {
        DialogResult ShowDialog(IWin32Window owner);
    }

    public enum EFontSize { Normal, Large }
    public enum EFontStyle { Normal, Bold }
    public enum EFontType { Arial, Courier }

    /// <summary>The font that the three font settings of a scalable control stand for.</summary>
    public static class ScalableFont
    {
        public static Font Create(EFontType type, EFontSize size, EFontStyle style)
        {
            return new Font(type == EFontType.Arial ? "Arial" : "Courier New", size == EFontSize.Large ? 12f : 9f,
                style == EFontStyle.Bold ? FontStyle.Bold : FontStyle.Regular);
        }
    }
}

namespace XRite.UI.Scalable.Control
{
    using XRite.UI;

    public class ScalableLabel : Label
    {
        private EFontSize fontSize;
        private EFontStyle fontStyle;
        private EFontType fontType;

        public Color BorderColor { get; set; }
        public bool PaintBorder { get; set; }
        public EFontSize XRiteFontSize { get { return fontSize; } set { fontSize = value; Font = ScalableFont.Create(fontType, fontSize, fontStyle); } }
        public EFontStyle XRiteFontStyle { get { return fontStyle; } set { fontStyle = value; Font = ScalableFont.Create(fontType, fontSize, fontStyle); } }
        public EFontType XRiteFontType { get { return fontType; } set { fontType = value; Font = ScalableFont.Create(fontType, fontSize, fontStyle); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (PaintBorder)
            {
                using (Pen pen = new Pen(BorderColor))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
            }
        }
    }

    /// <summary>A push button with an icon and the scalable font settings.</summary>
    public class ScalableButton : Button
    {
        private EFontSize fontSize;
        private EFontStyle fontStyle;
        private EFontType fontType;

        public Image Icon { get { return Image; } set { Image = value; } }
        public Point IconLocation { get; set; }
        public Size IconSize { get; set; }
        public bool InActive { get { return !Enabled; } set { Enabled = !value; } }
        public virtual bool Selected { get; set; }
        public bool TextCentered { get; set; }
        public int TextXOffset { get; set; }
        public Color TransparentColor { get; set; }
        public EFontSize XRiteFontSize { get { return fontSize; } set { fontSize = value; Font = ScalableFont.Create(fontType, fontSize, fontStyle); } }
        public EFontStyle XRiteFontStyle { get { return fontStyle; } set { fontStyle = value; Font = ScalableFont.Create(fontType, fontSize, fontStyle); } }
        public EFontType XRiteFontType { get { return fontType; } set { fontType = value; Font = ScalableFont.Create(fontType, fontSize, fontStyle); } }
    }

    /// <summary>A button that toggles its Selected state on each click and shows it as a tick.</summary>
    public class BtnCheckBox : ScalableButton
    {
        private bool selected;

        public override bool Selected
        {
            get { return selected; }
            set { selected = value; Invalidate(); }
        }

        protected override void OnClick(EventArgs e)
        {
            Selected = !Selected;
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            ControlPaint.DrawCheckBox(pevent.Graphics, 4, (Height - 14) / 2, 14, 14, selected ? ButtonState.Checked : ButtonState.Normal);
        }
    }
}

namespace XRite.UI.Scalable.Control.Editor
{
    public class BtnEditorBlank : XRite.UI.Scalable.Control.ScalableButton
    {
    }
}

namespace XRite.UI.TigerStudio.Buttons
{
    public class BtnAction : XRite.UI.Scalable.Control.ScalableButton
    {
        public bool TextVerticalCentered { get; set; }
    }

    public class Checkbox : CheckBox
    {
        public event Action<bool> CheckBoxCheckedChanged;

        public Image BackGroundImageSelected { get; set; }
        public Image BackGroundImageUnSelected { get; set; }
        public bool IsChecked { get { return Checked; } set { Checked = value; } }
        public bool IsEnabled { get { return Enabled; } set { Enabled = value; } }
        public bool Selected { get; set; }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            CheckBoxCheckedChanged?.Invoke(Checked);
        }
    }
}

namespace XRite.UI.TigerStudio
{
    /// <summary>
    /// A form with a title bar panel holding a close control (closes with Cancel) and a help
    /// control (raises HelpAction).
    /// </summary>
    public class FrmTemplate : Form
    {
        private readonly Button closeButton = new Button { Name = "closeButton", Text = "X", Width = 32, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly Button helpButton = new Button { Name = "helpButton", Text = "?", Width = 32, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly Label infoLabel = new Label { Name = "infoLabel", AutoSize = true };

        public event Action HelpAction;

        public FrmTemplate()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            closeButton.Click += (sender, e) => { DialogResult = DialogResult.Cancel; Close(); };
            helpButton.Click += (sender, e) => HelpAction?.Invoke();
            Controls.AddRange(new System.Windows.Forms.Control[] { closeButton, helpButton, infoLabel });
            Layout += (sender, e) =>
            {
                closeButton.Location = new Point(ClientSize.Width - closeButton.Width - 4, 4);
                helpButton.Location = new Point(closeButton.Left - helpButton.Width - 4, 4);
            };
        }

        public bool CenterPanelVisible { get; set; }
        public bool HelpVisible { get { return helpButton.Visible; } set { helpButton.Visible = value; } }
        public bool InfoVisible { get { return infoLabel.Visible; } set { infoLabel.Visible = value; } }
        public bool CloseVisible { get { return closeButton.Visible; } set { closeButton.Visible = value; } }

        /// <summary>Keeps the form inside the working area of the screen it opens on.</summary>
        public void AdjustFormToUsersResolution()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Size = new Size(Math.Min(Width, area.Width), Math.Min(Height, area.Height));
        }
    }
}

namespace XRite.UI.Scalable.Form
{
    /// <summary>A dialog with a close label and button (close with Cancel) and a help button.</summary>
    public class DlgTemplate : System.Windows.Forms.Form
    {
        protected Label m_lblClose = new Label { Text = "Close", AutoSize = true };
        protected Button m_btnClose = new Button { Text = "X", Width = 32 };
        private readonly Button helpButton = new Button { Name = "m_btnHelp", Text = "?", Width = 32, Visible = false };

        public event Action eOnHelpEvent;

        public DlgTemplate()
        {
            m_btnClose.Click += (sender, e) => { DialogResult = DialogResult.Cancel; Close(); };
            helpButton.Click += (sender, e) => eOnHelpEvent?.Invoke();
            helpButton.Location = new Point(4, 4);
            Controls.AddRange(new System.Windows.Forms.Control[] { m_lblClose, m_btnClose, helpButton });
        }

        public string TitleText { get { return Text; } set { Text = value; } }
        public bool ShowHelpButton { get { return helpButton.Visible; } set { helpButton.Visible = value; } }
        public Size SizeOfDialog { get { return Size; } set { Size = value; } }

        /// <summary>Keeps the dialog inside the working area of the screen it opens on.</summary>
        public void AdjustFormToUsersResolution()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Size = new Size(Math.Min(Width, area.Width), Math.Min(Height, area.Height));
        }
    }
}

namespace ATSIICore.Report.UI
{
    public interface IDensityOnlyAttributes
    {
    }

    /// <summary>A scrolling panel with one check box per attribute of the map it is given.</summary>
    public class PnlAttributes : Panel, IDensityOnlyAttributes
    {
        public delegate void CheckBoxSelectionToggledDelegate();

        public event CheckBoxSelectionToggledDelegate eCheckBoxSelectionToggledDelegate;

        private readonly Dictionary<EAttributeType, CheckBox> checkBoxes = new Dictionary<EAttributeType, CheckBox>();

        public Image BackGroundImageSelected { get; set; }
        public Image BackGroundImageUnSelected { get; set; }
        public bool Selected { get; set; }

        public Dictionary<EAttributeType, bool> AttributeTypesToSelectionMap
        {
            get
            {
                Dictionary<EAttributeType, bool> map = new Dictionary<EAttributeType, bool>();
                foreach (KeyValuePair<EAttributeType, CheckBox> pair in checkBoxes)
                {
                    map.Add(pair.Key, pair.Value.Checked);
                }
                return map;
            }
        }

        public void InitForm(Dictionary<EAttributeType, bool> map)
        {
            Controls.Clear();
            checkBoxes.Clear();
            foreach (KeyValuePair<EAttributeType, bool> pair in map)
            {
                CheckBox checkBox = new CheckBox
                {
                    Text = ResourceBundleEAttributeType.GetResourceBundle().GetString(pair.Key),
                    Checked = pair.Value,
                    AutoSize = true,
                    Location = new Point(8, 8 + 28 * checkBoxes.Count)
                };
                checkBox.CheckedChanged += (sender, e) => eCheckBoxSelectionToggledDelegate?.Invoke();
                checkBoxes.Add(pair.Key, checkBox);
                Controls.Add(checkBox);
            }
        }
    }
}

namespace XRite.Help.UI
{
    /// <summary>Shows one page of the help files.</summary>
    public class HelpEvent
    {
        private readonly System.Windows.Forms.Control owner;
        private readonly string helpFileSpec;

        public HelpEvent(System.Windows.Forms.Control owner, string helpFileSpec)
        {
            this.owner = owner;
            this.helpFileSpec = helpFileSpec;
        }

        public void DisplayHelpDialog()
        {
            System.Windows.Forms.Help.ShowHelp(owner, helpFileSpec);
        }
    }
}

namespace ATSIICore.Help
{
    using XRite.Help.UI;

    /// <summary>Makes help events for pages under the Help folder of the settings folder.</summary>
    public static class HelpHelper
    {
        private static string HelpFolder
        {
            get { return Path.Combine(XRite.Utility.FileLocationHelper.SettingsFolder, "Help"); }
        }

        /// <summary>The page lies in the folder named after the application of the given type.</summary>
        public static HelpEvent CreateHelpEvent(Type type, System.Windows.Forms.Control owner, string helpPage)
        {
            return new HelpEvent(owner, Path.Combine(HelpFolder, type.Assembly.GetName().Name, helpPage));
        }

        public static HelpEvent CreateHelpEventWithOutApplicationName(Type type, System.Windows.Forms.Control owner, string helpPage)
        {
            return new HelpEvent(owner, Path.Combine(HelpFolder, helpPage));
        }
    }
}

namespace XRite.Utility
{
    public delegate void GenericEventHandler();

    public static class SynchronizedInvokeHelper
    {
        /// <summary>Runs the action on the thread that created the control.</summary>
        public static void ExecuteOnCreateThread(System.Windows.Forms.Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
