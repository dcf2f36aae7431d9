-- TALROMEX local database. DatabaseInitializer runs each statement (ended by a line ending in ';')
-- on every launch; an existing table is left as it is.

CREATE TABLE tbl_clients (
    ClientID    INTEGER PRIMARY KEY AUTOINCREMENT,
    Name        TEXT NOT NULL,
    Mobile      TEXT NOT NULL DEFAULT '',
    Email       TEXT NOT NULL DEFAULT '',
    Address     TEXT NOT NULL DEFAULT '',
    City        TEXT NOT NULL DEFAULT '',
    State       TEXT NOT NULL DEFAULT '',
    PinCode     TEXT NOT NULL DEFAULT '',
    PAN         TEXT NOT NULL DEFAULT '',
    GSTIN       TEXT NOT NULL DEFAULT '',
    Notes       TEXT NOT NULL DEFAULT '',
    CreatedDate TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE tbl_cases (
    CaseID           INTEGER PRIMARY KEY AUTOINCREMENT,
    ClientID         INTEGER NULL REFERENCES tbl_clients (ClientID) ON DELETE SET NULL,
    CnrNumber        TEXT NOT NULL DEFAULT '',
    CaseNumber       TEXT NOT NULL,
    CaseType         TEXT NOT NULL DEFAULT '',
    FilingNumber     TEXT NOT NULL DEFAULT '',
    FilingDate       TEXT NULL,
    RegistrationDate TEXT NULL,
    Court            TEXT NOT NULL DEFAULT '',
    Bench            TEXT NOT NULL DEFAULT '',
    Judge            TEXT NOT NULL DEFAULT '',
    Title            TEXT NOT NULL DEFAULT '',
    Petitioner       TEXT NOT NULL DEFAULT '',
    Respondent       TEXT NOT NULL DEFAULT '',
    AppearingFor     TEXT NOT NULL DEFAULT '',
    OpposingCounsel  TEXT NOT NULL DEFAULT '',
    ActsAndSections  TEXT NOT NULL DEFAULT '',
    Subject          TEXT NOT NULL DEFAULT '',
    Stage            TEXT NOT NULL DEFAULT '',
    Status           TEXT NOT NULL DEFAULT '',
    Priority         TEXT NOT NULL DEFAULT '',
    NextHearing      TEXT NULL,
    ClientName       TEXT NOT NULL DEFAULT '',
    ClientMobile     TEXT NOT NULL DEFAULT '',
    ClientEmail      TEXT NOT NULL DEFAULT '',
    Remarks          TEXT NOT NULL DEFAULT '',
    CreatedDate      TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE tbl_client_documents (
    DocumentID   INTEGER PRIMARY KEY AUTOINCREMENT,
    ClientID     INTEGER NOT NULL REFERENCES tbl_clients (ClientID) ON DELETE CASCADE,
    FileName     TEXT NOT NULL,
    StoredPath   TEXT NOT NULL,
    DocumentType TEXT NOT NULL DEFAULT '',
    Description  TEXT NOT NULL DEFAULT '',
    UploadedDate TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE tbl_client_fees (
    FeeID       INTEGER PRIMARY KEY AUTOINCREMENT,
    ClientID    INTEGER NOT NULL REFERENCES tbl_clients (ClientID) ON DELETE CASCADE,
    CaseID      INTEGER NULL,
    FeeType     TEXT NOT NULL DEFAULT '',
    Description TEXT NOT NULL DEFAULT '',
    Amount      REAL NOT NULL DEFAULT 0,
    PaidAmount  REAL NOT NULL DEFAULT 0,
    DueDate     TEXT NULL,
    Status      TEXT NOT NULL DEFAULT 'Pending',
    CreatedDate TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE tbl_invoices (
    InvoiceID    INTEGER PRIMARY KEY AUTOINCREMENT,
    InvoiceNo    TEXT NOT NULL,
    ClientName   TEXT NOT NULL DEFAULT '',
    LinkedCase   TEXT NOT NULL DEFAULT '',
    Description  TEXT NOT NULL DEFAULT '',
    InvoiceDate  TEXT NULL,
    DueDate      TEXT NULL,
    Amount       REAL NOT NULL DEFAULT 0,
    PaidAmount   REAL NOT NULL DEFAULT 0,
    Status       TEXT NOT NULL DEFAULT '',
    Notes        TEXT NOT NULL DEFAULT '',
    CreatedDate  TEXT NOT NULL DEFAULT (datetime('now')),
    ModifiedDate TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE tbl_tasks (
    TaskID        INTEGER PRIMARY KEY AUTOINCREMENT,
    Title         TEXT NOT NULL,
    Description   TEXT NOT NULL DEFAULT '',
    LinkedCase    TEXT NOT NULL DEFAULT '',
    AssignedTo    TEXT NOT NULL DEFAULT '',
    Priority      TEXT NOT NULL DEFAULT '',
    Status        TEXT NOT NULL DEFAULT '',
    DueDate       TEXT NULL,
    CompletedDate TEXT NULL,
    CreatedDate   TEXT NOT NULL DEFAULT (datetime('now')),
    ModifiedDate  TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE tbl_notices (
    NoticeID     INTEGER PRIMARY KEY AUTOINCREMENT,
    Subject      TEXT NOT NULL,
    NoticeType   TEXT NOT NULL DEFAULT '',
    Direction    TEXT NOT NULL DEFAULT '',
    PartyName    TEXT NOT NULL DEFAULT '',
    LinkedCase   TEXT NOT NULL DEFAULT '',
    ReferenceNo  TEXT NOT NULL DEFAULT '',
    IssueDate    TEXT NULL,
    DeadlineDate TEXT NULL,
    Status       TEXT NOT NULL DEFAULT '',
    Body         TEXT NOT NULL DEFAULT '',
    CreatedDate  TEXT NOT NULL DEFAULT (datetime('now')),
    ModifiedDate TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE tbl_drafts (
    DraftID      INTEGER PRIMARY KEY AUTOINCREMENT,
    Title        TEXT NOT NULL,
    Category     TEXT NOT NULL DEFAULT '',
    IsTemplate   INTEGER NOT NULL DEFAULT 0,
    LinkedCase   TEXT NOT NULL DEFAULT '',
    Body         TEXT NOT NULL DEFAULT '',
    CreatedDate  TEXT NOT NULL DEFAULT (datetime('now')),
    ModifiedDate TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE tbl_users (
    UserID             INTEGER PRIMARY KEY AUTOINCREMENT,
    Username           TEXT NOT NULL UNIQUE,
    PasswordHash       TEXT NOT NULL,
    PasswordSalt       TEXT NOT NULL,
    FullName           TEXT NULL,
    MustChangePassword INTEGER NOT NULL DEFAULT 0,
    IsActive           INTEGER NOT NULL DEFAULT 1,
    CreatedDate        TEXT NOT NULL DEFAULT (datetime('now')),
    LastLoginDate      TEXT NULL
);

CREATE TABLE tbl_exception_log (
    LogID      INTEGER PRIMARY KEY AUTOINCREMENT,
    Source     TEXT NOT NULL,
    Message    TEXT NOT NULL,
    StackTrace TEXT NULL,
    LoggedAt   TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE tbl_judgments (
    JudgmentID   INTEGER PRIMARY KEY AUTOINCREMENT,
    CourtType    TEXT NOT NULL,
    CaseNumber   TEXT NULL,
    CaseTitle    TEXT NOT NULL,
    JudgmentDate TEXT NULL,
    Judges       TEXT NULL,
    Summary      TEXT NULL,
    Citation     TEXT NULL
);
