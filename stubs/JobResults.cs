// Stand-ins for the host program's job results: the measured values of a job's colours read
// through SqlConnection, and every figure computed from them (keys out of tolerance, mean,
// minimum, maximum, standard deviation, per-sheet statistics).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ATSIICore.Util;
using XRite.ColorEnumerations;
using XRite.Utility.DB;

namespace ATSIICore
{
    using ATSIICore.Report;

    public interface IJobColorResultCalculator
    {
        void CalculateJobColorResultValuesFromActualValues(JobColorResult result);
    }

    public class JobColorResultCalculator : IJobColorResultCalculator
    {
        public void CalculateJobColorResultValuesFromActualValues(JobColorResult result)
        {
            result.Calculate(result.CountOutOfTolerance());
        }
    }
}

namespace ATSIICore.Report
{
    /// <summary>One attribute value of one colour in one zone (key) of one sheet.</summary>
    internal class MeasuredValue
    {
        public int ColorId;
        public string ColorName;
        public ColorBar.EPatchType PatchType;
        public EAttributeType Attribute;
        public double Value;
        public double Target;
        public double Tolerance;
        public int SheetNumber;
        public ColorStructs.CIELABCOORD MeasuredLab;
        public ColorStructs.CIELABCOORD TargetLab;
        public bool TargetFromOKSheet;

        public double Delta
        {
            get { return Value - Target; }
        }

        public bool IsOut
        {
            get { return Math.Abs(Delta) > Tolerance; }
        }

        /// <summary>The side's values on the sheets that the condition picks, by colour and attribute.</summary>
        public static List<MeasuredValue> Read(int jobId, bool front, Set attributes, string sheetCondition, params object[] namesAndValues)
        {
            List<MeasuredValue> values = new List<MeasuredValue>();
            using (new ThreadSafeSql())
            using (SqlDataReader reader = ATSIIAppsHelper.CreateCommand(
                "SELECT coID, coName, cotType, zvAttribute, zvValue, ctTarget, ctTolerance, snNumber, zaL, zaA, zaB, coTargetL, coTargetA, coTargetB, coTargetFromOKSheet " +
                "FROM Colors INNER JOIN ColorTypes ON cocotID = cotID INNER JOIN ZoneAverages ON zacoID = coID INNER JOIN Zones ON zazoID = zoID " +
                "INNER JOIN Sheets ON zoshID = shID INNER JOIN SheetNumbers ON snshID = shID INNER JOIN ZoneValues ON zvzaID = zaID " +
                "INNER JOIN ColorTargets ON ctcoID = coID AND ctAttribute = zvAttribute " +
                "WHERE cojbID = @jbID AND shSide = @side AND " + sheetCondition + " ORDER BY coID, zvAttribute",
                new object[] { "@jbID", jobId, "@side", front ? 0 : 1 }.Concat(namesAndValues).ToArray()).ExecuteReader())
            {
                while (reader.Read())
                {
                    MeasuredValue value = new MeasuredValue
                    {
                        ColorId = reader.GetInt32(0),
                        ColorName = reader.GetString(1),
                        PatchType = (ColorBar.EPatchType)reader.GetInt32(2),
                        Attribute = (EAttributeType)reader.GetInt32(3),
                        Value = reader.GetDouble(4),
                        Target = reader.GetDouble(5),
                        Tolerance = reader.GetDouble(6),
                        SheetNumber = reader.GetInt32(7),
                        MeasuredLab = new ColorStructs.CIELABCOORD(reader.GetDouble(8), reader.GetDouble(9), reader.GetDouble(10)),
                        TargetLab = new ColorStructs.CIELABCOORD(reader.GetDouble(11), reader.GetDouble(12), reader.GetDouble(13)),
                        TargetFromOKSheet = reader.GetInt32(14) != 0
                    };
                    if (attributes.Contains(value.Attribute))
                    {
                        values.Add(value);
                    }
                }
            }
            return values;
        }
    }

    public class ColorKey
    {
        public ColorKey(string colorName)
        {
            ColorName = colorName;
        }

        public string ColorName { get; private set; }
    }

    /// <summary>The differences from target of one colour and attribute, and the figures made from them.</summary>
    public class JobColorResult
    {
        public JobColorResult(List<double> actualValues, double tolerance)
        {
            ActualValues = actualValues;
            Tolerance = tolerance;
        }

        public List<double> ActualValues { get; private set; }
        public double Tolerance { get; private set; }
        public int TotalKeys { get; private set; }
        public int KeysOut { get; private set; }
        public double AverageValue { get; private set; }
        public double MinimumActualValue { get; private set; }
        public double MaximumActualValue { get; private set; }
        /// <summary>Sample standard deviation (0 for fewer than two values).</summary>
        public double StandardDeviation { get; private set; }

        internal int CountOutOfTolerance()
        {
            return ActualValues.Count(value => Math.Abs(value) > Tolerance);
        }

        internal void Calculate(int keysOut)
        {
            TotalKeys = ActualValues.Count;
            KeysOut = keysOut;
            if (TotalKeys == 0)
            {
                return;
            }
            AverageValue = ActualValues.Average();
            MinimumActualValue = ActualValues.Min();
            MaximumActualValue = ActualValues.Max();
            double mean = AverageValue;
            StandardDeviation = TotalKeys < 2 ? 0 : Math.Sqrt(ActualValues.Sum(value => (value - mean) * (value - mean)) / (TotalKeys - 1));
        }
    }

    public class JobAttributeColorResults
    {
        private readonly Dictionary<EAttributeType, JobColorResult> results = new Dictionary<EAttributeType, JobColorResult>();
        private readonly List<EAttributeType> attributeTypes = new List<EAttributeType>();

        internal void Add(EAttributeType attributeType, JobColorResult result)
        {
            attributeTypes.Add(attributeType);
            results.Add(attributeType, result);
        }

        /// <summary>A new list each time, in the order the results were added.</summary>
        public List<EAttributeType> AttributeTypes
        {
            get { return new List<EAttributeType>(attributeTypes); }
        }

        public JobColorResult GetColorResultFor(EAttributeType attributeType)
        {
            return results[attributeType];
        }
    }

    public class JobColorResults
    {
        private readonly Dictionary<ColorKey, JobAttributeColorResults> results = new Dictionary<ColorKey, JobAttributeColorResults>();

        internal JobColorResults(List<MeasuredValue> values)
        {
            ColorKeys = new List<ColorKey>();
            NumberSheets = values.Select(value => value.SheetNumber).Distinct().Count();
            foreach (IGrouping<int, MeasuredValue> color in values.GroupBy(value => value.ColorId))
            {
                ColorKey key = new ColorKey(color.First().ColorName);
                JobAttributeColorResults colorResults = new JobAttributeColorResults();
                foreach (IGrouping<EAttributeType, MeasuredValue> attribute in color.GroupBy(value => value.Attribute))
                {
                    colorResults.Add(attribute.Key, new JobColorResult(attribute.Select(value => value.Delta).ToList(), attribute.First().Tolerance));
                }
                ColorKeys.Add(key);
                results.Add(key, colorResults);
            }
        }

        public int NumberSheets { get; private set; }

        public int NumberColorKeys
        {
            get { return ColorKeys.Count; }
        }

        public List<ColorKey> ColorKeys { get; private set; }

        public JobAttributeColorResults GetJobAttributeColorResultsFor(ColorKey key)
        {
            return results[key];
        }
    }

    public interface IDBJobReportDataSource
    {
        JobColorResults GetJobColorData(int jobId, Set attributes, IDeltaEParameters parameters, bool isFront);
    }

    public class DBJobReportDataSource : IDBJobReportDataSource
    {
        /// <summary>The side's values of the chosen attributes on the job's production sheets.</summary>
        public JobColorResults GetJobColorData(int jobId, Set attributes, IDeltaEParameters parameters, bool isFront)
        {
            return new JobColorResults(MeasuredValue.Read(jobId, isFront, attributes, "(shState = 1 OR shState = 2)"));
        }
    }

    public interface IJobColorResultsAverager
    {
        JobAttributeColorResults AverageAttributeResults(JobColorResults results);
    }

    public class JobColorResultsAverager : IJobColorResultsAverager
    {
        /// <summary>Per attribute, the figures over the values of all colours; keys out are summed.</summary>
        public JobAttributeColorResults AverageAttributeResults(JobColorResults results)
        {
            Dictionary<EAttributeType, List<JobColorResult>> byAttribute = new Dictionary<EAttributeType, List<JobColorResult>>();
            foreach (ColorKey key in results.ColorKeys)
            {
                JobAttributeColorResults colorResults = results.GetJobAttributeColorResultsFor(key);
                foreach (EAttributeType attributeType in colorResults.AttributeTypes)
                {
                    if (!byAttribute.ContainsKey(attributeType))
                    {
                        byAttribute.Add(attributeType, new List<JobColorResult>());
                    }
                    byAttribute[attributeType].Add(colorResults.GetColorResultFor(attributeType));
                }
            }
            JobAttributeColorResults averaged = new JobAttributeColorResults();
            foreach (KeyValuePair<EAttributeType, List<JobColorResult>> pair in byAttribute)
            {
                JobColorResult total = new JobColorResult(pair.Value.SelectMany(result => result.ActualValues).ToList(), 0);
                total.Calculate(pair.Value.Sum(result => result.CountOutOfTolerance()));
                averaged.Add(pair.Key, total);
            }
            return averaged;
        }
    }

    public class ColorAttributeStatistics
    {
        public double maxDelta;
        public double maxMeasured;
        public double meanDelta;
        public double meanTarget;
        public double minMeasured;
        public double tolerance;
        public double meanMeasured;
        public ColorStructs.CIELABCOORD meanMeasuredLab;
        public ColorStructs.CIELABCOORD meanTargetLab;
        public int totalCount;
        public int failCount;
        public int colorNumber;
        public string colorName;
        public string groupName;
        public bool usesOKSheet;
        public EAttributeType attributeType;
    }

    public class DBSheetStatistics
    {
        /// <summary>
        /// Per colour and chosen attribute of one sheet of one side, by colour then attribute;
        /// null when the sheet has no values on that side.
        /// </summary>
        public List<ColorAttributeStatistics> Calculate(int jobId, bool isFront, int sheetNumber, Set attributes)
        {
            List<MeasuredValue> values = MeasuredValue.Read(jobId, isFront, attributes, "snNumber = @sheet", "@sheet", sheetNumber);
            if (values.Count == 0)
            {
                return null;
            }
            List<ColorAttributeStatistics> statistics = new List<ColorAttributeStatistics>();
            Dictionary<ColorBar.EPatchType, int> colorsPerPatchType = new Dictionary<ColorBar.EPatchType, int>();
            foreach (IGrouping<int, MeasuredValue> color in values.GroupBy(value => value.ColorId))
            {
                MeasuredValue first = color.First();
                int colorNumber;
                colorsPerPatchType.TryGetValue(first.PatchType, out colorNumber);
                colorsPerPatchType[first.PatchType] = ++colorNumber;
                foreach (IGrouping<EAttributeType, MeasuredValue> attribute in color.GroupBy(value => value.Attribute))
                {
                    string groupName = GroupName(first.PatchType, attribute.Key);
                    if (groupName != null)
                    {
                        statistics.Add(Statistics(attribute.ToList(), groupName, colorNumber));
                    }
                }
            }
            return statistics;
        }

        private static ColorAttributeStatistics Statistics(List<MeasuredValue> values, string groupName, int colorNumber)
        {
            MeasuredValue first = values[0];
            return new ColorAttributeStatistics
            {
                colorName = first.ColorName,
                groupName = groupName,
                attributeType = first.Attribute,
                colorNumber = colorNumber,
                usesOKSheet = first.TargetFromOKSheet,
                meanTarget = first.Target,
                tolerance = first.Tolerance,
                meanMeasured = values.Average(value => value.Value),
                minMeasured = values.Min(value => value.Value),
                maxMeasured = values.Max(value => value.Value),
                meanDelta = values.Average(value => value.Delta),
                maxDelta = values.Max(value => Math.Abs(value.Delta)),
                totalCount = values.Count,
                failCount = values.Count(value => value.IsOut),
                meanMeasuredLab = new ColorStructs.CIELABCOORD(values.Average(value => value.MeasuredLab.L),
                    values.Average(value => value.MeasuredLab.a), values.Average(value => value.MeasuredLab.b)),
                meanTargetLab = first.TargetLab
            };
        }

        /// <summary>The report element that shows an attribute of a patch type, or null for none.</summary>
        private static string GroupName(ColorBar.EPatchType patchType, EAttributeType attributeType)
        {
            bool colorDifference = attributeType == EAttributeType.attributeTypeLAB || attributeType == EAttributeType.attributeTypeDELTAECMC
                || attributeType == EAttributeType.attributeTypeDELTAECIE94 || attributeType == EAttributeType.attributeTypeDELTAECIE2000;
            switch (patchType)
            {
                case ColorBar.EPatchType.cbpSOLIDTINT:
                    return attributeType == EAttributeType.attributeTypeDENSITY ? "DENSITY" : colorDifference ? "LAB" : null;
                case ColorBar.EPatchType.cbpOVERPRINTSTRIP:
                    return attributeType == EAttributeType.attributeTypeTRAPPING ? "TRAPPING" : colorDifference ? "LAB" : null;
                case ColorBar.EPatchType.cbpTINTSTRIP:
                    return attributeType == EAttributeType.attributeTypeCTV ? "CTV" : attributeType == EAttributeType.attributeTypeG7KL ? "G7K" : null;
                case ColorBar.EPatchType.cbpGRAYBALANCE:
                    return attributeType == EAttributeType.attributeTypeGRAYBALANCE ? "GRAYBALANCE"
                        : attributeType == EAttributeType.attributeTypeG7CMYL ? "G7CMY" : attributeType == EAttributeType.attributeTypeG7AB ? "G7AB" : null;
                case ColorBar.EPatchType.cbpPAPER:
                    return colorDifference || attributeType == EAttributeType.attributeTypeDENSITY || attributeType == EAttributeType.attributeTypeBRIGHTNESS
                        || attributeType == EAttributeType.attributeTypeG7CMYL ? "PAPER" : null;
                default:
                    return null;
            }
        }
    }
}
