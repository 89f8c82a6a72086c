-- Fingerprint database schema (SQLite).
CREATE TABLE IF NOT EXISTS PageType (
    pt_PageTypeID INTEGER PRIMARY KEY AUTOINCREMENT,
    pt_PageType   TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS Host (
    hs_HostID  INTEGER PRIMARY KEY AUTOINCREMENT,
    hs_RefName TEXT,
    hs_RefID   TEXT UNIQUE
);

CREATE TABLE IF NOT EXISTS Template (
    tp_TemplateID INTEGER PRIMARY KEY AUTOINCREMENT,
    tp_ImagePath  TEXT,
    tp_CCOPath    TEXT,
    tp_HostID     INTEGER,
    tp_PageType   INTEGER,
    tp_Status     TEXT,
    tp_DateAdded  TEXT,
    tp_HitCount   INTEGER DEFAULT 0,
    tp_LastHit    TEXT
);
