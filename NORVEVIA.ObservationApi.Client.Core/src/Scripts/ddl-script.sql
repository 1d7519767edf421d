-- Schema of the main database, run by DbContext.ExecuteDBScript, which splits the text on
-- semicolons and runs each piece alone. Keep semicolons out of statements and comments.
-- Table names are the entity class names and columns their mapped properties. The keys are
-- declared here because DbContext reads them with PRAGMA table_info for Update and Delete.
-- Foreign keys that an id mapping after upload must follow are ON UPDATE CASCADE.

CREATE TABLE [ApplicationInfo] (
    [Name] TEXT NOT NULL PRIMARY KEY,
    [Value] TEXT
);

CREATE TABLE [User] (
    [UserId] TEXT NOT NULL PRIMARY KEY,
    [Username] TEXT,
    [Password] TEXT,
    [ETag] TEXT
);

CREATE TABLE [ProxyUser] (
    [ProxyUserId] TEXT NOT NULL PRIMARY KEY,
    [UserId] TEXT REFERENCES [User] ([UserId])
);

CREATE TABLE [ServiceInformation] (
    [ServiceId] TEXT PRIMARY KEY,
    [Version] TEXT,
    [MinimumComponentVersion] TEXT,
    [ExtraInfoValuesJsonData] TEXT,
    [AppSettingsJsonData] TEXT,
    [ETag] TEXT
);

-- Inserted by position as (new guid, ServiceId, feature key)
CREATE TABLE [SupportedFeature] (
    [SupportedFeatureId] TEXT NOT NULL PRIMARY KEY,
    [ServiceId] TEXT REFERENCES [ServiceInformation] ([ServiceId]),
    [Key] TEXT
);

CREATE TABLE [PropertyType] (
    [PropertyTypeId] TEXT NOT NULL PRIMARY KEY,
    [Name] TEXT,
    [ETag] TEXT
);

CREATE TABLE [CodeTable] (
    [CodeTableId] TEXT NOT NULL PRIMARY KEY,
    [Name] TEXT,
    [ETag] TEXT
);

CREATE TABLE [CodeTableValue] (
    [CodeTableValueId] TEXT NOT NULL PRIMARY KEY,
    [CodeTableId] TEXT REFERENCES [CodeTable] ([CodeTableId]),
    [Sequence] INTEGER,
    [DisplayValue] TEXT,
    [ETag] TEXT
);

CREATE TABLE [PropertySet] (
    [PropertySetId] TEXT NOT NULL PRIMARY KEY,
    [ETag] TEXT
);

CREATE TABLE [Property] (
    [PropertyId] TEXT NOT NULL PRIMARY KEY,
    [Name] TEXT,
    [PropertyTypeId] TEXT,
    [IsSingleValueProperty] INTEGER,
    [ETag] TEXT
);

CREATE TABLE [PropertySetProperty] (
    [PropertySetId] TEXT NOT NULL REFERENCES [PropertySet] ([PropertySetId]),
    [PropertyId] TEXT NOT NULL,
    [Sequence] INTEGER,
    [IsReadOnly] INTEGER,
    [PhotosAvailable] INTEGER,
    [ETag] TEXT,
    PRIMARY KEY ([PropertySetId], [PropertyId])
);

CREATE TABLE [IntegerConstraints] (
    [PropertyId] TEXT NOT NULL PRIMARY KEY REFERENCES [Property] ([PropertyId]),
    [MinValue] INTEGER,
    [MaxValue] INTEGER
);

CREATE TABLE [StringConstraints] (
    [PropertyId] TEXT NOT NULL PRIMARY KEY REFERENCES [Property] ([PropertyId]),
    [MaxLength] INTEGER,
    [RegEx] TEXT
);

CREATE TABLE [DecimalConstraints] (
    [PropertyId] TEXT NOT NULL PRIMARY KEY REFERENCES [Property] ([PropertyId]),
    [MinValue] REAL,
    [MaxValue] REAL,
    [Scale] INTEGER
);

CREATE TABLE [DatetimeConstraints] (
    [PropertyId] TEXT NOT NULL PRIMARY KEY REFERENCES [Property] ([PropertyId]),
    [Precision] INTEGER
);

CREATE TABLE [CodeTableValueConstraints] (
    [PropertyId] TEXT NOT NULL PRIMARY KEY REFERENCES [Property] ([PropertyId]),
    [CodeTableId] TEXT
);

CREATE TABLE [ObservationRound] (
    [ObservationRoundId] TEXT NOT NULL PRIMARY KEY,
    [StartDateTime] INTEGER,
    [EndDateTime] INTEGER,
    [IsSingleValuePropertyContainer] INTEGER,
    [ETag] TEXT
);

CREATE TABLE [Sheet] (
    [SheetId] TEXT NOT NULL PRIMARY KEY,
    [DisplayName] TEXT,
    [Description] TEXT,
    [PropertySetId] TEXT,
    [SubitemPropertySetId] TEXT,
    [UserId] TEXT,
    [ObservationRoundId] TEXT,
    [AllowAddSubitems] INTEGER,
    [SynchronisationState] INTEGER,
    [ETag] TEXT
);

CREATE TABLE [SheetRefinementSettings] (
    [SheetId] TEXT NOT NULL PRIMARY KEY,
    [SheetRefinementSettingsJson] TEXT
);

CREATE TABLE [Item] (
    [ItemId] TEXT NOT NULL PRIMARY KEY,
    [DisplayValue] TEXT,
    [Description] TEXT,
    [Barcode] TEXT,
    [ParentItemId] TEXT,
    [IsDefaultsPropertyValueContainer] INTEGER,
    [IsNewItem] INTEGER,
    [ETag] TEXT
);

-- Column order is used by the positional INSERT ... SELECT statements in DbContext
CREATE TABLE [SheetItem] (
    [SheetId] TEXT NOT NULL REFERENCES [Sheet] ([SheetId]),
    [ItemId] TEXT NOT NULL REFERENCES [Item] ([ItemId]) ON UPDATE CASCADE,
    [Sequence] INTEGER,
    [IsSubitem] INTEGER,
    [HasLocalChanges] INTEGER,
    [ETag] TEXT,
    PRIMARY KEY ([SheetId], [ItemId])
);

CREATE TABLE [ItemExtraInfo] (
    [ItemId] TEXT NOT NULL PRIMARY KEY REFERENCES [Item] ([ItemId]) ON UPDATE CASCADE,
    [ExtraInfoValuesJsonData] TEXT,
    [ETag] TEXT
);

CREATE TABLE [ItemError] (
    [ItemErrorId] TEXT NOT NULL PRIMARY KEY,
    [ItemId] TEXT,
    [ErrorCode] INTEGER,
    [Message] TEXT
);

-- The natural key (item, property, round) is unique: a downloaded value that collides with a
-- new local one fails with SQLITE_CONSTRAINT_UNIQUE and is then merged by DbContext
CREATE TABLE [PropertyValue] (
    [PropertyValueId] TEXT NOT NULL PRIMARY KEY,
    [ItemId] TEXT REFERENCES [Item] ([ItemId]) ON UPDATE CASCADE,
    [PropertyId] TEXT,
    [ObservationRoundId] TEXT,
    [UserId] TEXT,
    [ObservationDateTime] INTEGER,
    [ETag] TEXT,
    [IsNew] INTEGER,
    [IsChanged] INTEGER,
    [IsDeleted] INTEGER,
    [OriginalValueJson] TEXT,
    UNIQUE ([ItemId], [PropertyId], [ObservationRoundId])
);

CREATE TABLE [PropertyValueError] (
    [PropertyValueErrorId] TEXT NOT NULL PRIMARY KEY,
    [PropertyValueId] TEXT,
    [ErrorCode] INTEGER,
    [Message] TEXT
);

CREATE TABLE [IntegerValue] (
    [PropertyValueId] TEXT NOT NULL PRIMARY KEY REFERENCES [PropertyValue] ([PropertyValueId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [Integer] INTEGER
);

CREATE TABLE [StringValue] (
    [PropertyValueId] TEXT NOT NULL PRIMARY KEY REFERENCES [PropertyValue] ([PropertyValueId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [String] TEXT
);

CREATE TABLE [DecimalValue] (
    [PropertyValueId] TEXT NOT NULL PRIMARY KEY REFERENCES [PropertyValue] ([PropertyValueId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [Decimal] REAL
);

CREATE TABLE [BooleanValue] (
    [PropertyValueId] TEXT NOT NULL PRIMARY KEY REFERENCES [PropertyValue] ([PropertyValueId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [Boolean] INTEGER
);

CREATE TABLE [DatetimeValue] (
    [PropertyValueId] TEXT NOT NULL PRIMARY KEY REFERENCES [PropertyValue] ([PropertyValueId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [Datetime] INTEGER
);

CREATE TABLE [CodeTableValueValue] (
    [PropertyValueId] TEXT NOT NULL PRIMARY KEY REFERENCES [PropertyValue] ([PropertyValueId]) ON UPDATE CASCADE ON DELETE CASCADE,
    [CodeTableValueId] TEXT
);

CREATE TABLE [Photo] (
    [PhotoId] TEXT NOT NULL PRIMARY KEY,
    [DateTimeCreated] INTEGER,
    [UserId] TEXT,
    [FileName] TEXT,
    [ETag] TEXT
);

CREATE TABLE [ItemPropertyPhoto] (
    [ItemId] TEXT NOT NULL REFERENCES [Item] ([ItemId]) ON UPDATE CASCADE,
    [PropertyId] TEXT NOT NULL,
    [ObservationRoundId] TEXT,
    [PhotoId] TEXT NOT NULL,
    [ETag] TEXT,
    [PhotoNeedsToBeUploaded] INTEGER,
    PRIMARY KEY ([ItemId], [PropertyId], [ObservationRoundId], [PhotoId])
);

-- Work tables, filled and emptied inside one DbContext call
CREATE TABLE [SheetItemWithLocalChanges] (
    [SheetId] TEXT NOT NULL,
    [ItemId] TEXT NOT NULL,
    PRIMARY KEY ([SheetId], [ItemId])
);

CREATE TABLE [SheetItemTempTable] (
    [SheetId] TEXT,
    [ItemId] TEXT
);

CREATE TABLE [ProcessPropertyValueTempTable] (
    [UserId] TEXT,
    [PropertyValueId] TEXT
);

CREATE TABLE [ProcessItemPropertyPhotoTempTable] (
    [UserId] TEXT,
    [ItemId] TEXT,
    [PropertyId] TEXT,
    [ObservationRoundId] TEXT,
    [PhotoId] TEXT
);

-- A new database is at the current schema version (VersionInfo.DBVersion). VersionString and
-- IsRestoredDatabase are inserted by DbContextFactory after this script.
INSERT INTO [ApplicationInfo] ([Name], [Value]) VALUES ('DBVersionString', '3');
