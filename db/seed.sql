-- The start's user (its operating-system name is the account the web server runs as), its rights, and a few records.
INSERT INTO CORE.ACCESSRIGHT (ACCESSKEY, NAME) VALUES
    (1001, 'Start/Records/Search'),
    (1002, 'Start/Records/Edit'),
    (1099, 'Start/Administration'),
    (17469, 'Core/Content Manager');

INSERT INTO CORE.ACCESSROLE (ROLENAME) VALUES ('Clerk'), ('Administrator');
-- Clerks search and edit records and lay out pages; administration is not granted.
INSERT INTO CORE.ROLERIGHT (ROLEKEY, ACCESSKEY)
    SELECT r.ROLEKEY, a.ACCESSKEY FROM CORE.ACCESSROLE r, CORE.ACCESSRIGHT a
    WHERE r.ROLENAME = 'Clerk' AND a.ACCESSKEY IN (1001, 1002, 17469);
INSERT INTO CORE.ROLERIGHT (ROLEKEY, ACCESSKEY)
    SELECT r.ROLEKEY, a.ACCESSKEY FROM CORE.ACCESSROLE r, CORE.ACCESSRIGHT a WHERE r.ROLENAME = 'Administrator';

INSERT INTO CORE.USERS (USERNAME, NTUSERNAME, EMPLOYEEID, FULLNAME) VALUES
    ('clerk', 'root', 'E100', 'Casey Clerk'),
    ('admin', NULL, 'E200', 'Alex Admin');
INSERT INTO CORE.USERROLE (USERKEY, ROLEKEY)
    SELECT u.USERKEY, r.ROLEKEY FROM CORE.USERS u, CORE.ACCESSROLE r
    WHERE (u.USERNAME = 'clerk' AND r.ROLENAME = 'Clerk') OR (u.USERNAME = 'admin' AND r.ROLENAME = 'Administrator');

INSERT INTO START.RECORDTYPE (NAME, EFFECTIVEDATE, EXPIREDATE) VALUES
    ('Permit', '2000-01-01', NULL),
    ('Complaint', '2000-01-01', NULL),
    ('Inspection (retired)', '2000-01-01', '2010-01-01');

INSERT INTO START.RECORD (NAME, STATUS, DESCRIPTION, RECORDTYPE, AMOUNT, OPENDATE, XCOORD, YCOORD) VALUES
    ('Fence at 12 Oak Street', 'Open', 'A fence higher than six feet.', 1, 150.00, '2024-03-01', 985000, 195000),
    ('Noise on Main Street', 'Closed', 'Late night noise.', 2, NULL, '2024-04-15', 990500, 201000),
    ('Garage at 3 Elm Road', 'Open', 'A detached garage.', 1, 420.50, '2024-05-20', 1002000, 210500);

INSERT INTO START.RECORDNOTE (RECORDKEY, NOTE, DISPLAYORDER) VALUES
    (1, 'Application received.', 1),
    (1, 'Site visit booked.', 2),
    (3, 'Plans requested.', 1);

INSERT INTO METADATA.DBCOLUMN (TABLENAME, NAME, DISPLAYTITLE, COLUMNDESC, COMMONID, REQUIREDFLAG, DISPLAYDESC, SQLTYPE, LENGTH, DATAPRECISION, DATASCALE) VALUES
    ('start.record', 'name', 'Name', 'The record''s name', 'Name', 'Y', 'Name', 'VARCHAR', 100, NULL, NULL),
    ('start.record', 'status', 'Status', 'Open or closed', 'Status', 'N', 'Status', 'VARCHAR', 20, NULL, NULL),
    ('start.record', 'amount', 'Amount', 'The fee', 'Amount', 'N', 'Amount', 'NUMBER', 12, 12, 2),
    ('start.record', 'opendate', 'Opened', 'When the record was opened', 'OpenDate', 'N', 'Opened', 'DATE', NULL, NULL, NULL);

-- Agency extensions, detail pages and agency events.
INSERT INTO METADATA.DBTABLE (MONIKER, COLLECTIONMONIKER, TABLENAME, KEYCOLUMN, PARENTCOLUMN) VALUES
    ('Welririx.Core.AgencyEvent', 'Welririx.Core.AgencyEventCollection', 'core.agencyevent', 'handlerkey', NULL),
    ('Agency.Start.RecordExtra', 'Agency.Start.RecordExtraCollection', 'start.recordextra', 'recordextrakey', NULL),
    ('Welririx.Start.RecordDetailPage', 'Welririx.Start.RecordDetailPageCollection', 'start.recorddetailpage', 'recorddetailpagekey', NULL);

INSERT INTO START.RECORDEXTRA (RECORDKEY, INSPECTOR, PRIORITY) VALUES (1, 'Pat Inspector', 2);

-- The agency component Agency.Start.RecordExtra's columns for the agency user-control generator (SQLTYPE: V text, I integer).
INSERT INTO METADATA.DBCOLUMN (TABLENAME, NAME, DISPLAYTITLE, COLUMNDESC, COMMONID, REQUIREDFLAG, DISPLAYDESC, SQLTYPE, LENGTH, DATAPRECISION, DATASCALE) VALUES
    ('start.recordextra', 'inspector', 'Inspector', 'Who inspects the record', 'Inspector', 'N', 'Inspector', 'V', 60, NULL, NULL),
    ('start.recordextra', 'priority', 'Priority', 'How urgent the inspection is', 'Priority', 'N', 'Priority', 'I', 11, NULL, NULL);
