/*
 * Checks ReportStructureBuilder against the real file system through FileUtility rather than a
 * mock. It builds one folder, checks its absolute path and removes it again.
 */
using System;
using NUnit.Framework;
using AlraLio.Utility.FileIO;
using AlraLio.Utility.Rhino;

namespace Report
{
    [TestFixture]
    public class TestReportStructureBuilder : MockTestClass
    {
        private ReportStructureBuilder target;

        private IFileUtility fileUtility;

        protected override void SetupImpl()
        {
            this.fileUtility = new FileUtility();

            this.target = new ReportStructureBuilder(fileUtility);
        }

        [Test]
        public void test_BuildImageFolder()
        {
            this.target.BuildImageFolder("TestReport");

            // The path is lower-cased so the comparison ignores the casing of the system folder.
            string folder = this.target.ImageFolderAbsolute.ToLower();

            // This expects the common application data folder to resolve to c:\programdata on the
            // test machine.
            Assert.AreEqual(folder, @"c:\programdata\x-rite\intellitrax\testreport");

            // A non-recursive delete is enough here because the folder was just created empty.
            fileUtility.DeleteDirectory(folder, false);
        }
    }
}
