CREATE TABLE [ArchDB].dbo.Instellingen (
    Instelling NVARCHAR(100) NOT NULL,
    Waarde NVARCHAR(MAX) NULL,
    Bedrijfscode NVARCHAR(10) NOT NULL
);
CREATE TABLE [ArchDB].dbo.GebruikersInstellingen (
    Gebruikersnaam NVARCHAR(100) NOT NULL,
    Instelling NVARCHAR(100) NOT NULL,
    Waarde NVARCHAR(MAX) NULL
);
CREATE TABLE [ArchDB].dbo.HTSettings (
    TerminalID UNIQUEIDENTIFIER NOT NULL,
    Setting NVARCHAR(100) NOT NULL,
    Value NVARCHAR(MAX) NULL,
    Aangepast DATETIME NULL
);
CREATE TABLE [ArchDB].dbo.PrijsStaffelInkoopRegels (
    StaffelID UNIQUEIDENTIFIER NOT NULL,
    PrijsVanaf DECIMAL(18,4) NULL,
    PrijsTM DECIMAL(18,4) NULL,
    FormuleKostprijs NVARCHAR(1000) NULL,
    FormuleVerkoopprijs1 NVARCHAR(1000) NULL,
    FormuleVerkoopprijs2 NVARCHAR(1000) NULL,
    FormuleVerkoopprijs3 NVARCHAR(1000) NULL
);
