-- Sample data for the SQL Server stand-in (stubs/sql_server.py), a SQLite script:
--   python3 stubs/sql_server.py --data /tmp/ds --load sample=stubs/sample.sql
CREATE TABLE types (id int, flag bit, created datetime, code uniqueidentifier, data varbinary(16), ver rowversion,
	price decimal(10, 2), ratio float, name nvarchar(50), big bigint, starts time, changed datetimeoffset);
INSERT INTO types VALUES (1, 1, '2024-01-02 13:05:00.250', '6f9619ff-8b86-d011-b42d-00c04fc964ff', x'0a0b', x'00000000000007d1',
	12.5, 0.25, 'O''Brien', 5000000000, '13:05:00.250', '2024-01-02 13:05:00.250+02:00');
INSERT INTO types VALUES (2, 0, '2024-01-03', NULL, NULL, x'00000000000007d2', NULL, 0.30000000000000004, 'a' || char(0) || 'b', NULL, NULL, NULL);
CREATE TABLE numbers (n int, label nvarchar(20));
WITH RECURSIVE s(n) AS (SELECT 1 UNION ALL SELECT n + 1 FROM s WHERE n < 600)
INSERT INTO numbers SELECT n, 'row ' || n FROM s;
CREATE TABLE empty (id int);
