-- The tables that the core and the given SQL use. Names are unquoted, so PostgreSQL keeps them in lower case
-- and the SQL of the code (Core.PRESENTATION, METADATA.DBCOLUMN, ...) finds them in any case.
CREATE SCHEMA metadata;
CREATE SCHEMA core;
CREATE SCHEMA start;

-- The table behind each component moniker: a component is a row (KEYCOLUMN is its key); the collection moniker
-- names the rows under a parent key (PARENTCOLUMN, a foreign key to the parent's table).
CREATE TABLE METADATA.DBTABLE (
    MONIKER           varchar(200) PRIMARY KEY,
    COLLECTIONMONIKER varchar(200) UNIQUE,
    TABLENAME         varchar(100) NOT NULL,
    KEYCOLUMN         varchar(60)  NOT NULL,
    PARENTCOLUMN      varchar(60)
);

-- Column descriptions that the agency user-control generator reads.
CREATE TABLE METADATA.DBCOLUMN (
    COLUMNKEY     serial PRIMARY KEY,
    TABLENAME     varchar(100) NOT NULL,
    NAME          varchar(60)  NOT NULL,
    DISPLAYTITLE  varchar(100),
    COLUMNDESC    varchar(200),
    COMMONID      varchar(60),
    REQUIREDFLAG  char(1) DEFAULT 'N',
    DISPLAYDESC   varchar(200),
    SQLTYPE       varchar(30),
    LENGTH        integer,
    DATAPRECISION integer,
    DATASCALE     integer
);

-- Users, their roles and the rights granted to roles (by number; a right may also have a name).
CREATE TABLE CORE.USERS (
    USERKEY     serial PRIMARY KEY,
    USERNAME    varchar(60) NOT NULL UNIQUE,
    NTUSERNAME  varchar(100) UNIQUE,
    EMPLOYEEID  varchar(30),
    FULLNAME    varchar(100),
    PREFERENCES text,
    LASTLOGIN   timestamp
);

CREATE TABLE CORE.ACCESSROLE (
    ROLEKEY  serial PRIMARY KEY,
    ROLENAME varchar(60) NOT NULL UNIQUE
);

CREATE TABLE CORE.USERROLE (
    USERKEY integer NOT NULL REFERENCES CORE.USERS,
    ROLEKEY integer NOT NULL REFERENCES CORE.ACCESSROLE,
    PRIMARY KEY (USERKEY, ROLEKEY)
);

CREATE TABLE CORE.ACCESSRIGHT (
    ACCESSKEY integer PRIMARY KEY,
    NAME      varchar(200) UNIQUE
);

CREATE TABLE CORE.ROLERIGHT (
    ROLEKEY   integer NOT NULL REFERENCES CORE.ACCESSROLE,
    ACCESSKEY integer NOT NULL REFERENCES CORE.ACCESSRIGHT,
    PRIMARY KEY (ROLEKEY, ACCESSKEY)
);

-- Each user's control preferences (grids, tabs) per applet, as XML.
CREATE TABLE CORE.PRESENTATION (
    APPLET  varchar(200) NOT NULL,
    USERKEY integer NOT NULL REFERENCES CORE.USERS,
    DATA    text,
    PRIMARY KEY (APPLET, USERKEY)
);

-- Values kept for a session in the database (serialized).
CREATE TABLE CORE.SESSIONDATA (
    SESSIONDATAKEY serial PRIMARY KEY,
    SESSIONID      varchar(100) NOT NULL,
    APPLETID       varchar(100),
    DATAKEY        varchar(200),
    DATAVALUE      bytea
);
CREATE INDEX SESSIONDATA_SESSION ON CORE.SESSIONDATA (SESSIONID, APPLETID, DATAKEY);

-- Code tables and the rights that adding, editing and deleting their codes need.
CREATE TABLE CORE.CODEDEFINITION (
    TABLENAME    varchar(100) PRIMARY KEY,
    ADDACCESS    integer NOT NULL,
    EDITACCESS   integer NOT NULL,
    DELETEACCESS integer NOT NULL
);

-- The start's business records: a record of a type, with notes under it.
CREATE TABLE START.RECORDTYPE (
    RECORDTYPEKEY serial PRIMARY KEY,
    NAME          varchar(60) NOT NULL,
    EFFECTIVEDATE date,
    EXPIREDATE    date
);

CREATE TABLE START.RECORD (
    RECORDKEY            serial PRIMARY KEY,
    NAME                 varchar(100) NOT NULL,
    STATUS               varchar(20),
    DESCRIPTION          varchar(400),
    RECORDTYPE           integer REFERENCES START.RECORDTYPE,
    AMOUNT               numeric(12,2),
    OPENDATE             date,
    XCOORD               double precision,
    YCOORD               double precision,
    LASTMODIFIEDDATETIME timestamp DEFAULT now()
);

CREATE TABLE START.RECORDNOTE (
    RECORDNOTEKEY serial PRIMARY KEY,
    RECORDKEY     integer NOT NULL REFERENCES START.RECORD ON DELETE CASCADE,
    NOTE          varchar(400),
    DISPLAYORDER  integer
);

INSERT INTO METADATA.DBTABLE (MONIKER, COLLECTIONMONIKER, TABLENAME, KEYCOLUMN, PARENTCOLUMN) VALUES
    ('Welririx.Core.AccessControl.AccessUser', 'Welririx.Core.AccessControl.AccessUserCollection', 'core.users', 'userkey', NULL),
    ('Welririx.Core.AccessControl.AccessRole', 'Welririx.Core.AccessControl.AccessRoleCollection', 'core.accessrole', 'rolekey', NULL),
    ('Welririx.Core.SessionData', 'Welririx.Core.SessionDataCollection', 'core.sessiondata', 'sessiondatakey', NULL),
    ('Welririx.Start.RecordType', 'Welririx.Start.RecordTypeCollection', 'start.recordtype', 'recordtypekey', NULL),
    ('Welririx.Start.Record', 'Welririx.Start.RecordCollection', 'start.record', 'recordkey', NULL),
    ('Welririx.Start.RecordNote', 'Welririx.Start.RecordNoteCollection', 'start.recordnote', 'recordnotekey', 'recordkey');

INSERT INTO CORE.CODEDEFINITION (TABLENAME, ADDACCESS, EDITACCESS, DELETEACCESS) VALUES ('start.recordtype', 1099, 1099, 1099);

-- Business records of other modules that the controls read: asset types and their lists, assets, roadways with
-- their attributes and distance markers, work orders, contacts, and the blocks of resources' schedules.
CREATE SCHEMA assetmanagement;
CREATE SCHEMA workmanagement;
CREATE SCHEMA resources;
CREATE SCHEMA resourcesmanager;

-- LICENSE names the licence a type needs (none for a type the agency configured: SYSTEMTYPE false);
-- DETAILMONIKER the component of the assets' own rows.
CREATE TABLE ASSETMANAGEMENT.ASSETTYPE (
    ASSETTYPE       integer PRIMARY KEY,
    FAMILY          varchar(60),
    FULLDISPLAYNAME varchar(100) NOT NULL,
    APPLETMONIKER   varchar(200),
    DETAILMONIKER   varchar(200),
    LICENSE         varchar(100),
    SYSTEMTYPE      boolean NOT NULL DEFAULT true
);

CREATE TABLE ASSETMANAGEMENT.ASSETTYPELIST (
    LISTID varchar(60) PRIMARY KEY,
    NAME   varchar(100)
);

CREATE TABLE ASSETMANAGEMENT.ASSETTYPELISTITEM (
    ASSETTYPELISTITEMKEY serial PRIMARY KEY,
    LISTID               varchar(60) NOT NULL REFERENCES ASSETMANAGEMENT.ASSETTYPELIST,
    ASSETTYPE            integer NOT NULL REFERENCES ASSETMANAGEMENT.ASSETTYPE
);

CREATE TABLE ASSETMANAGEMENT.ASSET (
    ASSETKEY    serial PRIMARY KEY,
    ASSETTYPE   integer NOT NULL REFERENCES ASSETMANAGEMENT.ASSETTYPE,
    ASSETID     varchar(60),
    DESCRIPTION varchar(200)
);

CREATE TABLE ASSETMANAGEMENT.ROADWAY (
    ASSETKEY            integer PRIMARY KEY REFERENCES ASSETMANAGEMENT.ASSET,
    ROADWAYNAME         varchar(100),
    ROADWAYLENGTHINFEET double precision
);

CREATE TABLE ASSETMANAGEMENT.RWATTRIBUTE (
    ROADWAYATTRIBUTEKEY serial PRIMARY KEY,
    ROADWAY             integer NOT NULL REFERENCES ASSETMANAGEMENT.ROADWAY,
    NAME                varchar(100),
    SCHEMATICICON       varchar(60),
    FEETFROMENTITY      double precision,
    FEETTOENTITY        double precision,
    CHARACTERFIELDVALUE varchar(100),
    DATEFIELDVALUE      timestamp,
    FLOATFIELDVALUE     double precision,
    EFFECTIVEDATE       date,
    EXPIREDATETIME      timestamp
);

CREATE TABLE ASSETMANAGEMENT.DISTMARKTYPE (
    DISTMARKTYPEKEY serial PRIMARY KEY,
    NAME            varchar(60)
);

CREATE TABLE ASSETMANAGEMENT.DISTANCEMARKER (
    DISTANCEMARKERKEY serial PRIMARY KEY,
    DISTMARKTYPEKEY   integer NOT NULL REFERENCES ASSETMANAGEMENT.DISTMARKTYPE,
    NAME              varchar(60)
);

-- A range of a distance marker on a roadway: marker values from/to against feet from the roadway's start.
CREATE TABLE ASSETMANAGEMENT.ATTACHEDDISTANCEMARKER (
    ATTACHEDDISTANCEMARKERKEY serial PRIMARY KEY,
    ROADWAY                   integer NOT NULL REFERENCES ASSETMANAGEMENT.ROADWAY,
    DISTANCEMARKER            integer NOT NULL REFERENCES ASSETMANAGEMENT.DISTANCEMARKER,
    DISTANCEMARKERFROM        double precision NOT NULL,
    DISTANCEMARKERTO          double precision NOT NULL,
    FEETFROMENTITY            double precision NOT NULL,
    FEETTOENTITY              double precision NOT NULL
);

CREATE TABLE WORKMANAGEMENT.WORKORDER (
    WORKORDERNUMBER serial PRIMARY KEY,
    DESCRIPTION     varchar(200),
    LINEARFROMFEET  double precision,
    LINEARTOFEET    double precision
);

CREATE TABLE RESOURCES.CONTACT (
    CONTACTKEY serial PRIMARY KEY,
    FULLNAME   varchar(100)
);

-- A block of an employee's schedule (no employee: unassigned work); SCHEDULESOURCE is a ScheduleSource value.
CREATE TABLE RESOURCESMANAGER.SCHEDULEBLOCK (
    SCHEDULEBLOCKKEY serial PRIMARY KEY,
    EMPLOYEEID       varchar(30),
    BEGINDATETIME    timestamp NOT NULL,
    ENDDATETIME      timestamp NOT NULL,
    SCHEDULESOURCE   integer NOT NULL,
    DESCRIPTION      varchar(200),
    APPLETMONIKER    varchar(200),
    COMPLETED        boolean NOT NULL DEFAULT false
);

INSERT INTO METADATA.DBTABLE (MONIKER, COLLECTIONMONIKER, TABLENAME, KEYCOLUMN, PARENTCOLUMN) VALUES
    ('Welririx.AssetManagement.AssetTypeDefinition', 'Welririx.AssetManagement.AssetTypeDefinitionCollection', 'assetmanagement.assettype', 'assettype', NULL),
    ('Welririx.AssetManagement.AssetTypeList', 'Welririx.AssetManagement.AssetTypeListCollection', 'assetmanagement.assettypelist', 'listid', NULL),
    ('Welririx.AssetManagement.AssetTypeListItem', 'Welririx.AssetManagement.AssetTypeListItemCollection', 'assetmanagement.assettypelistitem', 'assettypelistitemkey', 'listid'),
    ('Welririx.AssetManagement.Asset', 'Welririx.AssetManagement.AssetCollection', 'assetmanagement.asset', 'assetkey', NULL),
    ('Welririx.AssetManagement.Roadway.Roadway', 'Welririx.AssetManagement.Roadway.RoadwayCollection', 'assetmanagement.roadway', 'assetkey', NULL),
    ('Welririx.AssetManagement.Roadway.RWAttribute', 'Welririx.AssetManagement.Roadway.RWAttributeCollection', 'assetmanagement.rwattribute', 'roadwayattributekey', 'roadway'),
    ('Welririx.AssetManagement.Roadway.DistMarkType', 'Welririx.AssetManagement.Roadway.DistMarkTypeCollection', 'assetmanagement.distmarktype', 'distmarktypekey', NULL),
    ('Welririx.AssetManagement.Roadway.DistanceMarker', 'Welririx.AssetManagement.Roadway.DistanceMarkerCollection', 'assetmanagement.distancemarker', 'distancemarkerkey', NULL),
    ('Welririx.AssetManagement.Roadway.AttachedDistanceMarker', 'Welririx.AssetManagement.Roadway.AttachedDistanceMarkerCollection', 'assetmanagement.attacheddistancemarker', 'attacheddistancemarkerkey', 'roadway'),
    ('Welririx.WorkManagement.WorkOrder', 'Welririx.WorkManagement.WorkOrderCollection', 'workmanagement.workorder', 'workordernumber', NULL),
    ('Welririx.Resources.Contact', 'Welririx.Resources.ContactCollection', 'resources.contact', 'contactkey', NULL),
    ('Welririx.ResourcesManager.Scheduling.ScheduleBlock', 'Welririx.ResourcesManager.Scheduling.ScheduleBlockCollection', 'resourcesmanager.scheduleblock', 'scheduleblockkey', NULL);

-- Agency extensions, detail pages and agency events.
-- The agency event handlers: a public method (METHODNAME) of a class (CLASSNAME, its full name), run for an event
-- of a moniker or by its key (formulas); keys of 1 or less mean "no formula", so they start at 2.
CREATE TABLE CORE.AGENCYEVENT (
    HANDLERKEY integer GENERATED BY DEFAULT AS IDENTITY (START WITH 2) PRIMARY KEY,
    MONIKER    varchar(200),
    EVENTNAME  varchar(60),
    CLASSNAME  varchar(200) NOT NULL,
    METHODNAME varchar(100) NOT NULL
);

-- The agency's own columns of a record: the agency component Agency.Start.RecordExtra, linked to a record by its key.
CREATE TABLE START.RECORDEXTRA (
    RECORDEXTRAKEY serial PRIMARY KEY,
    RECORDKEY      integer NOT NULL UNIQUE REFERENCES START.RECORD ON DELETE CASCADE,
    INSPECTOR      varchar(60),
    PRIORITY       integer
);

-- The detail pages of a record: the extension class each shows, in display order, while effective and while its
-- display formula (an agency event) allows.
CREATE TABLE START.RECORDDETAILPAGE (
    RECORDDETAILPAGEKEY serial PRIMARY KEY,
    CLASSNAME           varchar(200),
    TITLE               varchar(100),
    DISPLAYORDER        integer,
    DISPLAYFORMULA      integer REFERENCES CORE.AGENCYEVENT,
    EFFECTIVEDATE       date,
    EXPIREDATE          date
);

-- Attachments: catalogs (where the files of a kind are kept, or the document management system that keeps them),
-- the attached files, and the links of the start's records to them (one link table per business object).
CREATE TABLE CORE.ATTACHMENTSCATALOG (
    ATTACHMENTSCATALOGKEY serial PRIMARY KEY,
    CATALOGID             varchar(60)  NOT NULL UNIQUE,
    DESCRIPTION           varchar(200),
    PROVIDER              varchar(60)  NOT NULL DEFAULT 'Fileserver Provider',
    URIPATH               varchar(400),
    THUMBNAILPATH         varchar(400)
);

CREATE TABLE CORE.ATTACHMENT (
    ATTACHMENTKEY         serial PRIMARY KEY,
    ATTACHMENTSCATALOGKEY integer NOT NULL REFERENCES CORE.ATTACHMENTSCATALOG,
    ATTACHMENTID          varchar(260) NOT NULL,
    DESCRIPTION           varchar(400),
    THUMBFILE             varchar(300),
    EDMSFILENAME          varchar(400)
);

CREATE TABLE START.RECORDATTACHMENT (
    RECORDKEY     integer NOT NULL REFERENCES START.RECORD ON DELETE CASCADE,
    ATTACHMENTKEY integer NOT NULL REFERENCES CORE.ATTACHMENT,
    PRIMARY KEY (RECORDKEY, ATTACHMENTKEY)
);

INSERT INTO METADATA.DBTABLE (MONIKER, COLLECTIONMONIKER, TABLENAME, KEYCOLUMN, PARENTCOLUMN) VALUES
    ('Welririx.Core.Attachments.AttachmentsCatalog', 'Welririx.Core.Attachments.AttachmentsCatalogCollection', 'core.attachmentscatalog', 'attachmentscatalogkey', NULL),
    ('Welririx.Core.Attachments.Attachment', NULL, 'core.attachment', 'attachmentkey', NULL),
    ('Welririx.Start.RecordAttachmentLink', 'Welririx.Start.RecordAttachments', 'start.recordattachment', 'recordkey', 'recordkey');

-- Planning applications (a community development module): their types; the detail types of a type, which a new
-- application starts with when shown at its start, effective, in an initial or empty add-on process state and allowed
-- by their condition formula (an agency event), their page extension named by CLASSNAME; the applications and their
-- details; and the agency's own columns of a detail (the agency component Agency.Planning.ApplicationDetailExtra).
CREATE SCHEMA planning;

CREATE TABLE PLANNING.APPLICATIONTYPE (
    APPLICATIONTYPEKEY serial PRIMARY KEY,
    NAME               varchar(100)
);

CREATE TABLE PLANNING.PROCESSSTATE (
    PROCESSSTATEKEY       serial PRIMARY KEY,
    CODE                  varchar(20) NOT NULL,
    ISINITIALPROCESSSTATE boolean NOT NULL DEFAULT false
);

CREATE TABLE PLANNING.APPLICATIONDETAILTYPE (
    APPLICATIONDETAILTYPEKEY  serial PRIMARY KEY,
    APPLICATIONTYPE           integer NOT NULL REFERENCES PLANNING.APPLICATIONTYPE,
    NAME                      varchar(100),
    CLASSNAME                 varchar(200),
    ISSHOWNINSTARTAPPLICATION boolean NOT NULL DEFAULT false,
    ADDONPROCESSSTATE         integer REFERENCES PLANNING.PROCESSSTATE,
    ADDONCONDITIONFORMULA     integer REFERENCES CORE.AGENCYEVENT,
    EFFECTIVEDATE             date,
    EXPIREDATE                date
);

CREATE TABLE PLANNING.APPLICATION (
    APPLICATIONKEY  serial PRIMARY KEY,
    APPLICATIONTYPE integer NOT NULL REFERENCES PLANNING.APPLICATIONTYPE,
    NAME            varchar(100)
);

CREATE TABLE PLANNING.APPLICATIONDETAIL (
    APPLICATIONDETAILKEY  serial PRIMARY KEY,
    APPLICATIONKEY        integer NOT NULL REFERENCES PLANNING.APPLICATION ON DELETE CASCADE,
    APPLICATIONDETAILTYPE integer NOT NULL REFERENCES PLANNING.APPLICATIONDETAILTYPE
);

CREATE TABLE PLANNING.APPLICATIONDETAILEXTRA (
    APPLICATIONDETAILEXTRAKEY serial PRIMARY KEY,
    APPLICATIONDETAILKEY      integer NOT NULL UNIQUE REFERENCES PLANNING.APPLICATIONDETAIL ON DELETE CASCADE,
    HEIGHTLIMIT               integer,
    NOTE                      varchar(200)
);

INSERT INTO METADATA.DBTABLE (MONIKER, COLLECTIONMONIKER, TABLENAME, KEYCOLUMN, PARENTCOLUMN) VALUES
    ('Welririx.CDR.Planning.ApplicationType', 'Welririx.CDR.Planning.ApplicationTypeCollection', 'planning.applicationtype', 'applicationtypekey', NULL),
    ('Welririx.CDR.Planning.ProcessState', 'Welririx.CDR.Planning.ProcessStateCollection', 'planning.processstate', 'processstatekey', NULL),
    ('Welririx.CDR.Planning.ApplicationDetailType', 'Welririx.CDR.Planning.ApplicationDetailTypeCollection', 'planning.applicationdetailtype', 'applicationdetailtypekey', NULL),
    ('Welririx.CDR.Planning.Application', 'Welririx.CDR.Planning.ApplicationCollection', 'planning.application', 'applicationkey', NULL),
    ('Welririx.CDR.Planning.ApplicationDetail', 'Welririx.CDR.Planning.ApplicationDetailCollection', 'planning.applicationdetail', 'applicationdetailkey', 'applicationkey');
