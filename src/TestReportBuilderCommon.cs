/*
 * Unit tests for ReportBuilderCommon that pass every collaborator in as a Rhino Mocks strict mock,
 * record the calls each method must make, then call the method inside ReplayAndVerify. SetupImpl
 * builds the mocks and a fresh target, plus real XmlElement nodes that the mocks hand back, so
 * each test can follow a node from the helper that creates it to the append onto root. Methods
 * that branch on front versus back are tested for both sides. A null back row, a missing logo key
 * and a throwing dependency each get their own test.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Drawing;
using System.IO;

using NUnit.Framework;
using Rhino.Mocks;

using XRite.Collections;
using XRite.Utility;
using XRite.Utility.Rhino;
using XRite.Localization;
using XRite.IO;
using ATSIICore;
using ATSIICore.Report;

namespace Report
{
    [TestFixture]
    public class TestReportBuilderCommon : MockTestClass
    {
        ReportBuilderCommon target;
        
        // Mocks
        IResourceBundle resources;
        XmlDocument document;
        DBJobInformationDataSource source;
        IReportBuilderHelper builderHelper;
        IXmlHelper xmlHelper;
        XmlElement root;
        XmlElement node0;
        XmlElement node1;
        XmlElement node2;
        XmlElement node3;
        IJobInformationRow frontRow;
        IJobInformationRow backRow;
        XmlElement node4;
        Set attributes;
        IReportEditor editor;
        IFileUtility fileUtility;
        ISystemHelper systemHelper;
        IReportDataManager dataManager;
        IReportStructureBuilder structureBuilder;
        
        /// <summary>
        /// Rebuilds every mock and the target, so expectations recorded in one test cannot leak
        /// into another.
        /// </summary>
        protected override void SetupImpl()
        {
            builderHelper = Mocks.CreateMock<IReportBuilderHelper>();
            xmlHelper = Mocks.CreateMock<IXmlHelper>();
            source = Mocks.CreateMock<DBJobInformationDataSource>();
            document = Mocks.CreateMock<XmlDocument>();
            resources = Mocks.CreateMock<IResourceBundle>();
            fileUtility = Mocks.CreateMock<IFileUtility>();
            systemHelper = Mocks.CreateMock<ISystemHelper>();
            dataManager = Mocks.CreateMock<IReportDataManager>();
            structureBuilder = Mocks.CreateMock<IReportStructureBuilder>();
            
            // The literal "elementName" is the prefix the GenerateReport tests expect in child
            // names, as in "elementName_text" and "elementName_icon".
            target = new ReportBuilderCommon(builderHelper, structureBuilder, xmlHelper, source, dataManager, document, resources, fileUtility, 
                systemHelper, "elementName");
            
            // some common things we'll need
            XmlDocument doc = new XmlDocument();
            root = doc.CreateElement("root");
            node0 = doc.CreateElement("node0");
            node1 = doc.CreateElement("node1");
            node2 = doc.CreateElement("node2");
            node3 = doc.CreateElement("node3");
            node4 = doc.CreateElement("node4");
            editor = Mocks.CreateMock<IReportEditor>();
            frontRow = Mocks.CreateMock<IJobInformationRow>();
            backRow = Mocks.CreateMock<IJobInformationRow>();
            // A real, empty Set, because the tests only check that the same instance is passed
            // through to GenerateColorsElement.
            attributes = new Set();
        }
        
        #region AddSideHeader
        
        [Test]
        public void test_AddSideHeader_front()
        {
            // expectations
            Expect.Call(dataManager.FrontRow).Return(frontRow);
            // The element returned by the helper must be the same one appended to root, so node0
            // links the two expectations.
            Expect.Call(builderHelper.GenerateFrontSheetSideInformation(frontRow)).Return(node0);
            Expect.Call(xmlHelper.AppendChildToNode(root, node0)).Return(node0);
            
            ReplayAndVerify(() =>
                {
                    target.AddSideHeader(true, root);
                });            
        }
        
        [Test]
        public void test_AddSideHeader_back()
        {
            // expectations
            Expect.Call(dataManager.BackRow).Return(backRow);
            Expect.Call(builderHelper.GenerateBackSheetSideInformation(backRow)).Return(node0);
            Expect.Call(xmlHelper.AppendChildToNode(root, node0)).Return(node0);
            
            ReplayAndVerify(() =>
                {
                    target.AddSideHeader(false, root);
                });                  
        }
        
        /// <summary>
        /// With BackRow null, no helper or append call is recorded; any such call would fail the
        /// strict mocks. The method returns null here, which the test does not assert.
        /// </summary>
        [Test]
        public void test_AddSideHeader_back_noBackSide()
        {
            // expectations
            Expect.Call(dataManager.BackRow).Return(null);
            
            ReplayAndVerify(() =>
                {
                    target.AddSideHeader(false, root);
                });                     
        }
        
        #endregion
        #region AddColorSections
        
        [Test]
        public void test_AddColorSections_front()
        {
            // The parameters object is never used directly; it only has to pass unchanged from the
            // row's IDEParams into GenerateColorsElement.
            IDeltaEParameters ideParams = Mocks.CreateMock<IDeltaEParameters>();
            
            // expectations
            Expect.Call(dataManager.FrontRow).Return(frontRow);
            Expect.Call(frontRow.IDEParams).Return(ideParams);
            // The job id 84 is arbitrary and only shows that the id reaches GenerateColorsElement
            // unchanged, along with the true front flag.
            Expect.Call(builderHelper.GenerateColorsElement(84, attributes, ideParams, true, editor)).Return(node0);
            Expect.Call(xmlHelper.AppendChildToNode(root, node0)).Return(node0);
            
            ReplayAndVerify(() =>
                {
                    target.AddColorSections(true, root, 84, attributes, editor);
                });            
        }
        
        [Test]
        public void test_AddColorSections_back()
        {
            IDeltaEParameters ideParams = Mocks.CreateMock<IDeltaEParameters>();
            
            // expectations
            Expect.Call(dataManager.BackRow).Return(backRow);
            Expect.Call(backRow.IDEParams).Return(ideParams);            
            Expect.Call(builderHelper.GenerateColorsElement(84, attributes, ideParams, false, editor)).Return(node1);
            Expect.Call(xmlHelper.AppendChildToNode(root, node1)).Return(node1);
            
            ReplayAndVerify(() =>
                {
                    target.AddColorSections(false, root, 84, attributes, editor);
                });            
        }
        
        /// <summary>
        /// Only the BackRow read is expected, so if the builder went on to build colors for a
        /// missing back side, the strict mocks would fail.
        /// </summary>
        [Test]
        public void test_AddColorSections_back_noBackSide()
        {
            // expectations
            Expect.Call(dataManager.BackRow).Return(null);
            
            ReplayAndVerify(() =>
                {
                    target.AddColorSections(false, root, 84, attributes, editor);
                });            
        }        
        
        #endregion

        #region BuildImageFolder
        
        [Test]
        public void test_BuildImageFolder()
        {
            // In record mode this void call is recorded as an expectation rather than run, so the
            // test checks that the filename is forwarded.
            structureBuilder.BuildImageFolder("filename");
            
            ReplayAndVerify(() =>
            {
                target.BuildImageFolder("filename");
            });
        }
        
        #endregion
        #region GenerateReport
        
        [Test]
        public void test_GenerateReport()
        {
            // expectations
            Expect.Call(document.CreateElement("elementName")).Return(root);
            Expect.Call(resources.GetTranslatedString("name")).Return("name");
            Expect.Call(builderHelper.CreateValueElement("elementName_text", "name")).Return(node0);
            Expect.Call(xmlHelper.AppendChildToNode(root, node0)).Return(node0);
            
            // The logo branch builds the icon path from the relative image folder and the
            // translated logoFile value, then adds an icon element and an alt element with an
            // empty string.
            Expect.Call(resources.KeyExists("logoFile")).Return(true);
            Expect.Call(structureBuilder.ImageFolderRelative).Return("imageFolder");
            Expect.Call(resources.GetTranslatedString("logoFile")).Return("logoFile");
            Expect.Call(fileUtility.CombinePath("imageFolder", "logoFile")).Return("logoPath/logoFile");
            Expect.Call(builderHelper.CreateValueElement("elementName_icon", "logoPath/logoFile")).Return(node1);
            Expect.Call(xmlHelper.AppendChildToNode(root, node1)).Return(node1);
            Expect.Call(builderHelper.CreateValueElement("elementName_icon_alt", "")).Return(node2);
            Expect.Call(xmlHelper.AppendChildToNode(root, node2)).Return(node2);
            
            Expect.Call(resources.GetTranslatedString("Job Summary")).Return("jobSummary");
            Expect.Call(builderHelper.CreateValueElement("JobSummary_text", "jobSummary")).Return(node3);
            Expect.Call(xmlHelper.AppendChildToNode(root, node3)).Return(node3);
            
            // Both sides are read with the same job id, 17; the back read passes false.
            Expect.Call(source.ReadJobInformationRow(17, true)).Return(frontRow);
            Expect.Call(source.ReadJobInformationRow(17, false)).Return(backRow);
            // These setter calls are recorded as expectations, so the test fails unless both rows
            // are stored in the data manager.
            dataManager.FrontRow = frontRow;
            dataManager.BackRow = backRow;
            
            // GenerateJobInformationElement gets the front row straight from the read, not back
            // through the data manager's getter, so no FrontRow read is expected.
            Expect.Call(builderHelper.GenerateJobInformationElement(frontRow)).Return(node4);
            Expect.Call(xmlHelper.AppendChildToNode(root, node4)).Return(node4);
            
            // execution
            ReplayAndVerify(() =>
            {
                XmlElement result = target.GenerateReport(17, attributes);
                // The returned element must be the exact one created from the injected document,
                // not a copy.
                Assert.AreSame(root, result);
            });
        }
        
        [Test]
        public void test_GenerateReport_noLogo()
        {
            // expectations
            Expect.Call(document.CreateElement("elementName")).Return(root);
            Expect.Call(resources.GetTranslatedString("name")).Return("name");
            Expect.Call(builderHelper.CreateValueElement("elementName_text", "name")).Return(node0);
            Expect.Call(xmlHelper.AppendChildToNode(root, node0)).Return(node0);
            
            // With the key missing, no ImageFolderRelative, logoFile or icon calls are recorded,
            // so the strict mocks would reject any of them.
            Expect.Call(resources.KeyExists("logoFile")).Return(false);
            
            Expect.Call(resources.GetTranslatedString("Job Summary")).Return("jobSummary");
            Expect.Call(builderHelper.CreateValueElement("JobSummary_text", "jobSummary")).Return(node3);
            Expect.Call(xmlHelper.AppendChildToNode(root, node3)).Return(node3);
            
            Expect.Call(source.ReadJobInformationRow(17, true)).Return(frontRow);
            Expect.Call(source.ReadJobInformationRow(17, false)).Return(backRow);
            dataManager.FrontRow = frontRow;
            dataManager.BackRow = backRow;
            
            Expect.Call(builderHelper.GenerateJobInformationElement(frontRow)).Return(node4);
            Expect.Call(xmlHelper.AppendChildToNode(root, node4)).Return(node4);
            
            // execution
            ReplayAndVerify(() =>
            {
                XmlElement result = target.GenerateReport(17, attributes);
                Assert.AreSame(root, result);
            });            
        }
        
        #endregion
        #region GetJobInformationRow
        
        [Test]
        public void test_GetJobInformationRow_back()
        {
            Expect.Call(dataManager.BackRow).Return(backRow);
            
            ReplayAndVerify(()
                =>
                {
                    // The call goes through the interface to show that the interface member maps
                    // to the same implementation.
                    IJobInformationRow result = (target as IReportBuilderCommon).GetJobInformationRow(false);
                    Assert.AreSame(backRow, result);
                });
                
        }
        
        [Test]
        public void test_GetJobInformationRow_front()
        {
            Expect.Call(dataManager.FrontRow).Return(frontRow);
            
            ReplayAndVerify(()
                =>
                {
                    IJobInformationRow result = target.GetJobInformationRow(true);
                    Assert.AreSame(frontRow, result);
                });
                
        }
        #endregion
        #region SaveIconFromResources
        
        [Test]
        public void test_SaveIconFromResources()
        {
            Expect.Call(structureBuilder.ImageFolderAbsolute).Return("iconFolder");
            Expect.Call(resources.GetTranslatedString("logoFile")).Return("iconFilename");
            Expect.Call(fileUtility.CombinePath("iconFolder", "iconFilename")).Return("iconPath");
            
            // A real assembly is used because the expectation matches its arguments, so the target
            // must forward this same instance.
            Assembly assembly = GetType().Module.Assembly;
            Stream ms = Mocks.CreateMock<Stream>();
            Expect.Call(systemHelper.GetResourceStreamFromAssembly(assembly, "resourceName")).Return(ms);
            
            // A real 1×1 bitmap is returned because the target disposes the image when its using
            // block ends.
            Bitmap bm = new Bitmap(1, 1);
            Expect.Call(systemHelper.CreateBitmap(ms)).Return(bm);
            // The save path is built from ImageFolderAbsolute and the translated logoFile value;
            // the filename argument plays no part in it.
            systemHelper.SaveImage(bm, "iconPath");
            // The stream is closed once the image is saved.
            ms.Close();
            
            ReplayAndVerify(() =>
            {
                target.SaveIconFromResources("filename", assembly, "resourceName");
            });            
        }
        
        [Test]
        public void test_SaveIconFromResources_throws()
        {
            // Throwing from the first dependency call means nothing else is reached. The test
            // passes only because SaveIconFromResources swallows the exception, which is also why
            // the null assembly and empty resource name are harmless here.
            Expect.Call(structureBuilder.ImageFolderAbsolute).Throw(new Exception());
            
            ReplayAndVerify(() =>
            {
                target.SaveIconFromResources("filename", null, "");
            });
        }
        
        #endregion
    }
}
