-- Stand-in for the Kaseya host's database objects that the module's SQL names (the host keeps them in SQL Server;
-- PostgreSQL stands in here), with one signed-in admin and a few agents. Run before src/solveren.sql.
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS tree;

-- SQL Server's bit column takes an integer: let an integer be assigned to a boolean column here too.
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;

-- The signed-in admin's session: scope, partition, machine and group filters, view and the page of rows shown.
CREATE TABLE dbo.appSession (
    appSessionId int PRIMARY KEY,
    adminId int NOT NULL,
    adminScope numeric(26,0) NOT NULL,
    partitionId numeric(26,0) NOT NULL DEFAULT 1,
    machineFilter varchar(100) NOT NULL DEFAULT '',
    groupFilter varchar(100) NOT NULL DEFAULT '',
    viewId int NOT NULL DEFAULT 0,
    startRow int NOT NULL DEFAULT 1,
    rowPerPage int NOT NULL DEFAULT 30
);
INSERT INTO dbo.appSession (appSessionId, adminId, adminScope) VALUES (1, 1, 2);

-- The agents (a view in the host, a table here); online: 0 offline, 1 online, 2 not responding, 198 suspended.
CREATE TABLE dbo.vAgentLabel (
    agentGuid numeric(26,0) PRIMARY KEY,
    displayName varchar(100) NOT NULL,
    machName varchar(100) NOT NULL,
    groupName varchar(100) NOT NULL,
    online int NOT NULL DEFAULT 0,
    currentLogin varchar(100) NOT NULL DEFAULT ''
);
INSERT INTO dbo.vAgentLabel VALUES
    (101, 'pc-sales-01.sales', 'pc-sales-01', 'sales', 1, 'alice'),
    (102, 'pc-sales-02.sales', 'pc-sales-02', 'sales', 2, ''),
    (103, 'srv-files.office', 'srv-files', 'office', 0, '');

-- The machine groups of each scope.
CREATE TABLE dbo.machGroup (
    scopeId numeric(26,0) NOT NULL,
    ref varchar(100) NOT NULL
);
INSERT INTO dbo.machGroup VALUES (2, 'office'), (2, 'sales');

-- Fills a table with the agents that pass the session's machine filter (* is a wildcard, empty is all) and group
-- filter (empty is all) and hands back its name.
CREATE FUNCTION dbo.sp_GetFilteredMachineList(p_sessionID int, INOUT tableName varchar, OUT result int) LANGUAGE plpgsql AS $$
DECLARE
    s dbo.appSession;
BEGIN
    SELECT * INTO s FROM dbo.appSession WHERE appSessionId = p_sessionID;
    tableName := 'dbo.filteredMachines' || p_sessionID;
    EXECUTE 'CREATE TABLE IF NOT EXISTS ' || tableName || ' (agentGuid numeric(26,0))';
    EXECUTE 'DELETE FROM ' || tableName;
    EXECUTE 'INSERT INTO ' || tableName || ' SELECT agentGuid FROM dbo.vAgentLabel WHERE machName LIKE $1 AND ($2 = '''' OR groupName = $2)'
        USING replace(coalesce(nullif(s.machineFilter, ''), '*'), '*', '%'), s.groupFilter;
    result := 0;
END $$;

CREATE FUNCTION dbo.fn_ScopedOrgMachGroups(p_sessionId int) RETURNS TABLE (ref varchar) LANGUAGE sql AS $$
    SELECT g.ref FROM dbo.machGroup g JOIN dbo.appSession s ON s.adminScope = g.scopeId WHERE s.appSessionId = p_sessionId ORDER BY g.ref
$$;

-- The agent procedures (scripts) in the admin's tree.
CREATE TABLE tree.agentProcedure (
    treeNodeObjectFK int PRIMARY KEY,
    treeFullPath varchar(255) NOT NULL,
    ref varchar(100) NOT NULL,
    treeNodeTypeFK int NOT NULL DEFAULT 15101,
    canExecute int NOT NULL DEFAULT 1
);
INSERT INTO tree.agentProcedure (treeNodeObjectFK, treeFullPath, ref) VALUES (5001, 'Private\admin', 'Restart Agent'), (5002, 'Shared', 'Collect Logs');

CREATE FUNCTION tree.getExpandedTreeContents(p_tree int, p_adminId int, p_depth int, p_partition numeric) RETURNS SETOF tree.agentProcedure LANGUAGE sql AS $$
    SELECT * FROM tree.agentProcedure
$$;
