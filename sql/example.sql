-- An example job for trying the tool: project Demo, job Brochure printed on both sides, with a
-- make-ready sheet (1) and three production sheets (2-4), both sides of a sheet scanned at once;
-- job Unprinted has no sheets. Values lie 0.2 to 1.4 tolerances from target: only sheet 4 fails.
INSERT INTO Projects VALUES (1, 'Demo');
INSERT INTO Jobs (jbID, jbprID, jbName, jbPressName, jbCreationTime, jbCalSpaceType, jbDensitometricCondition, jbColorimetricCondition, jbDensityStatus)
    VALUES (1, 1, 'Brochure', 'Press 1', '2026-12-01 08:00:00', 'ISO12647_2', 'M1', 'M1', 'T'),
           (2, 1, 'Unprinted', 'Press 1', '2026-12-02 08:00:00', 'G7', 'M1', 'M1', 'T');
INSERT INTO JobSides VALUES (1, 0, 'Gloss(1)', 'Coated'), (1, 1, 'Gloss(1)', 'Coated'), (2, 0, 'Matte', 'Uncoated');
INSERT INTO ColorTypes VALUES (1, 0), (2, 1), (3, 2), (4, 3), (5, 4);
INSERT INTO Colors (coID, cojbID, coName, cocotID, cogrName, codPLGUID, coTargetL, coTargetA, coTargetB) VALUES
    (1, 1, 'Cyan(1.4)', 1, 'Process', NULL, 55, -37, -50),
    (2, 1, 'Magenta', 1, 'Process', '8d5e0c1a-3f7b-4c1e-9a55-2f0b6e7d4c21', 48, 74, -3),
    (3, 1, 'Cyan_50%', 2, NULL, NULL, 72, -20, -28),
    (4, 1, 'Black_25%', 2, NULL, NULL, 80, 0, 0),
    (5, 1, 'Red', 3, NULL, NULL, 47, 68, 48),
    (6, 1, 'Gray_50%_40%_40%', 4, NULL, NULL, 58, -1, -1),
    (7, 1, 'Paper(1)', 5, NULL, NULL, 95, 0, -2);
-- Attributes: 0 density, 3 ΔE*ab, 9 CTV, 10 trapping, 12 gray balance, 13 G7 CMY ΔL*, 14 G7 K ΔL*.
INSERT INTO ColorTargets VALUES (1, 0, 1.40, 0.10), (1, 3, 0, 5), (2, 0, 1.45, 0.10), (2, 3, 0, 5), (3, 9, 50, 4),
    (4, 14, 0, 2), (5, 10, 80, 10), (6, 12, 0, 2), (6, 13, 0, 3), (7, 0, 0.05, 0.03), (7, 3, 0, 3);
INSERT INTO Sheets VALUES (1, 0, 0, '2026-12-01 08:10:00'), (2, 0, 1, '2026-12-01 08:20:00'), (3, 0, 2, '2026-12-01 08:30:00'),
    (4, 0, 2, '2026-12-01 08:40:00'), (5, 1, 0, '2026-12-01 08:10:00'), (6, 1, 1, '2026-12-01 08:20:00'),
    (7, 1, 2, '2026-12-01 08:30:00'), (8, 1, 2, '2026-12-01 08:40:00');
INSERT INTO SheetNumbers SELECT shID, (shID - 1) % 4 + 1 FROM Sheets;
-- Two zones (ink keys) a sheet.
INSERT INTO Zones SELECT shID * 10 + 1, shID FROM Sheets UNION ALL SELECT shID * 10 + 2, shID FROM Sheets;
INSERT INTO ZoneAverages (zacoID, zazoID, zaL, zaA, zaB)
    SELECT coID, zoID, coTargetL + (zoID % 10) * 0.5, coTargetA - 0.5, coTargetB + 0.3 FROM Colors, Zones WHERE cojbID = 1;
INSERT INTO ZoneValues SELECT zaID, ctAttribute, ctTarget + ctTolerance * (0.5 * (snNumber - 2) + 0.2 * (zoID % 10))
    FROM ZoneAverages INNER JOIN ColorTargets ON ctcoID = zacoID INNER JOIN Zones ON zazoID = zoID INNER JOIN SheetNumbers ON snshID = zoshID;
