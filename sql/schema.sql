-- The tool's database: the tables and columns that the report's SQL and the data classes read.
-- The SQL Server stand-in runs this script on a new SQLite database.
-- Sides: 0 = front (top), 1 = back (bottom). Sheet states 1 and 2 are production sheets.
-- ColorTypes.cotType holds ColorBar.EPatchType: 0 solid, 1 tint, 2 overprint, 3 gray balance,
-- 4 paper, 5 ink strip, 6 auxiliary. ZoneValues.zvAttribute and ColorTargets.ctAttribute hold
-- EAttributeType (0 density, 3 ΔE*ab, 6 ΔE 2000, 9 CTV, 10 trapping, 12 gray balance, ...).
CREATE TABLE Projects (prID INTEGER PRIMARY KEY, prName NVARCHAR(100) NOT NULL);
CREATE TABLE Jobs (jbID INTEGER PRIMARY KEY, jbprID INT NOT NULL, jbName NVARCHAR(100) NOT NULL,
    jbPressName NVARCHAR(100), jbCreationTime DATETIME, jbCalSpaceType NVARCHAR(50),
    jbDensitometricCondition NVARCHAR(20), jbColorimetricCondition NVARCHAR(20), jbDensityStatus NVARCHAR(20),
    jbIsNetProfiler INT NOT NULL DEFAULT 0, jbLockedBy NVARCHAR(40));
CREATE TABLE JobSides (jsjbID INT NOT NULL, jsSide INT NOT NULL, jsPaperName NVARCHAR(100), jsPaperGroupName NVARCHAR(100),
    PRIMARY KEY (jsjbID, jsSide));
CREATE TABLE ColorTypes (cotID INTEGER PRIMARY KEY, cotType INT NOT NULL);
CREATE TABLE Colors (coID INTEGER PRIMARY KEY, cojbID INT NOT NULL, coName NVARCHAR(100) NOT NULL, cocotID INT NOT NULL,
    cogrName NVARCHAR(100), codPLGUID NVARCHAR(40), coTargetL FLOAT, coTargetA FLOAT, coTargetB FLOAT,
    coTargetFromOKSheet INT NOT NULL DEFAULT 0);
-- Target and tolerance of one attribute of a colour; for a colour difference the target is 0.
CREATE TABLE ColorTargets (ctcoID INT NOT NULL, ctAttribute INT NOT NULL, ctTarget FLOAT NOT NULL, ctTolerance FLOAT NOT NULL,
    PRIMARY KEY (ctcoID, ctAttribute));
CREATE TABLE Sheets (shID INTEGER PRIMARY KEY, shSide INT NOT NULL, shState INT NOT NULL, shScanningDateTime DATETIME NOT NULL);
CREATE TABLE SheetNumbers (snshID INT NOT NULL, snNumber INT NOT NULL);
-- A zone is one ink key of a scanned sheet; its average holds a colour's measured Lab there.
CREATE TABLE Zones (zoID INTEGER PRIMARY KEY, zoshID INT NOT NULL);
CREATE TABLE ZoneAverages (zaID INTEGER PRIMARY KEY, zacoID INT NOT NULL, zazoID INT NOT NULL, zaL FLOAT, zaA FLOAT, zaB FLOAT);
CREATE TABLE ZoneValues (zvzaID INT NOT NULL, zvAttribute INT NOT NULL, zvValue FLOAT NOT NULL, PRIMARY KEY (zvzaID, zvAttribute));

-- Stored procedures: a named statement, run with the call's parameters.
CREATE TABLE StoredProcedures (spName NVARCHAR(128) PRIMARY KEY, spStatement NVARCHAR(4000) NOT NULL);
INSERT INTO StoredProcedures VALUES ('sp_InkWellsFrontSelect',
    'SELECT coName, cogrName, codPLGUID FROM Colors INNER JOIN ColorTypes ON cocotID = cotID WHERE cojbID = @jbID AND cotType = 0 AND coID IN (SELECT zacoID FROM ZoneAverages INNER JOIN Zones ON zazoID = zoID INNER JOIN Sheets ON zoshID = shID WHERE shSide = 0) ORDER BY coID');
INSERT INTO StoredProcedures VALUES ('sp_InkWellsBackSelect',
    'SELECT coName, cogrName, codPLGUID FROM Colors INNER JOIN ColorTypes ON cocotID = cotID WHERE cojbID = @jbID AND cotType = 0 AND coID IN (SELECT zacoID FROM ZoneAverages INNER JOIN Zones ON zazoID = zoID INNER JOIN Sheets ON zoshID = shID WHERE shSide = 1) ORDER BY coID');
