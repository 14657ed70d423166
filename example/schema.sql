-- The example database, in PostgreSQL: the Vendor table, and its stored procedures and functions as
-- PostgreSQL functions under the names a SQL Server back end gives them. Loaded by stubs/start.sh; safe to load twice.
-- A procedure's output parameter is the same-named column of its first row (see stubs/SqlServer).
CREATE TABLE IF NOT EXISTS "Vendor" (
    "Id" serial PRIMARY KEY,
    "Name" text,
    "Emailid" text,
    "Password" text
);

-- usp_InsertVendor @Name, @Emailid, @Password, @Id output
CREATE OR REPLACE FUNCTION usp_InsertVendor(Name text, Emailid text, Password text)
RETURNS TABLE ("Id" int) LANGUAGE sql AS $$
    INSERT INTO "Vendor" ("Name", "Emailid", "Password") VALUES (Name, Emailid, Password) RETURNING "Id";
$$;

CREATE OR REPLACE FUNCTION usp_GetVendors()
RETURNS TABLE ("Id" int, "Name" text, "Emailid" text, "Password" text) LANGUAGE sql AS $$
    SELECT "Id", "Name", "Emailid", "Password" FROM "Vendor" ORDER BY "Id";
$$;

CREATE OR REPLACE FUNCTION usp_GetVendorCount()
RETURNS int LANGUAGE sql AS $$
    SELECT count(*)::int FROM "Vendor";
$$;

-- usp_GetVendorsWithTotal @Total output
CREATE OR REPLACE FUNCTION usp_GetVendorsWithTotal()
RETURNS TABLE ("Id" int, "Name" text, "Emailid" text, "Password" text, "Total" int) LANGUAGE sql AS $$
    SELECT "Id", "Name", "Emailid", "Password", (count(*) OVER ())::int FROM "Vendor" ORDER BY "Id";
$$;

-- table-valued function: Select * from fn_GetVendors()
CREATE OR REPLACE FUNCTION fn_GetVendors()
RETURNS TABLE ("Id" int, "Name" text, "Emailid" text, "Password" text) LANGUAGE sql AS $$
    SELECT * FROM usp_GetVendors();
$$;

-- scalar function: Select fn_GetVendorCount()
CREATE OR REPLACE FUNCTION fn_GetVendorCount()
RETURNS int LANGUAGE sql AS $$
    SELECT usp_GetVendorCount();
$$;
