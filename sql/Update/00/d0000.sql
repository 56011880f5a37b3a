CREATE TABLE Instellingen (
    Instelling NVARCHAR(100) NOT NULL,
    Waarde NVARCHAR(MAX) NULL,
    Bedrijfscode NVARCHAR(10) NOT NULL
);
CREATE TABLE GebruikersInstellingen (
    Gebruikersnaam NVARCHAR(100) NOT NULL,
    Instelling NVARCHAR(100) NOT NULL,
    Waarde NVARCHAR(MAX) NULL
);
CREATE TABLE HTSettings (
    TerminalID UNIQUEIDENTIFIER NOT NULL,
    Setting NVARCHAR(100) NOT NULL,
    Value NVARCHAR(MAX) NULL,
    Aangepast DATETIME NULL
);
CREATE TABLE PrijsStaffelInkoopRegels (
    StaffelID UNIQUEIDENTIFIER NOT NULL,
    PrijsVanaf DECIMAL(18,4) NULL,
    PrijsTM DECIMAL(18,4) NULL,
    FormuleKostprijs NVARCHAR(1000) NULL,
    FormuleVerkoopprijs1 NVARCHAR(1000) NULL,
    FormuleVerkoopprijs2 NVARCHAR(1000) NULL,
    FormuleVerkoopprijs3 NVARCHAR(1000) NULL
);
INSERT INTO Instellingen (Instelling, Waarde, Bedrijfscode) VALUES ('Build', '0', '001');
