/*
 * Builds report XML from the shared test database and checks the values and flags it holds.
 * BuildReport runs the full ReportBuilder against a job, and Elements and Computation pick nodes
 * out of the resulting document by side and tag name. Two tests first add rows of their own to the
 * database. The last two tests skip the builder and drive ReportBuilderHelper step by step, then
 * read its XmlDocument. Expected values are compared as single joined strings, so one assertion
 * covers several fields at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ATSIICore;
using ATSIICore.Report;
using NUnit.Framework;

namespace Report.Tests
{
    /// <summary>The rules of the report's content, on the example job and small jobs of the tests' own.</summary>
    [TestFixture]
    public class ReportContentTests : DatabaseFixture
    {
        /// <summary>
        /// PrepareForReport is called with "Standards" before GenerateReport, and the report asks
        /// for every attribute that ReportDataTests.AllAttributes returns.
        /// </summary>
        private static XmlDocument BuildReport(int jobId)
        {
            ReportBuilder builder = new ReportBuilder(new DBJobInformationDataSource(), new DBJobReportDataSource(), new JobColorResultsAverager(), new JobColorResultCalculator());
            builder.PrepareForReport("Standards");
            return builder.GenerateReport(jobId, ReportDataTests.AllAttributes());
        }

        /// <summary>
        /// DocumentElement[side] takes the first child element with that name, so a report without
        /// that side gives a NullReferenceException. GetElementsByTagName then matches descendants
        /// at any depth below it.
        /// </summary>
        private static List<XmlElement> Elements(XmlDocument report, string side, string name)
        {
            return report.DocumentElement[side].GetElementsByTagName(name).Cast<XmlElement>().ToList();
        }

        /// <summary>
        /// Single throws on zero matches and on more than one, so this also checks that each colour
        /// and attribute pair appears exactly once under Top.
        /// </summary>
        private static XmlElement Computation(XmlDocument report, string colorName, string attributeName)
        {
            return Elements(report, "Top", "Computation").Single(element => element["ColorName"].InnerText == colorName && element["AttributeName"].InnerText == attributeName);
        }

        [Test]
        public void ComputationsCountTheKeysOutOfToleranceAndTotalsSumThem()
        {
            XmlDocument report = BuildReport(1);

            XmlElement cyan = Computation(report, "Cyan", "Density");
            // PercentOut is the share of keys out, rounded: 2 of 6 keys is 33. Range is Max minus
            // Min: 0.14 - 0.02 = 0.12.
            Assert.AreEqual("6 2 33 0.08 0.02 0.14 0.12", string.Join(" ", new[] { "TotalKeys", "KeysOut", "PercentOut", "Mean", "Min", "Max", "Range" }
                .Select(name => cyan[name].InnerText)));
            // The totals row is expected to carry a key count of 18 with 6 out and no mean, shown
            // as N/A.
            XmlElement totals = Computation(report, "Totals", "ΔDensity");
            Assert.AreEqual("18 6 N/A", totals["TotalKeys"].InnerText + " " + totals["KeysOut"].InnerText + " " + totals["Mean"].InnerText);
        }

        [Test]
        public void SheetStatisticsAreAveragedOverTheProductionSheets()
        {
            XmlElement cyan = Elements(BuildReport(1), "Top", "DENSITY").First();

            // MeanDelta is Measured minus Target: 1.48 - 1.40 = 0.08. The 2 failures and 67
            // percent in tolerance also fit six keys, since 4 of 6 is 67.
            Assert.AreEqual("Cyan 1 1.40 1.48 1.47 1.49 0.08 2 67", string.Join(" ", new[] { "ColorName", "ColorNumber", "Target", "Measured", "Min", "Max", "MeanDelta", "Failures", "PercentInTol" }
                .Select(name => cyan[name].InnerText)));
            Assert.AreEqual("DeepSkyBlue", cyan["Color1"].InnerText);
        }

        [Test]
        public void G7ElementsNameTheirGrayLevelAndTone()
        {
            XmlDocument report = BuildReport(1);

            // Name and tone are joined without a separator, so an entry that has only one of them
            // still yields a single string.
            List<string> g7Cmy = Elements(report, "Top", "G7CMY").Select(element => element["G7Name"].InnerText + element["ToneValue"].InnerText).ToList();
            List<string> g7K = Elements(report, "Top", "G7K").Select(element => element["G7Name"].InnerText + element["ToneValue"].InnerText).ToList();

            CollectionAssert.AreEqual(new[] { "0", "HC50", "100" }, g7Cmy);
            CollectionAssert.AreEqual(new[] { "0", "HR25", "100" }, g7K);
        }

        [Test]
        public void TheLabScaleStepsUpFromTheLargestDifference()
        {
            // Four gray patches all target L50 a0 b0, and each measured average is off by 0.5, 1,
            // 4.9 or 60 in a single channel.
            TestDatabase.Execute(@"
                INSERT INTO Jobs (jbID, jbprID, jbName, jbPressName, jbCreationTime, jbCalSpaceType, jbDensitometricCondition, jbColorimetricCondition, jbDensityStatus)
                    VALUES (3, 1, 'Scales', 'Press 1', '2026-12-03 08:00:00', 'G7', 'M1', 'M1', 'T');
                INSERT INTO JobSides VALUES (3, 0, 'Gloss', 'Coated');
                INSERT INTO Colors (coID, cojbID, coName, cocotID, coTargetL, coTargetA, coTargetB)
                    VALUES (31, 3, 'Gray_1%', 4, 50, 0, 0), (32, 3, 'Gray_2%', 4, 50, 0, 0), (33, 3, 'Gray_3%', 4, 50, 0, 0), (34, 3, 'Gray_4%', 4, 50, 0, 0);
                INSERT INTO ColorTargets SELECT coID, 12, 0, 2 FROM Colors WHERE cojbID = 3;
                INSERT INTO Sheets VALUES (31, 0, 1, '2026-12-03 08:10:00');
                INSERT INTO SheetNumbers VALUES (31, 1);
                INSERT INTO Zones VALUES (93, 31);
                INSERT INTO ZoneAverages VALUES (301, 31, 93, 50.5, 0, 0), (302, 32, 93, 51, 0, 0), (303, 33, 93, 50, 4.9, 0), (304, 34, 93, 50, 0, -60);
                INSERT INTO ZoneValues SELECT zaID, 12, 1 FROM ZoneAverages WHERE zacoID > 30;");

            // The expected scales 1, 2, 5 and 100 match those differences in order. A difference
            // of exactly 1 gives 2, so a value equal to a step moves up to the next one.
            CollectionAssert.AreEqual(new[] { "1", "2", "5", "100" }, Elements(BuildReport(3), "Top", "GRAYBALANCE").Select(element => element["Scale"].InnerText));
        }

        [Test]
        public void ASideWithoutColourDataIsHidden()
        {
            // Job 2 gains a second side row and a single Black colour with one sheet. The
            // assertions expect the back side hidden and nothing listed under Bottom.
            TestDatabase.Execute("INSERT INTO JobSides VALUES (2, 1, 'Matte', 'Uncoated'); INSERT INTO Colors (coID, cojbID, coName, cocotID, cogrName, coTargetL, coTargetA, coTargetB) VALUES (21, 2, 'Black', 1, 'Process', 20, 0, 0);" +
                "INSERT INTO ColorTargets VALUES (21, 0, 1.7, 0.1); INSERT INTO Sheets VALUES (21, 0, 1, '2026-12-02 08:10:00'); INSERT INTO SheetNumbers VALUES (21, 1);" +
                "INSERT INTO Zones VALUES (92, 21); INSERT INTO ZoneAverages VALUES (201, 21, 92, 20, 0, 0); INSERT INTO ZoneValues VALUES (201, 0, 1.75);");

            XmlDocument report = BuildReport(2);

            Assert.AreEqual("False True", report.DocumentElement["JobStatus"]["HideFrontSide"].InnerText + " " + report.DocumentElement["JobStatus"]["HideBackSide"].InnerText);
            Assert.AreEqual(1, Elements(report, "Top", "DENSITY").Count);
            CollectionAssert.IsEmpty(Elements(report, "Bottom", "Computation"));
        }

        [Test]
        public void OnlyFailuresOfAPatchTypesOwnAttributesFlagTheJob()
        {
            // Each case pairs a patch name with an attribute and a count of keys out, along with
            // the failure flag expected. An empty flag means no failure element should be True, as
            // for Lab on a solid, trapping on paper, or zero keys out.
            var cases = new[]
            {
                new { Color = "Cyan(1.4)", Attribute = EAttributeType.attributeTypeDENSITY, KeysOut = 1, Flag = "SolidInkDensityFailure" },
                new { Color = "Cyan(1.4)", Attribute = EAttributeType.attributeTypeLAB, KeysOut = 1, Flag = "" },
                new { Color = "Cyan_50%", Attribute = EAttributeType.attributeTypeDOTGAIN, KeysOut = 1, Flag = "DotGainFailure" },
                new { Color = "Cyan_50%", Attribute = EAttributeType.attributeTypeCTV, KeysOut = 1, Flag = "CTVFailure" },
                new { Color = "Red", Attribute = EAttributeType.attributeTypeTRAPPING, KeysOut = 1, Flag = "TrappingFailure" },
                new { Color = "Gray_50%_40%_40%", Attribute = EAttributeType.attributeTypeDELTAECIE2000, KeysOut = 1, Flag = "GrayBalanceFailure" },
                new { Color = "Paper(1)", Attribute = EAttributeType.attributeTypeBRIGHTNESS, KeysOut = 1, Flag = "PaperFailure" },
                new { Color = "Paper(1)", Attribute = EAttributeType.attributeTypeTRAPPING, KeysOut = 1, Flag = "" },
                new { Color = "Red", Attribute = EAttributeType.attributeTypeTRAPPING, KeysOut = 0, Flag = "" }
            };
            foreach (var check in cases)
            {
                // A helper is requested again for each case, and the colour patch map is built
                // before the status is checked.
                ReportBuilderHelper helper = ReportDataTests.Helper(1);
                helper.CreateColorPatchMap();
                helper.CheckJobStatus(check.Color, check.Attribute, check.KeysOut);
                helper.CreateJobStatusElement();

                // Only JobStatus children whose names end in Failure and whose text is True are
                // collected, so other status elements such as the hide flags are ignored. The
                // assertion message names the case that failed.
                IEnumerable<string> flags = helper.GetXmlDocument().DocumentElement["JobStatus"].ChildNodes.Cast<XmlElement>()
                    .Where(flag => flag.Name.EndsWith("Failure") && flag.InnerText == "True").Select(flag => flag.Name);
                Assert.AreEqual(check.Flag, string.Join(" ", flags), check.Color + " " + check.Attribute);
            }
        }

        /// <summary>
        /// With 2 the report is expected to end at 08:20:00 with a density of 1.43; with -1 it is
        /// expected to end at 08:40:00 with 1.53.
        /// </summary>
        [TestCase(2, "08:20:00", "1.43")]
        [TestCase(-1, "08:40:00", "1.53")]
        public void AG7SpecialReportShowsOnlyTheChosenSheet(int desiredSheet, string endTime, string measured)
        {
            ReportBuilderHelper helper = ReportDataTests.Helper(1, true, desiredSheet);
            helper.CreateColorPatchMap();
            helper.CreateCommonElements();
            helper.CreateFrontSheetInformation();
            helper.CalculateJobStatistics();
            helper.CreateAllAttributeElements();

            XmlElement jobInfo = helper.GetXmlDocument().DocumentElement["JobInfo"];
            // Whichever sheet is chosen, the sheet count is expected to be 1.
            Assert.AreEqual("1 " + endTime, jobInfo["SheetCount"].InnerText + " " + jobInfo["EndTime"].InnerText);
            Assert.AreEqual(measured, Elements(helper.GetXmlDocument(), "Top", "DENSITY").First()["Measured"].InnerText);
        }
    }
}
