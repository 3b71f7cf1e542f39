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

-- Attachments: three catalogs of files below the application (web/Attachments/<catalog>) and one that the stand-in
-- document management system "Folder EDMS" keeps (its documents of record 3 lie in web/EDMS/Welririx.Start.Record/3).
-- The clerk may view Documents, Photos and Plans, and delete in Documents only.
INSERT INTO CORE.ACCESSRIGHT (ACCESSKEY, NAME) VALUES
    (1010, 'Start/Records/Attachments'),
    (1011, 'Resource/Attachments Catalog/Documents/View Attachment'),
    (1012, 'Resource/Attachments Catalog/Documents/Delete Attachment'),
    (1013, 'Resource/Attachments Catalog/Photos/View Attachment'),
    (1014, 'Resource/Attachments Catalog/Photos/Delete Attachment'),
    (1015, 'Resource/Attachments Catalog/Restricted/View Attachment'),
    (1016, 'Resource/Attachments Catalog/Plans/View Attachment');
INSERT INTO CORE.ROLERIGHT (ROLEKEY, ACCESSKEY)
    SELECT r.ROLEKEY, a.ACCESSKEY FROM CORE.ACCESSROLE r, CORE.ACCESSRIGHT a
    WHERE (r.ROLENAME = 'Clerk' AND a.ACCESSKEY IN (1010, 1011, 1012, 1013, 1016)) OR (r.ROLENAME = 'Administrator' AND a.ACCESSKEY BETWEEN 1010 AND 1016);

INSERT INTO CORE.ATTACHMENTSCATALOG (CATALOGID, DESCRIPTION, PROVIDER, URIPATH, THUMBNAILPATH) VALUES
    ('Documents', 'Letters and forms', 'Fileserver Provider', 'Attachments/Documents', 'Attachments/Documents/Thumbnails'),
    ('Photos', 'Site photographs', 'Fileserver Provider', 'Attachments/Photos', 'Attachments/Photos/Thumbnails'),
    ('Restricted', 'Files for administrators', 'Fileserver Provider', 'Attachments/Restricted', 'Attachments/Restricted/Thumbnails'),
    ('Plans', 'Plans filed in the document management system', 'Folder EDMS', NULL, NULL);

INSERT INTO CORE.ATTACHMENT (ATTACHMENTSCATALOGKEY, ATTACHMENTID, DESCRIPTION, THUMBFILE) VALUES
    (1, 'application.txt', 'The application form', '1_application.txt.thumb.png'),
    (2, 'garage.png', 'The garage from the street', '2_garage.png.thumb.png'),
    (3, 'objection.txt', 'A neighbour''s objection', '3_objection.txt.thumb.png'),
    (1, 'complaint.txt', 'The complaint', '4_complaint.txt.thumb.png');

INSERT INTO START.RECORDATTACHMENT (RECORDKEY, ATTACHMENTKEY) VALUES (3, 1), (3, 2), (3, 3), (2, 4);
