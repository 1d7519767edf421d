-- Upgrade to database version 3. The schema needs no change, only the version is recorded.
-- INSERT OR REPLACE also covers a database without a DBVersionString row.
INSERT OR REPLACE INTO [ApplicationInfo] ([Name], [Value]) VALUES ('DBVersionString', '3');
