-- The target database's tables. Each change log also gets its own change and content tables when
-- it is created (ISqlTimelineDatabaseProvider.CreateTimelineTablesAsync).

-- Documents as JSON (Data), by name and key; GroupKey is the partition.
CREATE TABLE Document (
    Name TEXT NOT NULL,
    Key INTEGER NOT NULL,
    GroupKey TEXT,
    Timestamp TEXT NOT NULL,
    StorageTimeUtc TEXT NOT NULL,
    QueryValues TEXT NOT NULL,
    Data TEXT NOT NULL,
    PRIMARY KEY (Name, Key)
);

-- Named counters: the documents' keys and the change logs' sequences.
CREATE TABLE MTSequence (
    Name TEXT NOT NULL PRIMARY KEY,
    Value INTEGER NOT NULL
);

CREATE TABLE StreamChangeLog (
    Name TEXT NOT NULL PRIMARY KEY,
    Sequence INTEGER NOT NULL
);
