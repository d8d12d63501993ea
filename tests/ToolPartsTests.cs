/*
 * Tests three parts of the tool on their own: the attribute flags read from the machine
 * configuration's ui keys, the trend chart image, and the folder that receives report images. Each
 * test builds its own inputs, the first inside a temporary settings folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ATSIICore;
using AlraLio.Utility.FileIO;
using NUnit.Framework;
using XRite.Utility;

namespace Report.Tests
{
    [TestFixture]
    public class ToolPartsTests
    {
        [Test]
        public void AttributesOfThisMachineComeFromTheUiKeysOfItsConfiguration()
        {
            using (TestSettings settings = new TestSettings())
            {
                // Only five ui keys are written, so every other attribute relies on the
                // missing-key default.
                File.WriteAllLines(Path.Combine(settings.Folder, FileLocationHelper.LocalMachineConfigurationFileName), new[]
                {
                    "[ui]", "show_attribute_density_solid=false", "show_attribute_dot_gain_tint=false",
                    "show_attribute_hue_error_solid=false", "show_attribute_hue_error_overprint=false", "show_attribute_ctv_tint=true"
                });

                Dictionary<EAttributeType, bool> attributes = ReportBuilderHelper.GetReportAttributeTypesFromLocalMachineConfiguration();

                // The dictionary must hold 16 entries whatever keys the file lists.
                Assert.AreEqual(16, attributes.Count);
                // Only density_solid is false; the other density keys are absent and count as
                // true, so density stays on.
                Assert.IsTrue(attributes[EAttributeType.attributeTypeDENSITY], "one of the five density keys is enough");
                // Both hue error keys written are false, and the flag must be false.
                Assert.IsFalse(attributes[EAttributeType.attributeTypeHUEERROR]);
                // The single dot_gain_tint key set to false is enough to turn dot gain off.
                Assert.IsFalse(attributes[EAttributeType.attributeTypeDOTGAIN]);
                Assert.IsTrue(attributes[EAttributeType.attributeTypeCTV]);
                Assert.IsTrue(attributes[EAttributeType.attributeTypeBRIGHTNESS], "a missing key gives true");
                // No key is written for G7AB either, so it also falls to the true default.
                Assert.IsTrue(attributes[EAttributeType.attributeTypeG7AB]);
            }
        }

        [Test]
        public void TheTrendChartMarksTheOkSheetInGray()
        {
            // One fixed three-point series in which only the OK sheet argument varies, so pixel
            // differences between the two images come from that argument.
            Func<int, XBarTrendGraphData> data = okSheet => new XBarTrendGraphData("Density", "Cyan density", "Sheet", "D",
                new List<double> { 1.40, 1.46, 1.37 }, new List<double> { 1.45, 1.50, 1.41 }, new List<double> { 1.35, 1.42, 1.33 },
                new List<int> { 11, 12, 13 }, 1.40, 0.10, 0.05, okSheet);

            Bitmap marked = new Bitmap(new XBarTrendGraphGenerator().GenerateXBarImage(data(2)));
            Bitmap unmarked = new Bitmap(new XBarTrendGraphGenerator().GenerateXBarImage(data(0)));

            Assert.AreEqual(new Size(3000, 600), marked.Size);
            Assert.Greater(CountPixels(marked, Color.Black), 0);
            // The marked chart needs more than 100 extra gray pixels beyond the unmarked chart.
            Assert.Greater(CountPixels(marked, Color.Gray), CountPixels(unmarked, Color.Gray) + 100, "the OK sheet's gray bars");
        }

        private static int CountPixels(Bitmap image, Color color)
        {
            // Locking as 32bpp ARGB makes each int one pixel in the same layout as Color.ToArgb,
            // and at four bytes a pixel the rows hold no padding, so width times height ints cover
            // the image.
            BitmapData bits = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] pixels = new int[image.Width * image.Height];
            Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
            image.UnlockBits(bits);
            // Only exact matches count, so blended edge pixels of a near color are left out.
            return Array.FindAll(pixels, pixel => pixel == color.ToArgb()).Length;
        }

        [Test]
        public void TheImageFolderIsMadeEmptyAndNew()
        {
            ReportStructureBuilder builder = new ReportStructureBuilder(new FileUtility());
            builder.BuildImageFolder("TestReport");
            File.WriteAllText(Path.Combine(builder.ImageFolderAbsolute, "old.png"), "old");

            // The second call runs over a folder holding a file, and that folder must come back
            // empty.
            builder.BuildImageFolder("TestReport");

            try
            {
                StringAssert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), builder.ImageFolderAbsolute);
                Assert.AreEqual("TestReport", builder.ImageFolderRelative);
                Assert.IsEmpty(Directory.GetFileSystemEntries(builder.ImageFolderAbsolute));
            }
            finally
            {
                // Removes the folder the builder made, whether or not the asserts pass.
                Directory.Delete(builder.ImageFolderAbsolute);
            }
        }
    }
}
