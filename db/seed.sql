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

-- Asset types: the product's roadway and sign types need their licences; the agency's park types need none.
INSERT INTO ASSETMANAGEMENT.ASSETTYPE (ASSETTYPE, FAMILY, FULLDISPLAYNAME, APPLETMONIKER, DETAILMONIKER, LICENSE, SYSTEMTYPE) VALUES
    (1, 'Streets', 'Roadway', 'Welririx.AssetManagement.Roadway.RoadwayApplet', 'Welririx.AssetManagement.Roadway.Roadway', 'Roadway Management', true),
    (2, 'Streets', 'Street Sign', 'Welririx.AssetManagement.Streets.SignApplet', NULL, 'Streets', true),
    (101, 'Parks', 'Park Bench', 'Welririx.AssetManagement.AgencyDefinedAssetApplet', NULL, NULL, false),
    (102, 'Parks', 'Playground', 'Welririx.AssetManagement.AgencyDefinedAssetApplet', NULL, NULL, false);

INSERT INTO ASSETMANAGEMENT.ASSETTYPELIST (LISTID, NAME) VALUES ('AllAssets', 'All assets'), ('Furniture', 'Street and park furniture');
INSERT INTO ASSETMANAGEMENT.ASSETTYPELISTITEM (LISTID, ASSETTYPE) SELECT 'AllAssets', ASSETTYPE FROM ASSETMANAGEMENT.ASSETTYPE;
INSERT INTO ASSETMANAGEMENT.ASSETTYPELISTITEM (LISTID, ASSETTYPE) VALUES ('Furniture', 2), ('Furniture', 101);

INSERT INTO ASSETMANAGEMENT.ASSET (ASSETTYPE, ASSETID, DESCRIPTION) VALUES
    (1, 'RW-001', 'Main Street'),
    (101, 'PB-001', 'Bench by the pond');

-- Main Street is two miles long: mile markers 10 to 12, and kilometre posts 16.09 to 19.31 along it.
INSERT INTO ASSETMANAGEMENT.ROADWAY (ASSETKEY, ROADWAYNAME, ROADWAYLENGTHINFEET) VALUES (1, 'Main Street', 10560);

INSERT INTO ASSETMANAGEMENT.RWATTRIBUTE (ROADWAY, NAME, SCHEMATICICON, FEETFROMENTITY, FEETTOENTITY, FLOATFIELDVALUE, EFFECTIVEDATE, EXPIREDATETIME) VALUES
    (1, 'Speed limit', 'SpeedLimit', 0, 5280, 30, '2020-01-01', NULL),
    (1, 'School zone', 'NONE', 1000, 1500, NULL, NULL, NULL),
    (1, 'Old speed limit', 'SpeedLimit', 0, 10560, 35, '2000-01-01', '2019-12-31 23:59');

INSERT INTO ASSETMANAGEMENT.DISTMARKTYPE (NAME) VALUES ('Mile marker'), ('Kilometre post');
INSERT INTO ASSETMANAGEMENT.DISTANCEMARKER (DISTMARKTYPEKEY, NAME) VALUES (1, 'MM 10'), (1, 'MM 11'), (2, 'KP 16');
INSERT INTO ASSETMANAGEMENT.ATTACHEDDISTANCEMARKER (ROADWAY, DISTANCEMARKER, DISTANCEMARKERFROM, DISTANCEMARKERTO, FEETFROMENTITY, FEETTOENTITY) VALUES
    (1, 1, 10, 11, 0, 5280),
    (1, 2, 11, 12, 5280, 10560),
    (1, 3, 16.09, 19.31, 0, 10560);

INSERT INTO WORKMANAGEMENT.WORKORDER (DESCRIPTION, LINEARFROMFEET, LINEARTOFEET) VALUES ('Repave Main Street', 300, 600);

INSERT INTO RESOURCES.CONTACT (FULLNAME) VALUES ('Pat Contractor');

-- A week of the employees' schedules (E100 is the clerk, E200 the administrator) and a piece of unassigned work.
INSERT INTO RESOURCESMANAGER.SCHEDULEBLOCK (EMPLOYEEID, BEGINDATETIME, ENDDATETIME, SCHEDULESOURCE, DESCRIPTION, APPLETMONIKER, COMPLETED) VALUES
    ('E100', '2024-06-03 08:00', '2024-06-03 12:00', 1, 'Repave Main Street', 'Welririx.WorkManagement.WorkOrderApplet', false),
    ('E100', '2024-06-04 13:00', '2024-06-04 15:00', 2, 'Inspect the bench by the pond', 'Welririx.AssetManagement.InspectionApplet', false),
    ('E100', '2024-06-07 00:00', '2024-06-08 00:00', 4, 'Vacation', NULL, false),
    ('E200', '2024-06-05 10:00', '2024-06-05 11:00', 3, 'Meet the contractor', NULL, true),
    (NULL, '2024-06-06 09:00', '2024-06-06 10:00', 1, 'Fix the playground gate', 'Welririx.WorkManagement.WorkOrderApplet', false);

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

-- Attachments: three catalogs of files below the application (web/Attachments/<catalog>, thumbnails in its Thumbnails
-- folder, served under the start's /welririx) and one that the stand-in document management system "Folder EDMS"
-- keeps (its documents of record 3 lie in web/EDMS/Welririx.Start.Record/3).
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
    ('Documents', 'Letters and forms', 'Fileserver Provider', 'Attachments/Documents', 'welririx/Attachments/Documents/Thumbnails'),
    ('Photos', 'Site photographs', 'Fileserver Provider', 'Attachments/Photos', 'welririx/Attachments/Photos/Thumbnails'),
    ('Restricted', 'Files for administrators', 'Fileserver Provider', 'Attachments/Restricted', 'welririx/Attachments/Restricted/Thumbnails'),
    ('Plans', 'Plans filed in the document management system', 'Folder EDMS', NULL, NULL);

INSERT INTO CORE.ATTACHMENT (ATTACHMENTSCATALOGKEY, ATTACHMENTID, DESCRIPTION, THUMBFILE) VALUES
    (1, 'application.txt', 'The application form', '1_application.txt.thumb.png'),
    (2, 'garage.png', 'The garage from the street', '2_garage.png.thumb.png'),
    (3, 'objection.txt', 'A neighbour''s objection', '3_objection.txt.thumb.png'),
    (1, 'complaint.txt', 'The complaint', '4_complaint.txt.thumb.png');

INSERT INTO START.RECORDATTACHMENT (RECORDKEY, ATTACHMENTKEY) VALUES (3, 1), (3, 2), (3, 3), (2, 4);

-- A planning application type whose detail types: a site plan and a height survey (shown at start, in an empty and
-- an initial add-on state), an inspection (its add-on state is not initial), a neighbour notice (not shown at start)
-- and an old form (expired); an application of the type with a site plan (its extended data: a height limit and a
-- note) and a height survey (a note).
INSERT INTO PLANNING.APPLICATIONTYPE (NAME) VALUES ('Fence permit');
INSERT INTO PLANNING.PROCESSSTATE (CODE, ISINITIALPROCESSSTATE) VALUES ('NEW', true), ('REVIEW', false);
INSERT INTO PLANNING.APPLICATIONDETAILTYPE (APPLICATIONTYPE, NAME, CLASSNAME, ISSHOWNINSTARTAPPLICATION, ADDONPROCESSSTATE, EFFECTIVEDATE, EXPIREDATE) VALUES
    (1, 'Site plan', 'Agency.PlanningApplet.DetailExtras', true, NULL, '2020-01-01', NULL),
    (1, 'Height survey', 'Agency.PlanningApplet.DetailExtras', true, 1, NULL, NULL),
    (1, 'Inspection', NULL, true, 2, NULL, NULL),
    (1, 'Neighbour notice', NULL, false, NULL, NULL, NULL),
    (1, 'Old form', NULL, true, NULL, '2000-01-01', '2019-12-31');
INSERT INTO PLANNING.APPLICATION (APPLICATIONTYPE, NAME) VALUES (1, 'Fence at 12 Oak Street');
INSERT INTO PLANNING.APPLICATIONDETAIL (APPLICATIONKEY, APPLICATIONDETAILTYPE) VALUES (1, 1), (1, 2);

INSERT INTO METADATA.DBTABLE (MONIKER, COLLECTIONMONIKER, TABLENAME, KEYCOLUMN, PARENTCOLUMN) VALUES
    ('Agency.Planning.ApplicationDetailExtra', 'Agency.Planning.ApplicationDetailExtraCollection', 'planning.applicationdetailextra', 'applicationdetailextrakey', NULL);
INSERT INTO PLANNING.APPLICATIONDETAILEXTRA (APPLICATIONDETAILKEY, HEIGHTLIMIT, NOTE) VALUES (1, 6, 'Rear fence only'), (2, NULL, 'Surveyed by the owner');
