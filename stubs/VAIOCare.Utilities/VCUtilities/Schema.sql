-- Schema of the software database (SQLite). Run by SoftwareInformationFactory.CreateDatabase; safe to run again.
-- Booleans are stored as INTEGER 0/1.

-- One row per release. Column names match the SoftwareInformation properties.
CREATE TABLE IF NOT EXISTS SoftwareInformation (
    ReleaseID                     TEXT NOT NULL PRIMARY KEY,
    SMID                          TEXT NOT NULL DEFAULT '',
    OriginalReleaseID             TEXT NOT NULL DEFAULT '',
    ReleaseType                   TEXT NOT NULL DEFAULT '',
    Type                          TEXT NOT NULL DEFAULT '',
    Vendor                        TEXT NOT NULL DEFAULT '',
    PartType                      TEXT NOT NULL DEFAULT '',
    ModuleType                    TEXT NOT NULL DEFAULT '',
    Icon                          TEXT NOT NULL DEFAULT '',
    InstalledSize                 TEXT NOT NULL DEFAULT '',
    InstallOn                     TEXT NOT NULL DEFAULT '',
    UninstallRebootShutdown       TEXT NOT NULL DEFAULT '',
    CommandLineArguments          TEXT NOT NULL DEFAULT '',
    Version                       TEXT NOT NULL DEFAULT '',
    OriginalVersion               TEXT NOT NULL DEFAULT '',
    VersionCheckAfterInstallation TEXT NOT NULL DEFAULT '',
    CustomerLabel                 TEXT NOT NULL DEFAULT '',
    UninstallAppCommand           TEXT NOT NULL DEFAULT '',
    PathToApplication             TEXT NOT NULL DEFAULT '',
    VerificationPath              TEXT NOT NULL DEFAULT '',
    GUIDx86                       TEXT NOT NULL DEFAULT '',
    GUIDx64                       TEXT NOT NULL DEFAULT '',
    Uninstallable                 INTEGER NOT NULL DEFAULT 0,
    Reboot                        INTEGER NOT NULL DEFAULT 0,
    Recoverable                   INTEGER NOT NULL DEFAULT 0,
    HasUpdate                     INTEGER NOT NULL DEFAULT 0,
    HideForManageList             INTEGER NOT NULL DEFAULT 0,
    UpdateFlag                    INTEGER NOT NULL DEFAULT 0,
    READFlag                      INTEGER NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS SoftwareInformation_SMID ON SoftwareInformation (SMID);

-- Localized name and summary of a release.
CREATE TABLE IF NOT EXISTS SoftwareNameSummary (
    SMID      TEXT NOT NULL DEFAULT '',
    ReleaseId TEXT NOT NULL DEFAULT '',
    Language  TEXT NOT NULL DEFAULT '',
    Name      TEXT NOT NULL DEFAULT '',
    Summary   TEXT NOT NULL DEFAULT '',
    UNIQUE (ReleaseId, Language)
);

-- Categories of a piece of software (several rows per SMID).
CREATE TABLE IF NOT EXISTS SoftwareCategory (
    SMID           TEXT NOT NULL DEFAULT '',
    CategoryID     TEXT NOT NULL DEFAULT '',
    MainCategoryID TEXT NOT NULL DEFAULT '',
    CategoryName   TEXT NOT NULL DEFAULT ''
);
CREATE INDEX IF NOT EXISTS SoftwareCategory_SMID ON SoftwareCategory (SMID);

-- SMDF files kept for a pending update of a piece of software.
CREATE TABLE IF NOT EXISTS SMDFUpdateRecorder (
    SMID        TEXT NOT NULL PRIMARY KEY,
    FilePath    TEXT NOT NULL DEFAULT '',
    IconPath    TEXT NOT NULL DEFAULT '',
    ReleaseType TEXT NOT NULL DEFAULT ''
);

-- Learning material of a piece of software, per language.
CREATE TABLE IF NOT EXISTS SoftwareLearnFile (
    SMID           TEXT NOT NULL DEFAULT '',
    Operation      TEXT NOT NULL DEFAULT '',
    Language       TEXT NOT NULL DEFAULT '',
    PathLearnXML   TEXT NOT NULL DEFAULT '',
    PathContent    TEXT NOT NULL DEFAULT '',
    PathBackground TEXT NOT NULL DEFAULT '',
    PathMovie      TEXT NOT NULL DEFAULT '',
    UNIQUE (SMID, Language)
);
