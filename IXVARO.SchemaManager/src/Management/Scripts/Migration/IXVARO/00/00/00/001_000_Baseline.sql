-- Baseline of the management schema: the create scripts hold this version's tables, so a new
-- database only journals this script. The schema manager reads the latest known version from the
-- migration scripts, so at least one must exist for a created database to report UpToDate.
SELECT 1;
