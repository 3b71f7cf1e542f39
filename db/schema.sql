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
