-- The module's own schema. Run after the host's objects (dbo.vAgentLabel).
CREATE SCHEMA IF NOT EXISTS solveren;

-- The RA server the module talks to (one row).
CREATE TABLE solveren.ServerSettings (
    ServerAddress varchar(255) NOT NULL,
    ServerPort int NOT NULL DEFAULT 2846,
    ServerPassword varchar(255) NOT NULL DEFAULT '',
    LastRefresh timestamp
);

CREATE TABLE solveren.AdminPrefs (
    AdminID int PRIMARY KEY,
    me_columns varchar(2000),
    me_threat_columns varchar(2000)
);

CREATE TABLE solveren.DashboardTabs (
    tabID serial PRIMARY KEY,
    AdminID int NOT NULL,
    tabName varchar(255) NOT NULL
);

CREATE TABLE solveren.DashboardParts (
    partID serial PRIMARY KEY,
    tabID int NOT NULL,
    URL varchar(2000) NOT NULL
);

CREATE TABLE solveren.ConfigurationProfiles (
    ID serial PRIMARY KEY,
    ProfileName varchar(255) NOT NULL,
    ProfileDescription varchar(700),
    ProfilePath varchar(700) NOT NULL
);

CREATE TABLE solveren.ConfigurationProfilesPermissions (
    ProfileID int NOT NULL,
    ScopeID numeric(26,0) NOT NULL
);

CREATE TABLE solveren.AlertProfiles (
    ID serial PRIMARY KEY,
    Name varchar(255) NOT NULL,
    Description varchar(700)
);

CREATE TABLE solveren.AlertProfilesPermissions (
    AlertID int NOT NULL,
    ScopeID numeric(26,0) NOT NULL
);

CREATE TABLE solveren.AlertProfilesActions (
    AlertID int PRIMARY KEY,
    CreateAlarm boolean NOT NULL DEFAULT false,
    CreateTicket boolean NOT NULL DEFAULT false,
    EmailRecipients boolean NOT NULL DEFAULT false,
    EmailRecipientsAddress varchar(2000) NOT NULL DEFAULT '',
    RunScript boolean NOT NULL DEFAULT false,
    RunScriptID int NOT NULL DEFAULT 0
);

CREATE TABLE solveren.AlertProfilesTriggers (
    AlertID int PRIMARY KEY,
    ThreatDetected boolean NOT NULL DEFAULT false,
    ThreatDetectedNotCleaned boolean NOT NULL DEFAULT false,
    DefinitionsOutOfDate boolean NOT NULL DEFAULT false,
    DefinitionsOutOfDateDays int NOT NULL DEFAULT 7,
    LicenseExpired boolean NOT NULL DEFAULT false,
    ClientMissedCheckin boolean NOT NULL DEFAULT false,
    ClientMissedCheckinDays int NOT NULL DEFAULT 7,
    RebootRequested boolean NOT NULL DEFAULT false
);

CREATE TABLE solveren.AlertProfilesMachineGroup (
    AlertID int NOT NULL,
    GroupName varchar(255) NOT NULL
);

-- The RA server's clients, threat log and licences, as strings, the way it hands them over.
CREATE TABLE solveren.ClientData (
    clientID varchar(20) NOT NULL,
    clientName varchar(255),
    domain varchar(255),
    ipAddress varchar(64),
    productName varchar(255),
    productVersion varchar(64),
    virusSignatureDB varchar(64),
    lastConnected varchar(30)
);

CREATE TABLE solveren.EndpointMetaData (
    eClientID varchar(20) PRIMARY KEY,
    configPolicy varchar(255),
    configPolicyID int
);

CREATE TABLE solveren.ThreatData (
    clientID varchar(20) NOT NULL,
    clientName varchar(255),
    dateOccurred varchar(30),
    threatName varchar(255),
    objectName varchar(2000),
    actionTaken varchar(255)
);

CREATE TABLE solveren.LicenseData (
    license_clients varchar(20),
    license_expires varchar(30)
);

-- Each RA client with its configuration policy and the Kaseya agent whose machine name is the client's name.
CREATE VIEW solveren.vClientData AS
SELECT c.*, m.configPolicy, m.configPolicyID, a.agentGuid
FROM solveren.ClientData c
LEFT JOIN solveren.EndpointMetaData m ON m.eClientID = c.clientID
LEFT JOIN dbo.vAgentLabel a ON a.machName = c.clientName;

CREATE VIEW solveren.vClientThreatData AS
SELECT t.clientID, t.clientName, CAST(t.dateOccurred AS timestamp) AS "Date Occurred", t.threatName, t.objectName, t.actionTaken, c.agentGuid
FROM solveren.ThreatData t
LEFT JOIN solveren.vClientData c ON c.clientID = t.clientID;

-- Procedures: arguments in the order the pages pass them; 0 is success.
CREATE FUNCTION solveren.spCreateAlert(p_ScopeID numeric, p_Name varchar, p_Description varchar) RETURNS int LANGUAGE plpgsql AS $$
DECLARE
    newID int;
BEGIN
    INSERT INTO solveren.AlertProfiles (Name, Description) VALUES (p_Name, p_Description) RETURNING ID INTO newID;
    INSERT INTO solveren.AlertProfilesActions (AlertID) VALUES (newID);
    INSERT INTO solveren.AlertProfilesTriggers (AlertID) VALUES (newID);
    INSERT INTO solveren.AlertProfilesPermissions (AlertID, ScopeID) VALUES (newID, p_ScopeID);
    RETURN 0;
END $$;

CREATE FUNCTION solveren.spCopyAlert(p_AlertID int, p_Name varchar, p_Description varchar) RETURNS int LANGUAGE plpgsql AS $$
DECLARE
    newID int;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM solveren.AlertProfiles WHERE ID = p_AlertID) THEN
        RETURN 1;
    END IF;
    INSERT INTO solveren.AlertProfiles (Name, Description) VALUES (p_Name, p_Description) RETURNING ID INTO newID;
    INSERT INTO solveren.AlertProfilesActions (AlertID, CreateAlarm, CreateTicket, EmailRecipients, EmailRecipientsAddress, RunScript, RunScriptID)
        SELECT newID, CreateAlarm, CreateTicket, EmailRecipients, EmailRecipientsAddress, RunScript, RunScriptID FROM solveren.AlertProfilesActions WHERE AlertID = p_AlertID;
    INSERT INTO solveren.AlertProfilesTriggers (AlertID, ThreatDetected, ThreatDetectedNotCleaned, DefinitionsOutOfDate, DefinitionsOutOfDateDays, LicenseExpired, ClientMissedCheckin, ClientMissedCheckinDays, RebootRequested)
        SELECT newID, ThreatDetected, ThreatDetectedNotCleaned, DefinitionsOutOfDate, DefinitionsOutOfDateDays, LicenseExpired, ClientMissedCheckin, ClientMissedCheckinDays, RebootRequested FROM solveren.AlertProfilesTriggers WHERE AlertID = p_AlertID;
    INSERT INTO solveren.AlertProfilesMachineGroup (AlertID, GroupName) SELECT newID, GroupName FROM solveren.AlertProfilesMachineGroup WHERE AlertID = p_AlertID;
    INSERT INTO solveren.AlertProfilesPermissions (AlertID, ScopeID) SELECT newID, ScopeID FROM solveren.AlertProfilesPermissions WHERE AlertID = p_AlertID;
    RETURN 0;
END $$;

CREATE FUNCTION solveren.spDeleteAlert(p_AlertID int) RETURNS int LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM solveren.AlertProfilesActions WHERE AlertID = p_AlertID;
    DELETE FROM solveren.AlertProfilesTriggers WHERE AlertID = p_AlertID;
    DELETE FROM solveren.AlertProfilesMachineGroup WHERE AlertID = p_AlertID;
    DELETE FROM solveren.AlertProfilesPermissions WHERE AlertID = p_AlertID;
    DELETE FROM solveren.AlertProfiles WHERE ID = p_AlertID;
    RETURN 0;
END $$;

CREATE FUNCTION solveren.spCreateConfiguration(p_ScopeID numeric, p_Name varchar, p_Description varchar, p_Path varchar) RETURNS int LANGUAGE plpgsql AS $$
DECLARE
    newID int;
BEGIN
    INSERT INTO solveren.ConfigurationProfiles (ProfileName, ProfileDescription, ProfilePath) VALUES (p_Name, p_Description, p_Path) RETURNING ID INTO newID;
    INSERT INTO solveren.ConfigurationProfilesPermissions (ProfileID, ScopeID) VALUES (newID, p_ScopeID);
    RETURN 0;
END $$;

CREATE FUNCTION solveren.spCopyConfiguration(p_ProfileID int, p_Name varchar, p_Description varchar, p_Path varchar) RETURNS int LANGUAGE plpgsql AS $$
DECLARE
    newID int;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM solveren.ConfigurationProfiles WHERE ID = p_ProfileID) THEN
        RETURN 1;
    END IF;
    INSERT INTO solveren.ConfigurationProfiles (ProfileName, ProfileDescription, ProfilePath) VALUES (p_Name, p_Description, p_Path) RETURNING ID INTO newID;
    INSERT INTO solveren.ConfigurationProfilesPermissions (ProfileID, ScopeID) SELECT newID, ScopeID FROM solveren.ConfigurationProfilesPermissions WHERE ProfileID = p_ProfileID;
    RETURN 0;
END $$;

CREATE FUNCTION solveren.spDeleteConfiguration(p_ProfileID int) RETURNS int LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM solveren.ConfigurationProfilesPermissions WHERE ProfileID = p_ProfileID;
    DELETE FROM solveren.ConfigurationProfiles WHERE ID = p_ProfileID;
    RETURN 0;
END $$;
