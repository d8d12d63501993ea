/*
 * Runs the report options dialogs through their real WinForms controls. Each FrmReportOptions test
 * sets OpenFileInBrowser under [Report] through TestSettings and builds a
 * ReportOptionsDialogShower around a new form. It then queues actions with TestSettings.WhenShown
 * that run once the form appears and click buttons by control name while Show blocks. After Show
 * returns, the test checks its result, DisplayReport and the options handed back. The last test
 * does the same for DlgReportOptions, counting the events it raises and checking the resulting
 * selection map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ATSIICore;
using ATSIICore.Report;
using ATSIICore.Report.Data;
using NUnit.Framework;
using Report.ReportOptions;
using Report.View;
using XRite.UI.TigerStudio.Buttons;
using XRite.Utility;
using XRite.Utility.IniFile;

namespace Report.Tests
{
    [TestFixture]
    public class ReportOptionsTests
    {
        /// <summary>
        /// DENSITY is ticked and LAB is unticked. This mix gives the last test exactly one unticked
        /// checkbox to tick.
        /// </summary>
        private static readonly Dictionary<EAttributeType, bool> options = new Dictionary<EAttributeType, bool>
        {
            { EAttributeType.attributeTypeDENSITY, true }, { EAttributeType.attributeTypeLAB, false }
        };

        /// <summary>
        /// The shower reads the ini file named by FileLocationHelper.ToolIniFileSpec, which is
        /// where each test's [Report] setting is read from. A new ReportOptionsModel per shower
        /// keeps model state from carrying over between tests.
        /// </summary>
        private static ReportOptionsDialogShower NewShower(FrmReportOptions form)
        {
            return new ReportOptionsDialogShower(options, new ReportOptionsModel(), form, new IniFile(FileLocationHelper.ToolIniFileSpec), null);
        }

        [Test]
        public void GenerateEndsTheDialogWithTheIniChoiceAndTheTickFollowingIntoTheModel()
        {
            using (new TestSettings("[Report]", "OpenFileInBrowser=false"))
            {
                FrmReportOptions form = new FrmReportOptions();
                ReportOptionsDialogShower shower = NewShower(form);
                // The flags start opposite to their expected values, so the assertions fail if the
                // shown action never ran.
                bool startedTicked = true, displayBeforeTick = true;
                TestSettings.WhenShown(form, () =>
                {
                    Checkbox check = TestSettings.Find<Checkbox>(form, "m_CbxLaunchPDF");
                    startedTicked = check.IsChecked;
                    // DisplayReport is read before the tick, so it still shows the ini value
                    // false. This shows the tick reaches the model only once Generate is clicked.
                    displayBeforeTick = shower.DisplayReport;
                    check.IsChecked = true;
                    TestSettings.Find<Button>(form, "_btnGenerateReport").PerformClick();
                });

                // Clicking Generate makes Show return true. DisplayReport is then true because of
                // the tick, and ReportOptions equal the input dictionary because no attribute was
                // changed.
                Assert.IsTrue(shower.Show());
                Assert.IsFalse(startedTicked);
                Assert.IsFalse(displayBeforeTick);
                Assert.IsTrue(shower.DisplayReport);
                CollectionAssert.AreEquivalent(options, shower.ReportOptions);
            }
        }

        [Test]
        public void AnyOtherIniValueTicksTheBoxAndTheCloseControlCancels()
        {
            // With OpenFileInBrowser=True the checkbox opens ticked, and clicking closeButton
            // makes Show return false.
            using (new TestSettings("[Report]", "OpenFileInBrowser=True"))
            {
                FrmReportOptions form = new FrmReportOptions();
                ReportOptionsDialogShower shower = NewShower(form);
                bool startedTicked = false;
                TestSettings.WhenShown(form, () =>
                {
                    startedTicked = TestSettings.Find<Checkbox>(form, "m_CbxLaunchPDF").IsChecked;
                    TestSettings.Find<Button>(form, "closeButton").PerformClick();
                });

                Assert.IsFalse(shower.Show());
                Assert.IsTrue(startedTicked);
            }
        }

        [Test]
        public void ShowingTheSameDialogAgainKeepsTheIniChoiceInTheModel()
        {
            using (new TestSettings("[Report]", "OpenFileInBrowser=false"))
            {
                FrmReportOptions form = new FrmReportOptions();
                ReportOptionsDialogShower shower = NewShower(form);
                System.Action generate = () => TestSettings.Find<Button>(form, "_btnGenerateReport").PerformClick();
                // One action is queued for each showing, and both click Generate.
                TestSettings.WhenShown(form, generate, generate);

                Assert.IsTrue(shower.Show());
                Assert.IsTrue(shower.Show());
                // Neither showing touched the checkbox, so DisplayReport stays at the ini value
                // false across both showings of the same form.
                Assert.IsFalse(shower.DisplayReport);
            }
        }

        [Test]
        public void OtherVersionsDialogFillsItsPanelAndRaisesItsEvents()
        {
            DlgReportOptions dialog = new DlgReportOptions(ResourceBundleReport.GetResourceBundle());
            int toggles = 0, generates = 0, boxes = 0;
            // The counters let the assertions check that each event fires exactly once.
            dialog.eAttributeTypeSelectionToggledDelegate += () => toggles++;
            dialog.eGenerateReportClickedDelegate += () => generates++;
            dialog.InitForm(options);
            TestSettings.WhenShown(dialog, () =>
            {
                // InitForm puts one CheckBox per options entry into m_pnlAttributes, which gives
                // two boxes. Single throws unless exactly one box, the LAB one, is unticked.
                List<CheckBox> checkBoxes = TestSettings.Find<Panel>(dialog, "m_pnlAttributes").Controls.OfType<CheckBox>().ToList();
                boxes = checkBoxes.Count;
                checkBoxes.Single(box => !box.Checked).Checked = true;
                TestSettings.Find<Button>(dialog, "m_btnGenerateReport").PerformClick();
                // The dialog is closed with OK explicitly after Generate, and ShowDialog returns
                // that result.
                dialog.Close(DialogResult.OK);
            });

            Assert.AreEqual(DialogResult.OK, dialog.ShowDialog());
            Assert.AreEqual(DialogResult.OK, dialog.DialogResult);
            Assert.AreEqual(2, boxes);
            Assert.AreEqual(1, toggles);
            Assert.AreEqual(1, generates);
            // After LAB is ticked, every entry in AttributeTypesToSelectionMap reads selected.
            Assert.IsTrue(dialog.AttributeTypesToSelectionMap.Values.All(selected => selected));
        }
    }
}
