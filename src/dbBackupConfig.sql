-- Backup configuration, read by the service from the system database RMSSYS (else HL7SYS).
create table "dbBackupConfig"
(
    id serial primary key,
    AutoBackup boolean not null default false,
    BackupTime varchar(8) not null,
    BackupPath varchar(260) not null,
    NetworkStorage boolean not null default false,
    NetworkRootPath varchar(260) not null default '',
    NetworkSubPath varchar(260) not null default '',
    NetworkUserName varchar(64) not null default '',
    NetworkPwd varchar(64) not null default '',
    DeleteFileWeeks int not null default 4
);
