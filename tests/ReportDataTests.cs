/*
 * Checks what ReportBuilderHelper derives from the job rows served through the DatabaseFixture
 * base class. Helper builds each ReportBuilderHelper from the database-backed job information and
 * report data sources, the averager and the calculator, then calls InitReport with every attribute
 * type. Each test then calls one Create step or getter and reads one result: the production sheet
 * lists, the front-side paper and inks, patch display names, or the front and back data flags.
 */
using System;
using System.Linq;
using System.Xml;
using ATSIICore;
using ATSIICore.Report;
using NUnit.Framework;

namespace Report.Tests
{
    /// <summary>The job data that ReportBuilderHelper reads through the SQL Server stand-in.</summary>
    [TestFixture]
    public class ReportDataTests : DatabaseFixture
    {
        /// <summary>
        /// Adds every EAttributeType value to the Set, so InitReport is asked for all attributes
        /// and a new enum member is covered without editing the tests.
        /// </summary>
        internal static Set AllAttributes()
        {
            Set attributes = new Set();
            foreach (EAttributeType attributeType in Enum.GetValues(typeof(EAttributeType)))
            {
                attributes.Add(attributeType);
            }
            return attributes;
        }

        /// <summary>
        /// By default g7SpecialReport is false and desiredSheet is -1. InitReport runs before the
        /// helper is returned because every test reads sheets, elements or flags straight away.
        /// </summary>
        internal static ReportBuilderHelper Helper(int jobId, bool g7SpecialReport = false, int desiredSheet = -1)
        {
            ReportBuilderHelper helper = new ReportBuilderHelper("Standards", new DBJobInformationDataSource(), new DBJobReportDataSource(),
                new JobColorResultsAverager(), new JobColorResultCalculator(), g7SpecialReport, desiredSheet);
            helper.InitReport(jobId, AllAttributes());
            return helper;
        }

        [Test]
        public void ProductionSheetsAreTheStateOneAndTwoSheetsByScanTime()
        {
            ReportBuilderHelper helper = Helper(1);

            // For job 1, the production list is 2, 3, 4 and the G7 special list is 1, 2, 3, 4, so
            // the two lists differ only by sheet 1.
            CollectionAssert.AreEqual(new[] { 2, 3, 4 }, helper.GetProductionSheets().Select(sheet => sheet._sheetNumber));
            CollectionAssert.AreEqual(new[] { 1, 2, 3, 4 }, helper.GetG7SpecialSheet().Select(sheet => sheet._sheetNumber));
        }

        [Test]
        public void InksAreNumberedFromOneWithoutTheirDensityAndAPlGuidMarksThePlJob()
        {
            ReportBuilderHelper helper = Helper(1);

            // FrontElement is read only after CreateFrontSheetInformation has filled it.
            helper.CreateFrontSheetInformation();

            Assert.AreEqual("Gloss", helper.FrontElement["PaperName"].InnerText);
            // Each ink is joined as number, name and group, for example "1 Cyan Process". The
            // expected strings therefore check that numbering starts at 1 and that no density text
            // is present.
            CollectionAssert.AreEqual(new[] { "1 Cyan Process", "2 Magenta Process" }, helper.FrontElement.GetElementsByTagName("Ink").Cast<XmlElement>()
                .Select(ink => ink["InkNumber"].InnerText + " " + ink["InkName"].InnerText + " " + ink["InkGroup"].InnerText));
            Assert.IsTrue(helper.IsPL);
        }

        [Test]
        public void ThePatchMapGivesPaperAndGrayBalanceTheirDisplayNames()
        {
            ReportBuilderHelper helper = Helper(1);

            helper.CreateColorPatchMap();

            // Display names are resolved after CreateColorPatchMap. "Paper(1)" loses its suffix,
            // "Gray_50%_40%_40%" becomes "Gray Balance 50/40/40", and "Cyan(1.4)" drops its
            // bracketed value.
            Assert.AreEqual("Paper", helper.GetDisplayName("Paper(1)"));
            Assert.AreEqual("Gray Balance 50/40/40", helper.GetDisplayName("Gray_50%_40%_40%"));
            Assert.AreEqual("Cyan", helper.GetDisplayName("Cyan(1.4)"));
        }

        [Test]
        public void AJobWithoutBackSideDataWritesNoBackSide()
        {
            ReportBuilderHelper helper = Helper(2);

            helper.CreateBackSheetInformation();

            // Job 2 has front data but no back data. After CreateBackSheetInformation, BackElement
            // exists but is empty.
            Assert.IsTrue(helper.HasFrontData);
            Assert.IsFalse(helper.HasBackData);
            Assert.IsFalse(helper.BackElement.HasChildNodes);

            // The same helper, reused for the two-sided example job, has its back side again.
            helper.InitReport(1, AllAttributes());
            Assert.IsTrue(helper.HasBackData);
        }
    }
}
