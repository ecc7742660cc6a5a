-- Back end: database schema (Microsoft SQL Server, T-SQL).
-- Creates the tables, keys and stored procedures that 002_Server (BasicServices) and
-- 003_SysLoginCommon (login) use, plus the seed rows the server needs to start.

-- Settings (002_Server)
CREATE TABLE [dbo].[SYSt_HelpTopic] (
    [SYSt_HelpTopic_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [HelpUri] nvarchar(2000) NULL,
    [HelpTopicName] nvarchar(255) NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE [dbo].[SYSt_SettingPage] (
    [SYSt_SettingPage_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [DisplayNameKey] varchar(255) NOT NULL,
    [DisplayNameBaseKey] varchar(255) NOT NULL,
    [SortId] int NOT NULL,
    [RowVersion] rowversion NOT NULL,
    [SYSt_HelpTopic_Id] uniqueidentifier NULL
);

CREATE TABLE [dbo].[SYSt_SettingCategory] (
    [SYSt_SettingCategory_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [DisplayNameKey] varchar(255) NOT NULL,
    [DisplayNameBaseKey] varchar(255) NOT NULL,
    [SortId] int NOT NULL,
    [RowVersion] rowversion NOT NULL,
    [SYSt_SettingPage_Id] uniqueidentifier NOT NULL
);

CREATE TABLE [dbo].[SYSt_SettingDefinition] (
    [SYSt_SettingDefinition_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [SYSt_SettingCategory_Id] uniqueidentifier NOT NULL,
    [DisplayNameKey] varchar(255) NOT NULL,
    [DisplayNameBaseKey] varchar(255) NOT NULL,
    [DescriptionKey] varchar(255) NOT NULL,
    [DescriptionBaseKey] varchar(255) NOT NULL,
    [ControlType] varchar(128) NOT NULL,
    [ValidScopes] int NOT NULL,
    [SortId] int NOT NULL,
    [RegExp] varchar(MAX) NULL,
    [EditMask] varchar(128) NULL,
    [CustomDialogAction] varchar(128) NULL,
    [CustomValidationFunc] varchar(128) NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE [dbo].[SYSt_Setting] (
    [SYSt_Setting_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [SYSt_SettingDefinition_Id] uniqueidentifier NULL,
    [IsDefault] bit NOT NULL,
    [SettingKey] varchar(100) NOT NULL,
    [SettingValue] nvarchar(MAX) NULL,
    [SYSt_Principal_Id] uniqueidentifier NULL,
    [Company_Id] uniqueidentifier NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE [dbo].[SYSt_SettingDropDownValue] (
    [SYSt_SettingDropDownValue_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [SYSt_SettingDefinition_Id] uniqueidentifier NOT NULL,
    [SettingValue] nvarchar(MAX) NOT NULL,
    [DisplayNameKey] varchar(255) NOT NULL,
    [DisplayNameBaseKey] varchar(255) NOT NULL,
    [SortId] int NOT NULL,
    [RowVersion] rowversion NOT NULL
);

-- A principal (user) of the server and the person (Person_V4.ps_id) it stands for.
CREATE TABLE [dbo].[SYSt_Principal] (
    [SYSt_Principal_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Ps_Id] int NULL
);

-- Legacy option tables (002_Server)
CREATE TABLE [dbo].[tOptionCategories] (
    [idOptionCategories] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [dcName] varchar(50) NOT NULL,
    [dcDescription] varchar(100) NULL,
    [dbIsCollapsed] smallint NOT NULL
);

CREATE TABLE [dbo].[tOptions] (
    [idOptions] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [flOptionTree] int NOT NULL,
    [flCategory] int NULL,
    [dcKey] varchar(100) NOT NULL,
    [dcNameGUI] varchar(100) NOT NULL,
    [dlGueltigkeit] smallint NOT NULL,
    [dcDescription] varchar(500) NULL,
    [dlDatatype] smallint NOT NULL,
    [dcDefaultValue] varchar(100) NOT NULL,
    [dlAktentyp] int NULL,
    [dcEditMask] varchar(100) NULL,
    [dcRegExp] varchar(100) NULL,
    [dlEditRestriction] int NULL,
    [dcServer] varchar(255) NULL,
    [Timestamp] rowversion NOT NULL,
    [CellTemplate] int NOT NULL,
    [Obsolete] bit NOT NULL,
    [dlSetuptyp] int NOT NULL
);

CREATE TABLE [dbo].[tOptionTree] (
    [idOptionTree] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [dcName] varchar(50) NOT NULL,
    [dlPosition] int NOT NULL,
    [dlKey] int NOT NULL,
    [dlColumnWidth] int NULL,
    [dlDescriptionHeight] int NULL,
    [dlShowRestriction] int NULL,
    [dlHelpContextID] int NULL,
    [ResxKeyTitle] varchar(255) NULL,
    [ResxNameTitle] varchar(255) NULL,
    [ResxKeyImage] varchar(255) NULL,
    [ResxNameImage] varchar(255) NULL,
    [timestamp] rowversion NOT NULL
);

CREATE TABLE [dbo].[tOptionLookups] (
    [idOptionLookups] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [flOption] int NOT NULL,
    [dcName] varchar(50) NOT NULL,
    [dlKey] int NOT NULL,
    [dlPosition] int NOT NULL
);

-- User settings (002_Server and 003 login)
CREATE TABLE [dbo].[tUserSettings] (
    [IDUserSettings] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [flMitarbeiter] int NULL,
    [dlKey] int NOT NULL,
    [dcSubKey] nvarchar(100) NULL,
    [dmValue] ntext NOT NULL,
    [ddErstellt] datetime NOT NULL,
    [ddGeaendert] datetime NULL,
    [dlTyp] int NOT NULL,
    [Timestamp] rowversion NOT NULL
);

-- Lookup table; the row dcTable = '_dbVersion' holds the schema version.
CREATE TABLE [dbo].[tLookup] (
    [ID] int NOT NULL PRIMARY KEY,
    [dcTable] nvarchar(80) NOT NULL,
    [dcIDField] nvarchar(50) NULL,
    [dcComment] nvarchar(255) NULL,
    [dcVersionHaupt] int NULL,
    [dcVersionNeben] int NULL,
    [dcVersionRevision] int NULL,
    [dcBuild] int NULL
);

-- Persons and login (003_SysLoginCommon)
CREATE TABLE [dbo].[Person_V4] (
    [ps_id] int NOT NULL PRIMARY KEY,
    [Ps_Kurzname] nvarchar(50) NOT NULL,
    [Ps_MitarbeiterId] int NULL
);

CREATE TABLE [dbo].[SYS_Passwort] (
    [Ps_Id] int NOT NULL PRIMARY KEY,
    [Passwort] nvarchar(255) NULL,
    [Auslaufdatum] datetime NOT NULL,
    [Gesperrt] smallint NOT NULL DEFAULT 0,
    [IStLeerePwAnzeigeAktiv] smallint NOT NULL DEFAULT 0,
    [info] nvarchar(255) NULL
);

CREATE TABLE [dbo].[SYS_LoginProtokoll] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Ps_Id] int NOT NULL,
    [Zeitstempel] datetime NOT NULL,
    [Mitarbeitername] nvarchar(255) NULL,
    [WindowsBenutzer] nvarchar(255) NULL,
    [pcName] nvarchar(255) NULL,
    [WarErfolgreich] bit NOT NULL,
    [IstFreigeschaltet] bit NOT NULL,
    [AppName] nvarchar(255) NULL
);

CREATE TABLE [dbo].[SYS_PasswortHistorie] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Ps_Id] int NOT NULL,
    [Passwort] nvarchar(255) NULL,
    [Zeitstempel] datetime NOT NULL DEFAULT (GETDATE())
);
GO

-- Enables Service Broker (query notifications) for this database.
CREATE PROCEDURE [dbo].[SYSp_EnableDatabaseBroker]
AS
IF EXISTS (SELECT * FROM sys.databases WHERE database_id = DB_ID() AND is_broker_enabled = 0)
    ALTER DATABASE CURRENT SET ENABLE_BROKER WITH ROLLBACK IMMEDIATE;
GO

-- Keeps the newest @PwHistorienLaenge passwords of a user and appends @Passwort,
-- so the history holds @PwHistorienLaenge + 1 entries.
CREATE PROCEDURE [dbo].[SYS_PasswortHistorieAktualisieren]
    @UserId int,
    @Passwort nvarchar(255),
    @PwHistorienLaenge int
AS
DELETE FROM [dbo].[SYS_PasswortHistorie]
 WHERE [Ps_Id] = @UserId
   AND (SELECT COUNT(*) FROM [dbo].[SYS_PasswortHistorie] h
         WHERE h.[Ps_Id] = @UserId AND h.[ID] > [SYS_PasswortHistorie].[ID]) >= @PwHistorienLaenge;
INSERT INTO [dbo].[SYS_PasswortHistorie] ([Ps_Id], [Passwort], [Zeitstempel])
VALUES (@UserId, @Passwort, GETDATE());
GO

-- Writes a user setting: updates the row with the same employee, key and sub key, or inserts it.
CREATE PROCEDURE [dbo].[S_WAC_TsenitNET_Set_UserSetting]
    @flMitarbeiter int,
    @dcSubKey nvarchar(100),
    @dlKey int,
    @dlTyp int,
    @dmValue nvarchar(MAX)
AS
UPDATE [dbo].[tUserSettings]
   SET [dmValue] = @dmValue, [dlTyp] = @dlTyp, [ddGeaendert] = GETDATE()
 WHERE [dcSubKey] = @dcSubKey AND [dlKey] = @dlKey AND ISNULL([flMitarbeiter], 0) = ISNULL(@flMitarbeiter, 0);
IF @@ROWCOUNT = 0
    INSERT INTO [dbo].[tUserSettings] ([flMitarbeiter], [dlKey], [dcSubKey], [dmValue], [ddErstellt], [dlTyp])
    VALUES (@flMitarbeiter, @dlKey, @dcSubKey, @dmValue, GETDATE(), @dlTyp);
GO

-- Seed rows
INSERT INTO [dbo].[tLookup] ([ID], [dcTable], [dcIDField], [dcComment], [dcVersionHaupt], [dcVersionNeben], [dcVersionRevision], [dcBuild])
VALUES (1, N'_dbVersion', N'', N'', 1, 0, 0, 0);

-- Settings: a page with a category and two definitions (one with drop-down values), their defaults, a help topic;
-- the legacy option that SettingService mirrors into tUserSettings; the principal of the person admin.
INSERT INTO [dbo].[SYSt_HelpTopic] ([SYSt_HelpTopic_Id], [HelpUri], [HelpTopicName])
VALUES ('5e7a0c51-0000-4000-8000-000000000001', N'help/settings.html', N'Einstellungen');
INSERT INTO [dbo].[SYSt_SettingPage] ([SYSt_SettingPage_Id], [DisplayNameKey], [DisplayNameBaseKey], [SortId], [SYSt_HelpTopic_Id])
VALUES ('5e7a0c51-0000-4000-8000-000000000002', 'General', 'Daltetec.Framework.Client.Core.Infrastructure.SettingResources', 1, '5e7a0c51-0000-4000-8000-000000000001');
INSERT INTO [dbo].[SYSt_SettingCategory] ([SYSt_SettingCategory_Id], [DisplayNameKey], [DisplayNameBaseKey], [SortId], [SYSt_SettingPage_Id])
VALUES ('5e7a0c51-0000-4000-8000-000000000003', 'Display', 'Daltetec.Framework.Client.Core.Infrastructure.SettingResources', 1, '5e7a0c51-0000-4000-8000-000000000002');
INSERT INTO [dbo].[SYSt_SettingDefinition] ([SYSt_SettingDefinition_Id], [SYSt_SettingCategory_Id], [DisplayNameKey], [DisplayNameBaseKey], [DescriptionKey], [DescriptionBaseKey], [ControlType], [ValidScopes], [SortId])
VALUES ('5e7a0c51-0000-4000-8000-000000000004', '5e7a0c51-0000-4000-8000-000000000003', 'Language', 'Daltetec.Framework.Client.Core.Infrastructure.SettingResources', 'LanguageDescription', 'Daltetec.Framework.Client.Core.Infrastructure.SettingResources', 'ComboBox', 3, 1),
       ('5e7a0c51-0000-4000-8000-000000000005', '5e7a0c51-0000-4000-8000-000000000003', 'ShowToolTips', 'Daltetec.Framework.Client.Core.Infrastructure.SettingResources', 'ShowToolTipsDescription', 'Daltetec.Framework.Client.Core.Infrastructure.SettingResources', 'CheckBox', 3, 2);
INSERT INTO [dbo].[SYSt_SettingDropDownValue] ([SYSt_SettingDropDownValue_Id], [SYSt_SettingDefinition_Id], [SettingValue], [DisplayNameKey], [DisplayNameBaseKey], [SortId])
VALUES ('5e7a0c51-0000-4000-8000-000000000006', '5e7a0c51-0000-4000-8000-000000000004', N'de', 'German', 'Daltetec.Framework.Client.Core.Infrastructure.SettingResources', 1),
       ('5e7a0c51-0000-4000-8000-000000000007', '5e7a0c51-0000-4000-8000-000000000004', N'en', 'English', 'Daltetec.Framework.Client.Core.Infrastructure.SettingResources', 2);
INSERT INTO [dbo].[SYSt_Setting] ([SYSt_Setting_Id], [SYSt_SettingDefinition_Id], [IsDefault], [SettingKey], [SettingValue])
VALUES ('5e7a0c51-0000-4000-8000-000000000008', '5e7a0c51-0000-4000-8000-000000000004', 1, 'Language', N'de'),
       ('5e7a0c51-0000-4000-8000-000000000009', '5e7a0c51-0000-4000-8000-000000000005', 1, 'ShowToolTips', N'True');
INSERT INTO [dbo].[tOptions] ([flOptionTree], [dcKey], [dcNameGUI], [dlGueltigkeit], [dlDatatype], [dcDefaultValue], [CellTemplate], [Obsolete], [dlSetuptyp])
VALUES (1, 'ShowToolTips', 'Tooltips anzeigen', 1, 11, '-1', 0, 0, 0);
INSERT INTO [dbo].[SYSt_Principal] ([SYSt_Principal_Id], [Ps_Id]) VALUES ('5e7a0c51-0000-4000-8000-00000000000a', 1);

INSERT INTO [dbo].[Person_V4] ([ps_id], [Ps_Kurzname]) VALUES (1, N'admin');
-- Password "Pelriro#1" of admin, encrypted as LoginBase does (StringCrossFoot(5, "ADMIN" + password)); info marks the 8.7 format.
INSERT INTO [dbo].[SYS_Passwort] ([Ps_Id], [Passwort], [Auslaufdatum], [Gesperrt], [IStLeerePwAnzeigeAktiv], [info])
VALUES (1, N'2C8F61DFB237B13AAD0786EC2C7E', '9999-12-31', 0, 0, N'EB1958F13F7295C671A4');
GO
