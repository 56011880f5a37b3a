/*
 * Holds process-wide state as static members of one class: fixed codes, Guid identifiers, and
 * mutable settings such as the language, the database connection values and the processing date,
 * plus a few helpers. Text lookups go through GetRes, which picks a ResourceManager by language
 * code. The lazily built pick lists FustVoorkeuren, Verkoopprijzen, VerpakkingsStaffels and
 * VerpakkingsTypes call GetRes once and keep the result, so the resource managers and gm_Taal must
 * be set before those lists are first read. strInc and strDec step alphanumeric codes up or down
 * by one with carry and borrow, and ShowError throttles error display through gm_LastError.
 * StartCleanup arms a one-shot timer whose callback forces garbage collections and logs memory use
 * through the static LoggerFactory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime;
using DORNEFEN.Core.Extensions;
using Timer = System.Threading.Timer;
using Microsoft.Extensions.Logging;
using DORNEFEN.Interfaces;
using System.Resources;
using System.Text.RegularExpressions;

namespace DORNEFEN.Core
{
  /// <summary>
  /// Every member apart from the nested types is static or const, so all callers in the process
  /// share one copy of the mutable fields. The class itself is not static, so it can be
  /// instantiated, but an instance holds no state of its own.
  /// </summary>
  public class sGlobals
  {
    /// <summary>
    /// Pairs a name with a start time taken at construction, plus a duration and a counter that
    /// both begin at zero. Instances are kept in FunctieLogs, keyed by string. Nothing in this
    /// class updates DuurTotaal, Count or Mem, so whoever holds the instance does that.
    /// </summary>
    public class FunctieLog
    {
      public DateTime StartTijd { get; set; } = DateTime.Now;
      public TimeSpan DuurTotaal { get; set; } = TimeSpan.Zero;
      public int Count { get; set; } = 0;
      public FunctieLog(string naam)
      {
        Naam = naam;
      }
      public string Naam { get; set; }
      public string Mem { get; set; }
    }

    /// <summary>
    /// The explicit numbers keep each member's integer value fixed even if the members are
    /// reordered.
    /// </summary>
    public enum PrijsAfsprakenMode { Klant = 0, Relatiegroep = 1 }

    public enum RelatieType { Klant = 0, Leverancier = 1 }

    public delegate void ToonWerkLijstDelegate();

    public enum VerdeelRegelType { HT = 0, Klant = 1, Magazijn = 2 }

    /* voorraad LeverdatumDoorsturen*/
    public const string LeverdatumDoorsturen_Niet = "N";
    /// <summary>
    /// C# string equality with == is ordinal and case-sensitive, so a stored lowercase "n" does not
    /// match one of these uppercase single-letter codes.
    /// </summary>
    public const string LeverdatumDoorsturen_Levermoment = "L";
    public const string LeverdatumDoorsturen_Vertrekdag = "V";

    //Verpakkingsstaffels
    public const int VerpakkingsType_Stuks = 1;
    /// <summary>
    /// Values run 1 to 5. VerpakkingsStaffels below lists Bos, Fust, Laag and Kar, with a DBNull
    /// entry in place of Stuks, so VerpakkingsType_Stuks does not appear in that list.
    /// </summary>
    public const int VerpakkingsType_Bos = 2;
    public const int VerpakkingsType_Fust = 3;
    public const int VerpakkingsType_Laag = 4;
    public const int VerpakkingsType_Kar = 5;

    //Shop
    public const string ShopAanbodType_Artikelen = "A";
    /// <summary>
    /// Letters are unique within one code group but repeat across groups: P is Partijen here and
    /// Product in ShopSpecialType. A code therefore only has meaning together with the group it was
    /// stored for.
    /// </summary>
    public const string ShopAanbodType_Partijen = "P";
    public const string ShopAanbodType_PartijVerdeling = "V";
    public const string ShopAanbodType_Facturen = "F";
    public const string ShopAanbodType_Marktplaats = "M";

    public const string ShopSpecialType_Product = "P";
    public const string ShopSpecialType_Nieuw = "N";
    public const string ShopSpecialType_Top = "T";
    public const string ShopSpecialType_Scout = "S";

    public const string Sortering_Alfabetisch = "A";
    public const string Sortering_Volgorde = "V";

    //Floriday status
    public const string FloridayStatus_Accepted = "A";
    /// <summary>
    /// The nine letters are distinct. Cancelled is D, not C, because C is Commited, so a status
    /// cannot be read off the first letter of its name.
    /// </summary>
    public const string FloridayStatus_Pending = "P";
    public const string FloridayStatus_Rejected = "R";
    public const string FloridayStatus_Commited = "C";
    public const string FloridayStatus_Unfulfillable = "U";
    public const string FloridayStatus_Cancelled = "D";
    public const string FloridayStatus_Expired = "E";
    public const string FloridayStatus_Failed = "F";
    public const string FloridayStatus_Overig = "O";

    //Floriday LoadCarriers
    public const string Floriday_Loadcarrier_Auction_Trolley = "AUCTION_TROLLEY";
    /// <summary>
    /// These are uppercase identifiers with underscores, and == compares them exactly, so a value
    /// in any other casing will not match.
    /// </summary>
    public const string Floriday_Loadcarrier_Danish_Trolley = "DANISH_TROLLEY";
    public const string Floriday_Loadcarrier_Euro_Trolley = "EURO_TROLLEY";
    public const string Floriday_Loadcarrier_Pallet = "PALLET";
    public const string Floriday_Loadcarrier_Euro_Pallet = "EURO_PALLET";

    //Nevolution LoadCarriers
    public const int Nevolution_Loadcarrier_Auction_Trolley = 0;
    /// <summary>
    /// Numbered 0 to 4 in the same order as the string load-carrier constants above, so position n
    /// in that list lines up with value n here; both orders have to stay in step.
    /// </summary>
    public const int Nevolution_Loadcarrier_Danish_Trolley = 1;
    public const int Nevolution_Loadcarrier_Euro_Trolley = 2;
    public const int Nevolution_Loadcarrier_Pallet = 3;
    public const int Nevolution_Loadcarrier_Euro_Pallet = 4;

    //Floriday AanbodsTypen
    public const int Floriday_AanbodsType_CustomOffer = 1;
    /// <summary>
    /// Onbekend is 999, outside the 1 to 3 range of the known types, so a check on 1..3 separates
    /// it from them.
    /// </summary>
    public const int Floriday_AanbodsType_Catalog = 2;
    public const int Floriday_AanbodsType_Batch = 3;
    public const int Floriday_AanbodsType_Onbekend = 999;

    //Export formaten
    public const string ExportFormaat_Excel97 = "X";
    /// <summary>
    /// Excel is S and Excel97 is X; neither follows the first letter of its name.
    /// </summary>
    public const string ExportFormaat_Excel = "S";
    public const string ExportFormaat_CSV = "C";
    public const string ExportFormaat_Word = "W";
    public const string ExportFormaat_PDF = "P";

    public const string EKTVerzendWijze_Verdeling = "V";
    public const string EKTVerzendWijze_Pakbon = "P";
    public const string EKTVerzendWijze_Grensfactuur = "G";
    public const string EKTVerzendWijze_Factuur = "F";
    public const string EKTVerzendWijze_Handmatig = "H";

    /// <summary>
    /// Stays null until some code assigns it, and invoking it directly while null throws
    /// NullReferenceException.
    /// </summary>
    public static ToonWerkLijstDelegate ToonWerkLijst;

    /// <summary>
    /// Layout types are whole words rather than letter codes and must match exactly, including
    /// case.
    /// </summary>
    public const string LayoutType_Offerte = "Offerte";
    public const string LayoutType_Bestelling = "Bestelling";
    public const string LayoutType_Orderbevestiging = "Orderbevestiging";
    public const string LayoutType_Raaplijst = "Raaplijst";
    public const string LayoutType_Pakbon = "Pakbon";
    public const string LayoutType_Factuur = "Factuur";
    public const string LayoutType_ProductieOrder = "ProductieOrder";
    public const string LayoutType_ProductieRaaplijst = "ProductieRaaplijst";
    public const string LayoutType_Kassabon = "Kassabon";
    public const string LayoutType_Afnemerfactuur = "Afnemerfactuur";
    public const string LayoutType_Grensfactuur = "Grensfactuur";
    public const string LayoutType_ExcelExport = "ExcelExport";
    public const string LayoutType_Fustbon = "Fustbon";
    public const string LayoutType_ArtikelEtiket = "ArtikelEtiket";
    public const string LayoutType_TicketEtiket = "TicketEtiket";
    public const string LayoutType_OrderEtiket = "OrderEtiket";

    /// <summary>
    /// Three characters: two spaces, then the digit 0. A trimmed "0" does not compare equal to it.
    /// </summary>
    public const string BtwCode0 = "  0";

    /// <summary>
    /// Thirteen distinct single-letter statuses. Several do not follow their name: Afdrukken is Q,
    /// Gereed is R and Geweigerd is W.
    /// </summary>
    public const string DocStatus_Halorder = "A";
    public const string DocStatus_Inbewerking = "B";
    public const string DocStatus_Definitief = "D";
    public const string DocStatus_Gewijzigd = "G";
    public const string DocStatus_Historisch = "H";
    public const string DocStatus_Overgenomen = "O";
    public const string DocStatus_Afdrukken = "Q";
    public const string DocStatus_Gereed = "R";
    public const string DocStatus_Opgeslagen = "S";
    public const string DocStatus_Verwijderd = "V";
    public const string DocStatus_Geweigerd = "W";
    public const string DocStatus_Verwerkt = "X";
    public const string DocStatus_RenmerexDirect = "N";

    /// <summary>
    /// IncassoStatus and IncassoDetails both use A for Aangemaakt, but they are separate groups.
    /// The details group adds O, S and H and has no partial state.
    /// </summary>
    public const string IncassoStatus_Aangemaakt = "A";
    public const string IncassoStatus_GedeeltelijkVerwerkt = "P";
    public const string IncassoStatus_Verwerkt = "V";

    public const string IncassoDetails_Aangemaakt = "A";
    public const string IncassoDetails_Ontvangen = "O";
    public const string IncassoDetails_Gestorneerd = "S";
    public const string IncassoDetails_OpnieuwAangemaakt = "H";

    //DocumentLocks
    public const byte DL_GEENLOCK = 0;
    /// <summary>
    /// Lock kinds are bytes from 0 to 6, with DL_GEENLOCK at 0 meaning no lock. The byte type
    /// limits any value to 0..255.
    /// </summary>
    public const byte DL_LOCKORDERINVOER = 1;
    public const byte DL_LOCKVERDELING = 2;
    public const byte DL_LOCKAFDRUKKEN = 3;
    public const byte DL_LOCKBESTELLINGEN = 4;
    public const byte DL_LOCKVMPBESTELLEN = 5;
    public const byte DL_LOCKBESTELADVIES = 6;

    //##########################################################
    public const string DocRegel_Artikel = "A";
    public const string DocRegel_PVS = "B";
    public const string DocRegel_Fust = "C";
    public const string DocRegel_DeenseKarRetour = "D";
    public const string DocRegel_EenmaligFV = "E";
    public const string DocRegel_FustHuur = "F";
    public const string DocRegel_Heffing = "H";
    public const string DocRegel_Karren = "K";
    public const string DocRegel_PuntenSaldo = "P";
    public const string DocRegel_FustRetour = "R";
    public const string DocRegel_FustSaldo = "S";
    public const string DocRegel_Tekst = "T";
    public const string DocRegel_DeenseKarUitgifte = "U";
    public const string DocRegel_LabelKostenTotaal = "L";
    public const string DocRegel_ReceptuurArtikel = "G";
    public const string DocRegel_BetalingsConditie = "I";

    //Service contracts
    public const string ContractSoort_Service = "S";
    public const string ContractSoort_Termijn = "T";
    public const string ContractStatus_Actief = "A";
    public const string ContractStatus_Vervallen = "V";
    /// <summary>
    /// Maand is M while Maandelijks is A, and Jaar is J while Jaarlijks is Y, so the two monthly
    /// and the two yearly terms are separate codes.
    /// </summary>
    public const string Termijn_Wekelijks = "W";
    public const string Termijn_Maand = "M";
    public const string Termijn_Maandelijks = "A";
    public const string Termijn_Kwartaal = "K";
    public const string Termijn_Jaar = "J";
    public const string Termijn_Jaarlijks = "Y";

    //Reiskosten crm
    public const string CrmReiskostenGeen = "G";
    public const string CrmReiskostenGarantie = "W";
    public const string CrmReiskostenAfstand = "A";
    public const string CrmReiskostenUren = "U";

    //MeldingType
    public const Int32 MeldingType_Informatief = 0;
    public const Int32 MeldingType_Attentie = 1;
    public const Int32 MeldingType_Waarschuwing = 2;

    /// <summary>
    /// Null until assigned. GeefMelding reaches it through ?., so messages are dropped without
    /// error while it is unset.
    /// </summary>
    public static IMeldingGever meldingGever { get; set; }
    public static IVraagReden vraagReden { get; set; }

    public static DORNEFEN.Interfaces.IMailForm mailForm { get; set; }

    /// <summary>
    /// The same ten characters as MAXSTRING_10.
    /// </summary>
    public const string REGEL_DOCUMENTNR = "zzzzzzzzzz";

    /// <summary>
    /// Each is a lowercase z repeated as many times as the suffix says. In ordinal comparison z
    /// comes after every digit and every ASCII letter, so no string of that length made only of
    /// 0-9, A-Z and a-z sorts above it.
    /// </summary>
    public const string MAXSTRING_10 = "zzzzzzzzzz";
    public const string MAXSTRING_15 = "zzzzzzzzzzzzzzz";
    public const string MAXSTRING_20 = "zzzzzzzzzzzzzzzzzzzz";
    public const string MAXSTRING_26 = "zzzzzzzzzzzzzzzzzzzzzzzzzz";
    public const string MAXSTRING_30 = "zzzzzzzzzzzzzzzzzzzzzzzzzzzzzz";
    public const string MAXSTRING_50 = "zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz";

    /// <summary>
    /// Values run 1 to 21, and no constant here takes 15, so the group has 20 members.
    /// </summary>
    public const int VOORRAADMUTATIE_PRIJSENVOORRAAD = 1;
    public const int VOORRAADMUTATIE_PARTIJEN = 2;
    public const int VOORRAADMUTATIE_PAKBON = 3;
    public const int VOORRAADMUTATIE_FACTUUR = 4;
    public const int VOORRAADMUTATIE_WISSEN = 5;
    public const int VOORRAADMUTATIE_INKOOPORDER = 6;
    public const int VOORRAADMUTATIE_WEBORDER = 7;
    public const int VOORRAADMUTATIE_RETOUREN = 8;
    public const int VOORRAADMUTATIE_VERPLAATSING = 9;
    public const int VOORRAADMUTATIE_NAARVERZAMEL = 10;
    public const int VOORRAADMUTATIE_VERWIJDERDEORDER = 11;
    public const int VOORRAADMUTATIE_RESERVERING = 12;
    public const int VOORRAADMUTATIE_PAKBONTERUGZETTEN = 13;
    public const int VOORRAADMUTATIE_FACTUURTERUGZETTEN = 14;
    public const int VOORRAADMUTATIE_PRODUCTIEORDER = 16;
    public const int VOORRAADMUTATIE_PRODUCTIEORDERCORRECTIE = 17;
    public const int VOORRAADMUTATIE_PRODUCTIEORDERRESERVERING = 18;
    public const int VOORRAADMUTATIE_KASSA = 19;
    public const int VOORRAADMUTATIE_MARKTPLAATSINTERN = 20;
    public const int VOORRAADMUTATIE_HTVERPLAATSING = 21;

    public const int FUSTMUTATIE_BEGINSALDO = 1;
    public const int FUSTMUTATIE_MUTATIE = 2;
    public const int FUSTMUTATIE_VERPLAATSING = 3;
    public const int FUSTMUTATIE_FUSTBON = 4;

    /// <summary>
    /// These three keys feed the FustVoorkeuren list below, in this order.
    /// </summary>
    public const string FustVoorkeur_Geen = "G";
    public const string FustVoorkeur_Eenmalig = "E";
    public const string FustVoorkeur_Meermalig = "M";

    /// <summary>
    /// Backing fields for the lazily built pick lists. Each stays null until its property is first
    /// read, and the list is then kept for the rest of the process.
    /// </summary>
    private static List<KeyValuePair<string, string>> _fustVoorkeuren;
    private static List<KeyValuePair<short, string>> _verkoopprijzen;
    private static List<KeyValuePair<Object, string>> _verpakkingsStaffels;
    private static List<KeyValuePair<string, string>> _verpakkingsTypes;

    /// <summary>
    /// Holds default(DateTime) until assigned. Verwerkingsdatum reads only its date part, so a time
    /// stored here has no effect on that property.
    /// </summary>
    public static DateTime gm_Verwerkingsdatum;

    public const string RelatieGroepTypeDebiteur = "D";
    public const string RelatieGroepTypeCrediteur = "C";

    public const string WebshopDirectAfrekenen_Niet = "N";
    public const string WebshopDirectAfrekenen_Optioneel = "O";
    public const string WebshopDirectAfrekenen_Verplicht = "V";

    public const string BerichtTypeServiceContract = "S";
    public const string BerichtTypeBetalingsHerinnering = "B";
    public const string BerichtTypeFloraConnect = "F";

    public const string WebshopEtiketPrinten_Nooit = "N";
    public const string WebshopEtiketPrinten_StandaardAan = "A";
    public const string WebshopEtiketPrinten_StandaardUit = "U";
    public const string WebshopEtiketPrinten_EigenEan = "E";

    public const string StaffelTypeNieuwePrijs = "P";
    public const string StaffelTypeFormule = "F";

    /// <summary>
    /// Contant is K and Bank is B; none of the five letters repeats.
    /// </summary>
    public const string BETAALWIJZE_CONTANT = "K";
    public const string BETAALWIJZE_CHEQUE = "C";
    public const string BETAALWIJZE_BANK = "B";
    public const string BETAALWIJZE_INCASSO = "I";
    public const string BETAALWIJZE_PIN = "P";

    public const string IncassoFormaat_Bankgiro = "B";
    public const string IncassoFormaat_DanskeBank = "D";
    public const string IncassoFormaat_Sepa = "S";

    public const string VMPBestellen_Niet = "N";
    /// <summary>
    /// Seven distinct letters. Afronden is S and AfrondenCompleet is C, so the two rounding modes
    /// are separate codes.
    /// </summary>
    public const string VMPBestellen_Afronden = "S";
    public const string VMPBestellen_Fiat = "F";
    public const string VMPBestellen_Afdrukken = "A";
    public const string VMPBestellen_Mandje = "M";
    public const string VMPBestellen_RenmerexDirect = "D";
    public const string VMPBestellen_AfrondenCompleet = "C";

    public const string TicketFacturatieTarievenDagType_Werkdag = "W";
    public const string TicketFacturatieTarievenDagType_Zaterdag = "Z";
    public const string TicketFacturatieTarievenDagType_ZonEnFeestdagen = "F";

    public const string TijdSchemaRegelType_Dagelijks = "D";
    /// <summary>
    /// Each "Op" variant is its own code: Dagelijks is D and DagelijksOp is P, Maandelijks is M and
    /// MaandelijksOp is O.
    /// </summary>
    public const string TijdSchemaRegelType_DagelijksOp = "P";
    public const string TijdSchemaRegelType_Wekelijks = "W";
    public const string TijdSchemaRegelType_Maandelijks = "M";
    public const string TijdSchemaRegelType_MaandelijksOp = "O";

    public const string TijdSchemaRegelHerhaalType_Herhaling = "H";
    public const string TijdSchemaRegelHerhaalType_Eenmalig = "E";

    public const string IntervalType_Uur = "U";
    /// <summary>
    /// M means minute in this group, while other groups use M for other values.
    /// </summary>
    public const string IntervalType_Minuut = "M";
    public const string IntervalType_Seconde = "S";

    public const string PlantType_Binnen = "I";
    public const string PlantType_Buiten = "O";

    //Mail
    public const string MailType_SMTP = "S";
    /// <summary>
    /// Each preview type is its base letter followed by P, giving the pairs S/SP, O/OP and M/MP. A
    /// check on the first character alone cannot tell a preview from its base type.
    /// </summary>
    public const string MailType_SMTPPreview = "SP";
    public const string MailType_Outlook = "O";
    public const string MailType_OutlookPreview = "OP";
    public const string MailType_MS365 = "M";
    public const string MailType_MS365Preview = "MP";

    /// <summary>
    /// Most export codes are one letter, but the two UBL 2.1 variants are four characters, U_NL and
    /// U_BE.
    /// </summary>
    public const string UblExportFormaat_Ubl2_1_NL = "U_NL";
    public const string UblExportFormaat_Ubl2_1_BE = "U_BE";
    public const string UblExportFormaat_StratEDI_Eurobaustoff = "B";
    public const string UblExportFormaat_StratEDI_ActivbankBauvista = "A";
    public const string UblExportFormaat_StratEDI = "S";
    public const string UblExportFormaat_EDIFACT = "E";
    public const string UblExportFormaat_FuchsEDI = "F";
    public const string UblExportFormaat_XRechnung = "X";
    public const string WebordersVerzamelen_Niet = "N";
    public const string WebordersVerzamelen_Wel = "W";
    public const string WebordersVerzamelen_PerDag = "D";

    public const string BtwType_Exclusief = "E";
    public const string BtwType_Inclusief = "I";

    public const string ZoekFilter_Bevat = "B";
    public const string ZoekFilter_BegintMet = "M";

    public const string EANVoorkeur_Leverancier = "L";
    public const string EANVoorkeur_Artikel = "A";

    /// <summary>
    /// The main company code is the padded string 001, so it does not equal the number 1 formatted
    /// without padding. HoofdBedrijfsLandcode is a plain static field that can change at run time,
    /// unlike the const and readonly values beside it.
    /// </summary>
    public const string HoofdBedrijfscode = "001";
    public static readonly Guid HoofdBedrijfscodeID = new Guid("9CD1DA76-03BE-4636-8A74-D2A93670802B");
    public static string HoofdBedrijfsLandcode = "NL";

    //#### Exact export ####
    public const int EFP_EXACTGLOBE = 0;
    /// <summary>
    /// Integer codes 0 to 14, each used once.
    /// </summary>
    public const int EFP_KING = 1;
    public const int EFP_SNELSTART = 2;
    public const int EFP_EXACTVWV3 = 3;
    public const int EFP_TWINFIELD = 4;
    public const int EFP_QUADRATUS = 5;
    public const int EFP_EUROFIBO = 6;
    public const int EFP_EXACTONLINE = 7;
    public const int EFP_CASHWEB = 8;
    public const int EFP_DATEV = 9;
    public const int EFP_AUDITACCOUNT = 10;
    public const int EFP_MULTIVERS = 11;
    public const int EFP_AFASONLINE = 12;
    public const int EFP_VISMAONLINE = 13;
    public const int EFP_OCTOPUS = 14;

    public const string EFM_ARTIKELGROEPEN = "A";
    public const string EFM_BTWCODES = "B";
    public const string EFM_DEBITEUREN = "D";
    public const string EFM_INSTELLINGEN = "E";
    //#### Exact export ####

    #region ##### Pakbon #####
    public const string PakketDienstType_Packs = "PKS";
    #endregion
    #region ##### Rapportage #####
    /// <summary>
    /// These are display words, some containing a space or a slash, such as "Datum t/m" and
    /// "Ja/Nee", so a match must use the exact text.
    /// </summary>
    public const string GebrRapportVeldType_Zoek = "Zoek";
    public const string GebrRapportVeldType_Multiselect = "Multiselect";
    public const string GebrRapportVeldType_Datumvan = "Datum van";
    public const string GebrRapportVeldType_Datumtm = "Datum t/m";
    public const string GebrRapportVeldType_Datumtijd = "Datum tijd";
    public const string GebrRapportVeldType_Tekst = "Tekst";
    public const string GebrRapportVeldType_Numeriek = "Numeriek";
    public const string GebrRapportVeldType_Boolean = "Ja/Nee";
    #endregion
    public const Int32 DocumentActie_UBL = 1;
    public const Int32 MailBijlageType_Pdf = 1;
    public const Int32 MailBijlageType_ExportExcel = 2;
    public const Int32 MailBijlageType_ExportUBL = 3;
    public const Int32 MailBijlageType_FloraConnect = 4;
    public const Int32 MailBijlageType_ExtraBijlage = 5;
    public const Int32 ShopActiviteitActie_Bevestigd = 1; 
    public const Int32 ShopActiviteitActie_Afgerond = 2;
    public const Int32 ShopActiviteitActie_Uitgelogd = 3;
    public const Int32 ShopActiviteitActie_Ingelogd = 4;
    public const Int32 ShopActiviteitActie_Mandje = 5;
    public const Int32 ShopActiviteitActie_Offerte = 6;
    public const Int32 ShopActiviteitActie_Favoriet = 7;
    public const Int32 ShopActiviteitActie_Filter = 8;
    public const Int32 ShopActiviteitActie_Pagina = 9;
    public const Int32 ShopActiviteitActie_Vertrekdag = 10;
    public const Int32 ShopActiviteitActie_Weergave = 11;
    public const Int32 ShopActiviteitActie_OrderHistorie = 12;
    public const Int32 ShopActiviteitActie_Afbeelding = 13;

    /// <summary>
    /// This numbering matches ShopPagina only for 1 to 5 and for FactuurHistorie at 8.
    /// OrderHistorie is 9 here but 6 in ShopPagina, so a value from one group cannot be used as the
    /// other.
    /// </summary>
    public const Int32 ShopActiviteitPagina_Home = 1; 
    public const Int32 ShopActiviteitPagina_Aanbod = 2; 
    public const Int32 ShopActiviteitPagina_Special = 3; 
    public const Int32 ShopActiviteitPagina_Mandje = 4; 
    public const Int32 ShopActiviteitPagina_Offerte = 5;
    public const Int32 ShopActiviteitPagina_Custom = 6; 
    public const Int32 ShopActiviteitPagina_FavorietOnderhoud = 7;
    public const Int32 ShopActiviteitPagina_FactuurHistorie = 8;
    public const Int32 ShopActiviteitPagina_OrderHistorie = 9;
    public const Int32 ShopActiviteitPagina_OfferteHistorie = 10;
    public const Int32 ShopActiviteitPagina_Product = 11;

    public const Int32 ShopActiviteitMandje_Add = 1;
    public const Int32 ShopActiviteitMandje_Delete = 2;
    public const Int32 ShopActiviteitMandje_Edit = 3;
    public const Int32 ShopActiviteitMandje_LaadMandje = 4;
    public const Int32 ShopActiviteitMandje_Etiket = 5;

    /// <summary>
    /// These sub-codes restart at 1 and qualify ShopActiviteitMandje_LaadMandje, so 1 here means
    /// LaadMandje again, not Add.
    /// </summary>
    public const Int32 ShopActiviteitMandje_LaadMandje_LaadMandje = 1;
    public const Int32 ShopActiviteitMandje_LaadMandje_SetOrder = 2;

    /// <summary>
    /// The label-edit sub-codes also restart at 1 and belong under ShopActiviteitMandje_Etiket.
    /// </summary>
    public const Int32 ShopActiviteitMandje_EtiketEdit_Print = 1;
    public const Int32 ShopActiviteitMandje_EtiketEdit_Valuta = 2;
    public const Int32 ShopActiviteitMandje_EtiketEdit_Barcode = 3;
    public const Int32 ShopActiviteitMandje_EtiketEdit_Prijs = 4;
    public const Int32 ShopActiviteitMandje_EtiketEdit_Code = 5;
    public const Int32 ShopActiviteitMandje_EtiketEdit_Omschrijving = 6;
    public const Int32 ShopActiviteitMandje_EtiketEdit_Type = 7;
    public const Int32 ShopActiviteitMandje_EtiketEdit_Opmerking = 8;

    public const Int32 ShopActiviteitOfferte_Add = 1;
    public const Int32 ShopActiviteitOfferte_Delete = 2;
    public const Int32 ShopActiviteitOfferte_OpslagToepassen = 3;
    public const Int32 ShopActiviteitOfferte_Download = 4;
    public const Int32 ShopActiviteitOfferte_Export = 5;
    public const Int32 ShopActiviteitOfferte_NaarMandje = 6;

    public const Int32 ShopActiviteitFavoriet_Add = 1;
    public const Int32 ShopActiviteitFavoriet_Delete = 2;
    public const Int32 ShopActiviteitFavoriet_Verplaats = 3;

    public const Int32 ShopActiviteitWeergave_Blok = 1;
    public const Int32 ShopActiviteitWeergave_Lijst = 2;
    public const Int32 ShopActiviteitWeergave_Groot = 3;
    public const Int32 ShopActiviteitWeergave_Regel = 4;
    public const Int32 ShopActiviteitWeergave_MultiSelectAan = 5;
    public const Int32 ShopActiviteitWeergave_MultiSelectUit = 6;
    public const Int32 ShopActiviteitWeergave_KlapIn = 7;
    public const Int32 ShopActiviteitWeergave_KlapUit = 8;

    public const Int32 ShopActiviteitOrderHistorie_Zoeken = 1;
    public const Int32 ShopActiviteitOrderHistorie_Toevoegen = 2;
    public const Int32 ShopActiviteitOrderHistorie_Download = 3;

    public const Int32 ShopActiviteitAfbeelding_Hover = 1;
    public const Int32 ShopActiviteitAfbeelding_Popup = 2;

    /// <summary>
    /// Declared static without readonly, so any code can reassign these Guids, and comparisons see
    /// whatever value is current.
    /// </summary>
    public static Guid ShopActiviteitWeergave_Klap_Mandje = new Guid("8885CBB0-E7D2-4E45-8982-B284012F0AF9");
    public static Guid ShopActiviteitWeergave_Klap_Filters = new Guid("1E62C109-7604-4459-A462-09F3ADC0DB97");
    public static Guid ShopActiviteitWeergave_Klap_Groepen = new Guid("D421E1F6-E86B-4802-8D05-04313903259A");
    public static Guid ShopActiviteitWeergave_Klap_Kwekers = new Guid("7AE90B48-466D-4DBC-83F5-4420D4699E89");
    public static Guid ShopActiviteitWeergave_Klap_Markering = new Guid("197A1F0D-60A2-4096-8CDD-CE1F2D6D402F");

    public const string ShopFavorietenToestaan_Ja = "J";
    public const string ShopFavorietenToestaan_Nee = "N";
    public const string ShopFavorietenToestaan_PerKlant = "K";

    /// <summary>
    /// Whole words, unlike the integer ShopActiviteitWeergave codes for the same view kinds.
    /// </summary>
    public const string ShopStandaardWeergave_Blok = "Blok";
    public const string ShopStandaardWeergave_Lijst = "Lijst";
    public const string ShopStandaardWeergave_Groot = "Groot";
    public const string ShopStandaardWeergave_Regel = "Regel";

    public const Int32 ShopPagina_Home = 1;
    public const Int32 ShopPagina_Aanbod = 2;
    public const Int32 ShopPagina_Special = 3;
    public const Int32 ShopPagina_Mandje = 4;
    public const Int32 ShopPagina_Offerte = 5;
    public const Int32 ShopPagina_OrderHistorie = 6;
    public const Int32 ShopPagina_OfferteHistorie = 7;
    public const Int32 ShopPagina_FactuurHistorie = 8;
    public static bool IsDebug = false;
    /// <summary>
    /// ConcurrentDictionary lets several threads add and look up entries by name. The FunctieLog
    /// objects it holds are plain classes, so changes to their properties are not coordinated by
    /// the dictionary.
    /// </summary>
    public static ConcurrentDictionary<string, FunctieLog> FunctieLogs = new ConcurrentDictionary<string, FunctieLog>();

    /// <summary>
    /// This is the Win32 message that turns a window's redrawing off when wParam is 0 and back on
    /// when it is nonzero; it is sent through SendMessage below.
    /// </summary>
    public const Int32 WM_SETREDRAW = 0x000B;
    public const Int32 Beschikbaarheid_repeatingYear = 9998;

    public const int fontWidth = 5;
    public const int fontBoldWidth = 7;
    public const int rowHeight = 24;

    public const String RenmerexSyncRServiceNaam = "RenmerexSyncR";
    /// <summary>
    /// All managers start null, and GetRes returns the key itself until the manager for the active
    /// language is assigned. GetRes never selects gm_resStrings or gm_resIcons.
    /// </summary>
    public static ResourceManager gm_resStrings = null;
    public static ResourceManager gm_resStringsNL = null;
    public static ResourceManager gm_resStringsDE = null;
    public static ResourceManager gm_resStringsEN = null;
    public static ResourceManager gm_resStringsFR = null;
    public static ResourceManager gm_resStringsRU = null;
    public static ResourceManager gm_resStringsES = null;
    public static ResourceManager gm_resStringsPT = null;
    public static ResourceManager gm_resStringsRO = null;
    public static ResourceManager gm_resStringsNO = null;
    public static ResourceManager gm_resStringsSE = null;
    public static ResourceManager gm_resIcons = null;


    public static string gm_AppPath = "";
    public static string gm_TempPath = "";
    /// <summary>
    /// The language GetRes uses when no code is passed. It must be one of the ten uppercase codes
    /// GetRes knows, or every lookup returns the key.
    /// </summary>
    public static string gm_Taal = "NL";
    public static string gm_KortingsBerekening = "I";
    public static bool gm_noSqlDependency = false;
    public static SqlAdmin gm_SqlAdmin = new SqlAdmin();
    /// <summary>
    /// Starts far in the past, so the first interactive ShowError read returns true.
    /// </summary>
    public static DateTime gm_LastError = new DateTime(2001, 1, 1);
    /// <summary>
    /// A separate value from DateTime.MinValue, which is earlier, so a test against one will not
    /// match the other.
    /// </summary>
    public static DateTime DateTime_MinValue = new DateTime(1900, 1, 1, 0, 0, 0);
    public static string gm_AppTitle = "Nevolution™ 2.0";
    public static string gm_DBServer = "";
    public static string gm_CurrentAdmin = "";
    public static string gm_CurrentAdminDecription = "";
    public static bool gm_IntegratedSecurity = true;
    public static string gm_DBUsername = "";
    public static string gm_DBPassword = "";
    public static int gm_DBVersie = 0;



    public static readonly string gm_ArchdbPrefix = @"zzArch_";
    public static string gm_domainUser = "";

    /// <summary>
    /// Backing field for gm_Username; null until the first read or assignment.
    /// </summary>
    private static string m_Username = null;

    public static string TokenFile = "";
    public static readonly string CLIENT_ID = "YOUR_CLIENT_ID";
    public static readonly string CLIENT_SECRET = "YOUR_CLIENT_SECRET";
    public static readonly string REDIRECT_URI = "urn:ietf:wg:oauth:2.0:oob";

    public static readonly Guid HTIntern = new Guid("A7B9BCCC-08E4-4020-9CCF-315E8ACA6181");
    public static readonly Guid StandaardDebiteur = new Guid("519C8441-1B4C-4C46-BED9-D40D230EB179");
    public static readonly Guid StandaardCrediteur = new Guid("9462D10E-EC96-4570-B2DB-FF1C07C5E760");
    public static readonly Guid RelatieType_Klanten = new Guid("e207edcb-7187-4e94-918d-b60641dd0ca0");
    public static readonly Guid RelatieType_Crediteuren = new Guid("8118d0e6-18ff-46e4-b0ba-bf98bac19b43");

    /// <summary>
    /// P/Invoke into user32 SendMessage with int parameters. The call blocks until the target
    /// window's procedure has handled the message.
    /// </summary>
    [DllImport("user32", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
    public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

    /// <summary>
    /// Looks up ID in the ResourceManager chosen by language code; an empty Taal means gm_Taal.
    /// With no manager, ID comes back unchanged. DebuggerStepThrough makes the debugger step over
    /// this method.
    /// </summary>
    [DebuggerStepThrough]
    public static string GetRes(string ID, string Taal = "")
    {
      string resultaat = ID;
      // Only an exact empty string triggers the default. A null Taal matches no case in the
      // switch, so ID is returned.
      if (Taal == "")
        Taal = gm_Taal;

      ResourceManager resManager = null;
      // The match is exact and case sensitive. Only the ten codes listed here select a manager;
      // any other code, such as "nl", leaves resManager null, and the key is returned.
      switch (Taal)
      {
        case "NL":
          resManager = gm_resStringsNL;
          break;
        case "DE":
          resManager = gm_resStringsDE;
          break;
        case "EN":
          resManager = gm_resStringsEN;
          break;
        case "FR":
          resManager = gm_resStringsFR;
          break;
        case "ES":
          resManager = gm_resStringsES;
          break;
        case "PT":
          resManager = gm_resStringsPT;
          break;
        case "RO":
          resManager = gm_resStringsRO;
          break;
        case "NO":
          resManager = gm_resStringsNO;
          break;
        case "SE":
          resManager = gm_resStringsSE;
          break;
        case "RU":
          resManager = gm_resStringsRU;
          break;
      }

      // ResourceManager.GetString returns null for a key it does not hold, so a known language
      // with an unknown ID yields null, not the ID.
      if (resManager != null)
        resultaat = resManager.GetString(ID);
      return resultaat;
    }

    /// <summary>
    /// Accepts ASCII only: accented letters and non-Latin digits return false, unlike
    /// char.IsLetterOrDigit, so strInc and strDec pass over them and leave them as they are.
    /// </summary>
    private static bool IsAlfaNumeriek(char teken)
    {
      return (teken >= '0' && teken <= '9') || (teken >= 'A' && teken <= 'Z') || (teken >= 'a' && teken <= 'z');
    }

    /// <summary>
    /// Adds one to the rightmost alphanumeric character and carries leftward: 9 wraps to 0, Z to A
    /// and z to a, and then the next alphanumeric to the left is stepped. Other characters are
    /// skipped and kept. Examples: A9 becomes B0, AB-19 becomes AB-20, and 99 becomes 100. An empty
    /// string comes back empty.
    /// </summary>
    public static string strInc(string str)
    {
      // Cleared once a character is stepped without wrapping. Later iterations then skip, so only
      // the carry chain changes.
      bool doorgaan = true;
      char[] tekens = str.ToCharArray();
      for (int i = tekens.Length - 1; i >= 0; i--)
      {
        if (!doorgaan || !IsAlfaNumeriek(tekens[i]))
          continue;

        // The i > 0 guard limits the plain wrap to inner positions. A 9 in the first position has
        // nowhere to carry, so the next branch widens the string instead.
        if (tekens[i] == '9' && i > 0)
          tekens[i] = '0';
        else if (tekens[i] == '9' && i == 0)
        {
          tekens[i] = '0';
          // tekens[0] was just set to 0, so for 999 the array reads 000 and the result becomes
          // 1000.
          tekens = string.Format("1{0}", new string(tekens)).ToCharArray();
          break;
        }
        else if (tekens[i] == 'Z' && i > 0)
          tekens[i] = 'A';
        else if (tekens[i] == 'z' && i > 0)
          tekens[i] = 'a';
        else
        {
          doorgaan = false;
          // Incrementing a char moves it to the next code point, so 0 to 8, A to Y and a to y stay
          // within their class. This branch ends the carry.
          tekens[i]++;
        }
      }
      return new string(tekens);
    }

    /// <summary>
    /// Mirrors strInc: it subtracts one from the rightmost alphanumeric and borrows leftward,
    /// wrapping 0 to 9, A to Z and a to z. Examples: B0 becomes A9, and AB-20 becomes AB-19.
    /// </summary>
    public static string strDec(string str)
    {
      bool doorgaan = true;
      char[] tekens = str.ToCharArray();
      try
      {
        // All non-digits are removed first, and the rest must parse as an int. With no digits, as
        // in ABC, or with more digits than an int can hold, such as 12345678901, the input comes
        // back unchanged.
        string cijfers = Regex.Replace(str, "[^\\d]", "");
        if (!int.TryParse(cijfers, out _))
          return str;
      }
      catch (Exception)
      {
      }

      for (int i = tekens.Length - 1; i >= 0; i--)
      {
        if (!doorgaan || !IsAlfaNumeriek(tekens[i]))
          continue;

        if (tekens[i] == '0' && i > 0)
          tekens[i] = '9';
        else if (tekens[i] == '0' && i == 0)
        {
          // A 0 in the first position ends the loop without touching it, so 0 comes back as 0. By
          // contrast, 10 becomes 09 through the normal borrow, and the leading zero is kept.
          break;
        }
        else if (tekens[i] == 'A' && i > 0)
          tekens[i] = 'Z';
        else if (tekens[i] == 'a' && i > 0)
          tekens[i] = 'z';
        else
        {
          doorgaan = false;
          tekens[i]--;
        }
      }
      return new string(tekens);
    }

    /// <summary>
    /// Forwards to meldingGever. While that is null, the call returns without showing anything or
    /// throwing.
    /// </summary>
    public static void GeefMelding(string title, string meldingen, bool bWarningIcon, bool vraag = false)
    {
      meldingGever?.GeefMelding(title, meldingen, bWarningIcon, vraag);
    }

    public static bool CheckUserPermissions()
      {
        #region
      try
        {
        return true;
        }
      catch
        {
        return false;
        }
      #endregion
      }

    /// <summary>
    /// Keeps only the ASCII digits 0 to 9, so "NL-12 34" gives "1234". Regex.Replace throws
    /// ArgumentNullException for a null input.
    /// </summary>
    public static string StripAlha(string input)
    {
      return Regex.Replace(input, "[^0-9]", "");
    }
    /// <summary>
    /// Falls back to Environment.UserName whenever the stored name is null or empty. Assigning null
    /// or "" therefore makes the next read store and return the operating-system user name again.
    /// </summary>
    public static string gm_Username
    {
      get
      {
        if (string.IsNullOrEmpty(m_Username))
          m_Username = System.Environment.UserName;
        return m_Username;
      }
      set { m_Username = value; }
    }

    /// <summary>
    /// Returns false in non-interactive processes. Otherwise it returns true at most once per
    /// 30-second quiet period: reads at 0, 20 and 45 seconds give true, false, false, because 45 is
    /// only 25 seconds after the read at 20.
    /// </summary>
    public static bool ShowError
    {
      get
      {
        if (!Environment.UserInteractive) return false;
        bool RetVal = true;
        if (DateTime.Now.Subtract(gm_LastError).TotalSeconds < 30)
          RetVal = false;
        // The timestamp is taken on both outcomes. If it were set only when returning true, the
        // window would run from the last shown error instead.
        gm_LastError = DateTime.Now;
        return RetVal;
      }
    }

    #region ##### Nevoinstellingen ####
    /// <summary>
    /// Each OPT_ property returns the same-named member of Opties at the moment of the call.
    /// Nothing is cached here, so a change in Opties shows at once.
    /// </summary>
    public static bool OPT_READONLY
    {
      get
      {
        return Opties.OPT_READONLY;
      }
    }
    public static bool OPT_HALVERKOOP
    {
      get
      {
        return Opties.OPT_HALVERKOOP;
      }
    }
    public static bool OPT_RECHTEN
    {
      get
      {
        return Opties.OPT_RECHTEN;
      }
    }
    public static bool OPT_STANDARDMODE
    {
      get
      {
        return Opties.OPT_STANDARDMODE;
      }
    }
    public static bool OPT_NOHTMODE
    {
      get
      {
        return Opties.OPT_NOHTMODE;
      }
    }
    public static bool OPT_EXPORTFIN
    {
      get
      {
        return Opties.OPT_EXPORTFIN;
      }
    }
    public static bool OPT_VOORRAAD
    {
      get
      {
        return Opties.OPT_VOORRAAD;
      }
    }
    public static bool OPT_XXX1
    {
      get
      {
        return Opties.OPT_XXX1;
      }
    }
    public static bool OPT_GRENSFACTUREN
    {
      get
      {
        return Opties.OPT_GRENSFACTUREN;
      }
    }
    public static bool OPT_MEARTOMS
    {
      get
      {
        return Opties.OPT_MEARTOMS;
      }
    }
    public static bool OPT_ARTIKELKENMERKEN
    {
      get
      {
        return Opties.OPT_ARTIKELKENMERKEN;
      }
    }
    public static bool OPT_FUSTADMINISTRATIE
    {
      get
      {
        return Opties.OPT_FUSTADMINISTRATIE;
      }
    }
    public static bool OPT_REPLICATIE
    {
      get
      {
        return Opties.OPT_REPLICATIE;
      }
    }
    public static bool OPT_TERMINALCLIENT
    {
      get
      {
        return Opties.OPT_TERMINALCLIENT;
      }
    }
    public static bool OPT_MAATWERK
    {
      get
      {
        return Opties.OPT_MAATWERK;
      }
    }
    public static bool OPT_INCASSO
    {
      get
      {
        return Opties.OPT_INCASSO;
      }
    }
    public static bool OPT_XXX2
    {
      get
      {
        return Opties.OPT_XXX2;
      }
    }
    public static bool OPT_INKOOP
    {
      get
      {
        return Opties.OPT_INKOOP;
      }
    }
    public static bool OPT_STATISTIEKAANGIFTE
    {
      get
      {
        return Opties.OPT_STATISTIEKAANGIFTE;
      }
    }
    public static bool OPT_OVERGAVE
    {
      get
      {
        return Opties.OPT_OVERGAVE;
      }
    }
    public static bool OPT_WEBSHOP
    {
      get
      {
        return Opties.OPT_WEBSHOP;
      }
    }
    public static bool OPT_ARTIKELCODESKLANTEN
    {
      get
      {
        return Opties.OPT_ARTIKELCODESKLANTEN;
      }
    }
    public static bool OPT_FLORIDATA_AANGIFTE
    {
      get
      {
        return Opties.OPT_FLORIDATA_AANGIFTE;
      }
    }
    public static bool OPT_XXX3
    {
      get
      {
        return Opties.OPT_XXX3;
      }
    }
    public static bool OPT_INTERN
    {
      get
      {
        return Opties.OPT_INTERN;
      }
    }
    public static bool OPT_POS
    {
      get
      {
        return Opties.OPT_POS;
      }
    }
    public static bool OPT_ORDERIMPORT
    {
      get
      {
        return Opties.OPT_ORDERIMPORT;
      }
    }
    public static bool OPT_IDEVStatistiek
    {
      get
      {
        return Opties.OPT_IDEVStatistiek;
      }
    }
    public static bool OPT_CONTRACT
    {
      get
      {
        return Opties.OPT_CONTRACT;
      }
    }
    public static bool OPT_CRM
    {
      get
      {
        return Opties.OPT_CRM;
      }
    }
    public static bool OPT_PRODUCTIE
    {
      get
      {
        return Opties.OPT_PRODUCTIE;
      }
    }
    public static bool OPT_VERDELEN
    {
      get
      {
        return Opties.OPT_VERDELEN;
      }
    }
    public static bool OPT_PRIJSLIJSTEN
    {
      get
      {
        return Opties.OPT_PRIJSLIJSTEN;
      }
    }
    public static bool OPT_ETRADE
    {
      get
      {
        return Opties.OPT_ETRADE;
      }
    }

    public static bool OPT_ECERT
    {
      get
      {
        return Opties.OPT_ECERT;
      }
    }
    #endregion

    /// <summary>
    /// If gm_Verwerkingsdatum holds some day at midnight and the clock reads 14:30, the result is
    /// that day at 14:30.
    /// </summary>
    public static DateTime Verwerkingsdatum //Actuele verwerkingstijd
    {
      // Only the year, month and day of gm_Verwerkingsdatum are used, and any time part it holds
      // is discarded. DateTime.Now is read once, so the time components come from one moment.
      get { return new DateTime(gm_Verwerkingsdatum.Year, gm_Verwerkingsdatum.Month, gm_Verwerkingsdatum.Day).Add(DateTime.Now.TimeOfDay); }
    }

    #region ##### HerstartTimer #####
    /// <summary>
    /// Created with a callback but no due time or period, so it does not fire until StartCleanup
    /// calls Change.
    /// </summary>
    private static Timer _timerCleanup = new Timer(new TimerCallback(DoCleanup));

    /// <summary>
    /// Arms the timer to fire once after the given number of seconds; -1 is Timeout.Infinite, so
    /// there is no repeat. A call made before it fires replaces the pending due time: two calls
    /// five seconds apart with the default 10 run one cleanup, ten seconds after the second call.
    /// 1000 * seconden is int arithmetic, so values above 2147483 overflow.
    /// </summary>
    public static void StartCleanup(int seconden = 10)
    {


      _timerCleanup.Change(1000 * seconden, -1);
    }
    #endregion
    /// <summary>
    /// Runs on a timer thread. It disables the timer, then hands the work to the thread pool so the
    /// callback returns at once. The task forces three full, blocking, compacting collections.
    /// CompactOnce is set before each one because the runtime resets it after the next blocking
    /// full collection, so the large object heap is compacted every time.
    /// </summary>
    private static void DoCleanup(object state)
    {
      _timerCleanup.Change(-1, -1);

      Task.Run(async () =>
      {
        var memVoor = GetMem();

        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
        // LatencyMode is set to Batch and not restored here, so it stays in force for the process
        // after the cleanup.
        GCSettings.LatencyMode = GCLatencyMode.Batch;
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: true);
        await Task.Delay(1000);
        // Waits for the finalizers queued by the collection. Objects those finalizers release only
        // become collectable in a later GC.Collect, which the following passes provide.
        GC.WaitForPendingFinalizers();

        await Task.Delay(1000);

        // CompactOnce is set again because the setting reverted after the previous blocking full
        // collection.
        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
        GCSettings.LatencyMode = GCLatencyMode.Batch;
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: true);
        await Task.Delay(1000);
        GC.WaitForPendingFinalizers();

        await Task.Delay(1000);

        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
        GCSettings.LatencyMode = GCLatencyMode.Batch;
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: true);

        var memNa = GetMem();
        // Logs at Debug level through the LoggerFactory field as it stands now. A factory with no
        // providers, or a filter that excludes Debug, drops the message.
        LoggerFactory.CreateLogger("default").LogDebug("Cleanup: Memory voor: " + memVoor + ", Memory na: " + memNa);
      });
    }

    /// <summary>
    /// Turns the private memory of the current process into decimal megabytes, floored and padded
    /// to at least four digits with an M suffix. For example, 523,400,000 bytes gives 523.4,
    /// floored to 523 and written as 0523M. Above 9999 the number just grows, as in 12345M.
    /// </summary>
    private static string GetMem()
    {
      double mem = 0;
      // Process implements IDisposable, and the using block releases its handle after the single
      // read.
      using (Process proc = Process.GetCurrentProcess())
      {
        // Dividing by 1e6 gives decimal megabytes, not units of 1,048,576 bytes.
        mem = proc.PrivateMemorySize64 / 1e+6;
      }

      // Math.Floor drops the fraction before conversion, so 523.9 also gives 523.
      int nr = System.Math.Floor(mem).NaarInt();

      return nr.ToString("0000") + "M";
    }

    /// <summary>
    /// Built on first read from the three FustVoorkeur codes, paired with GetRes texts in the
    /// language active at that moment, then cached. A later change of gm_Taal does not refresh the
    /// texts. Every caller gets the same List instance, so a change made by one caller is seen by
    /// all.
    /// </summary>
    public static List<KeyValuePair<string, string>> FustVoorkeuren
      {
      get
        {
        if (_fustVoorkeuren == null)
          _fustVoorkeuren = new List<KeyValuePair<string, string>>()
            {
            new KeyValuePair<string, string>(FustVoorkeur_Geen, GetRes("S01451")),
            new KeyValuePair<string, string>(FustVoorkeur_Eenmalig, GetRes("S02210")),
            new KeyValuePair<string, string>(FustVoorkeur_Meermalig, GetRes("S02209"))
            };
        return _fustVoorkeuren;
        }
      }

    /// <summary>
    /// Three entries keyed 1 to 3 as short. Each label is the S00057 text followed by a space and
    /// the key, so key 2 gets that text plus " 2". The list is cached like FustVoorkeuren.
    /// </summary>
    public static List<KeyValuePair<short, string>> Verkoopprijzen
      {
      get
        {
        if (_verkoopprijzen == null)
          _verkoopprijzen = new List<KeyValuePair<short, string>>()
            {
            new KeyValuePair<short, string>(1, GetRes("S00057") + " 1"),
            new KeyValuePair<short, string>(2, GetRes("S00057") + " 2"),
            new KeyValuePair<short, string>(3, GetRes("S00057") + " 3")
            };
        return _verkoopprijzen;
        }
      }

    /// <summary>
    /// Keys are object so the first entry can be DBNull.Value for "no packaging tier", next to the
    /// int types 2 to 5. The ints are boxed, so comparing a key with == against an int uses
    /// reference equality and fails; Equals compares the values.
    /// </summary>
    public static List<KeyValuePair<object, string>> VerpakkingsStaffels
      {
      get
        {
        if (_verpakkingsStaffels == null)
          _verpakkingsStaffels = new List<KeyValuePair<object, string>>()
            {
            new KeyValuePair<object, string>(DBNull.Value, GetRes("S01451")),
            new KeyValuePair<object, string>(VerpakkingsType_Bos, GetRes("S02118")),
            new KeyValuePair<object, string>(VerpakkingsType_Fust, GetRes("S00092")),
            new KeyValuePair<object, string>(VerpakkingsType_Laag, GetRes("S03969")),
            new KeyValuePair<object, string>(VerpakkingsType_Kar, GetRes("S03368"))
              
            };
        return _verpakkingsStaffels;
        }
      }

    /// <summary>
    /// Uses the same labels as VerpakkingsStaffels for Bos, Fust, Laag and Kar, keyed by the
    /// letters B, F, L and K, plus S with its own text. These string keys are not the integer
    /// VerpakkingsType constants.
    /// </summary>
    public static List<KeyValuePair<string, string>> VerpakkingsTypes
      {
      get
        {
        if (_verpakkingsTypes == null)
          _verpakkingsTypes = new List<KeyValuePair<string, string>>()
            {
            new KeyValuePair<string, string>("S", GetRes("S01234")),
            new KeyValuePair<string, string>("B", GetRes("S02118")),
            new KeyValuePair<string, string>("F", GetRes("S00092")),
            new KeyValuePair<string, string>("L", GetRes("S03969")),
            new KeyValuePair<string, string>("K", GetRes("S03368"))
              
            };
        return _verpakkingsTypes;
        }
      }
    #region ##### Documentsoorten #####
    /// <summary>
    /// Unlike the readonly Guid fields further down, these document-type Guids can be reassigned by
    /// any code.
    /// </summary>
    public static Guid DocType_Offerte = new Guid("7833846E-DB47-4A9A-B7DA-90D86F522111");
    public static Guid DocType_Order = new Guid("CEB72A18-C79F-463E-B69C-28329F733ADB");
    public static Guid DocType_Verdeelorder = new Guid("3586D86A-B0C6-44C2-91C8-9089F1C588D5");
    public static Guid DocType_Weborder = new Guid("75D0F5A6-F381-4221-8597-ED88CA9B1366");
    public static Guid DocType_Orderbevestiging = new Guid("124BDF5D-AC6A-4743-BA43-5174D13F2B0D");
    public static Guid DocType_Pakbon = new Guid("A53D6BC5-844F-410A-8F0C-BD74969DFC10");
    public static Guid DocType_Factuur = new Guid("9B41D142-9F9A-4BC5-9B90-6A3D4E859F83");
    public static Guid DocType_Grensfactuur = new Guid("C9E56E21-FD26-4E73-B78A-DF367FC230FF");
    public static Guid DocType_Overgegeven = new Guid("2F38DE5B-F45F-4CC4-B815-7B5D37FE9CCF");
    public static Guid DocType_Mandje = new Guid("30C794B8-B3D5-4457-AC38-67632CA192F6");

    public static Guid DocType_Bestelling = new Guid("BED35A0B-1870-4B82-8D11-C7963F75A23F");

    public static Guid DocType_Ontvangst = new Guid("5AA58AD4-D57C-49F6-AC08-E152F93C81EA");
    public static Guid DocType_Inkoopfactuur = new Guid("F14E5145-348C-439C-A3AD-5A03FAC8C883");
    public static Guid DocType_ProductieOrder = new Guid("97FC8ED6-979F-43CA-91ED-0FD607249BA3");
    public static Guid DocType_AfnemerFactuur = new Guid("32A43AD8-746F-4CD7-9151-2565C2B15156");
    public static Guid DocType_eTradeOrder = new Guid("E3586048-5B63-4229-843A-B21FA6CBA813");
    public static Guid DocType_Aanbieding = new Guid("132A01B5-6C84-4804-94A7-267BF4CD6F6D");
    public static Guid DocType_FloraHollandInvoice = new Guid("37BE7AE4-BB76-4A7A-A83F-09F8C9E64455");
    public static Guid DocType_Raaplijst = new Guid("863B587B-BC38-4E9B-BD28-E2CD11C6B832");
    public static Guid DocType_ProductieRaaplijst = new Guid("2B18794D-0553-4460-ACAF-3536A7145CE7");

 

    /// <summary>
    /// These are static strings, not const, so they cannot serve as case labels in a switch.
    /// </summary>
    public static string EosDocStatus_MoetAanmaken = "M";
    public static string EosDocStatus_Initieel = "I";
    public static string EosDocStatus_Aangemaakt = "A";
    public static string EosDocStatus_Verzonden = "V";
    public static string EosDocStatus_Ontvangen = "O";
    public static string EosDocStatus_Klaar = "K";

    #endregion
    #region ##### Documentgroeptypen #####
    public static Guid DocGroup_Standaard = new Guid("8bafc628-f8a0-4660-8b7d-72f2602ef5cd");
    public static Guid DocGroup_Lijn = new Guid("06D0B021-3481-44BA-8ACC-D7E1CF0E80BA");
    public static Guid DocGroup_Hal = new Guid("B24F94F0-3C98-4C8E-9BC9-F2F2CE6ECDDC");
    #endregion
    #region ##### Benelux #####
    public static string StandaardValutaCode = "EUR";
    #endregion
    #region ##### SALESINVOICETYPES #####
    /// <summary>
    /// Plain static short fields, not const, so they can be reassigned and cannot serve as case
    /// labels.
    /// </summary>
    public static short TRANSACTIE_FACTUUR = 0;
    public static short TRANSACTIE_BETALING = 1;
    public static short TRANSACTIE_KOERSVERSCHIL = 2;
    public static short TRANSACTIE_POSEXTRAPIN = 3;
    #endregion
    #region ##### VOORUITONTVANGST #####
    /// <summary>
    /// Like the transaction types, these are mutable static shorts rather than constants.
    /// </summary>
    public static short ONTVANGST_VOORUIT = 0;
    public static short ONTVANGST_AFREKENING = 1;
    public static short ONTVANGST_CREDIT = 2;
    #endregion
    #region ##### Magic values #####
    /// <summary>
    /// StaffelprijsTmMax
    /// </summary>
    public static readonly decimal StaffelPrijsTmMax = 999999;
    #endregion
    #region ##### Medewerkers #####

    public static readonly Guid Medewerker_ADMIN = new Guid("00A2C5F6-E8BF-4AF0-AC29-CB83EBD85C7A");
    public static readonly Guid Medewerker_STRATIE = new Guid("5DC44AD9-3FDF-462A-AEB0-51838430B8ED");
    public static readonly Guid Medewerker_MANAGE = new Guid("01E1DEB3-A17B-4A67-85B7-E447941B0BAF");
    public static readonly Guid Medewerker_MEDEW = new Guid("8A6A2C2D-B0B6-445A-95A9-E01D6B3CB77A");
    #endregion
    #region ##### Verlof #####

    public static readonly Guid Verlof_VAK = new Guid("FF962179-CF26-4A44-9D1F-DBD44AB5310F");
    public static readonly Guid Verlof_ZIEK = new Guid("A0266FAB-F75F-4CC7-878D-7B249310405E");
    public static readonly Guid Verlof_SALDO = new Guid("5BD8A1F7-48DA-42BD-89BC-3ADBF13030CD");
    public static readonly Guid Verlof_VRIJ = new Guid("0516EADC-68B6-4C8D-9F8A-9F442BD34D98");
    #endregion
    #region ##### VerlofRegistratieStatus

    public static readonly int VerlofRegistratieStatus_WordtBehandeld = 0;
    public static readonly int VerlofRegistratieStatus_Geaccepteerd = 1;
    public static readonly int VerlofRegistratieStatus_Afgewezen = 2;
    #endregion

    #region ###### WorkflowTypen ########

    /// <summary>
    /// Declared static readonly char rather than const, so these work in comparisons but not as
    /// case labels.
    /// </summary>
    public static readonly Char WorkFlowType_Verlof = 'V';
    public static readonly Char WorkFlowType_Ticket = 'T';

    #endregion
    #region ###### WorkflowStapStatusTypen ########

    public static readonly String WorkFlowStapStatusType_Guid = "Guid";
    public static readonly String WorkFlowStapStatusType_Integer = "Integer";
    public static readonly String WorkFlowStapStatusType_String = "String";
    #endregion

    /// <summary>
    /// A new LoggerFactory starts with no providers, so its loggers write nothing until a provider
    /// is added or this field is replaced. DoCleanup reads this field when it logs, so a
    /// replacement made before then is used.
    /// </summary>
    public static ILoggerFactory LoggerFactory = new LoggerFactory();

    #region ##### ServiceTaakTypen #####

    public static readonly Guid ServiceTaak_Vmp = new Guid("4966D842-A6BA-48FB-93A2-DEA36E30BE0F");
    public static readonly Guid ServiceTaak_ShopSync = new Guid("F52C8A1F-89BC-42B7-BE46-4F3504518B44");
    public static readonly Guid ServiceTaak_EdiMail = new Guid("B14578A9-29E2-4004-8C7B-C6480655E6A4");
    public static readonly Guid ServiceTaak_Floricode = new Guid("93E931F4-0712-4733-973A-B739AE93C933");
    public static readonly Guid ServiceTaak_Floriday = new Guid("77EC5ABC-6CF6-43AE-BB3A-B6B20C226154");
    public static readonly Guid ServiceTaak_FloridayOrders = new Guid("A5FD87C5-733F-4464-9B7E-824D52F4BA74");
    public static readonly Guid ServiceTaak_PelvirelIntern = new Guid("C8706D68-B126-4E16-87DD-7368D0326C12");
    public static readonly Guid ServiceTaak_Phc = new Guid("07280B0D-E741-4691-83B1-C665C3F3114C");
    public static readonly Guid ServiceTaak_Contracten = new Guid("A4C96A5C-AAB6-4080-B828-7209E0D1F1CA");
    public static readonly Guid ServiceTaak_SmartBill = new Guid("F120CECF-73EC-4A27-B289-9B8F0B6205A8");
    public static readonly Guid ServiceTaak_ExportFinancieel = new Guid("F63490F4-6565-40AD-A57F-4FE9C10FEA8F");
    public static readonly Guid ServiceTaak_AfstemmenOpenPosten = new Guid("0BE22742-D664-489F-903A-9DF34AA07D75");
    public static readonly Guid ServiceTaak_CnC = new Guid("D0C156C2-3AD8-4264-BF29-3BDA9D8760D0");
    public static readonly Guid ServiceTaak_Peppol = new Guid("6B2901E1-B4C3-446D-B252-ECDB05EFCBC5");
    #endregion

    #region ##### LeverancierTypen #####
    public static readonly Guid LeverancierType_Leverancier = new Guid("237591AE-5827-40AE-A135-957CF1AE3DA1");
    public static readonly Guid LeverancierType_Transporteur = new Guid("C122D011-574D-431D-9A69-4ABF41558A20");
    public static readonly Guid LeverancierType_Exporteur = new Guid("9FE4B713-1C40-4083-88A0-99AEBE742FFC");
    #endregion

    #region ### Magic values ShopAanbieders ###

    public static Guid Aanbieder_4Attention = new Guid("CDA0CBB1-BE5A-458D-B2E3-36EF70E388D2");
    public static Guid Aanbieder_Dalretro = new Guid("DE4B5F43-6453-4D5B-A1BC-6DF542FDE8D9");
    public static Guid Aanbieder_Torvidex = new Guid("2816F2D4-FFB9-41B3-BC35-B8A224770C87");
    public static Guid Aanbieder_Teldatec = new Guid("33DBD116-6562-4D4A-8DAF-13314F82E180");
    public static Guid Aanbieder_FloraXchange = new Guid("F867A6EE-358A-4A70-99C2-17DC19734AC5");
    public static Guid Aanbieder_BraneVo = new Guid("E96A366B-3CC7-4A52-A090-E7BFC488591D");
    public static Guid Aanbieder_DravaTia = new Guid("06BD2413-6069-4A26-83AB-7A0EBF1B3E52");
    public static Guid Aanbieder_PlantPoint = new Guid("2FE6F495-94C2-4775-A681-5A3519C9D51F");
    public static Guid Aanbieder_FloraMondo = new Guid("56994B51-D538-48F3-96A8-5EE97438B3E8");
    public static Guid Aanbieder_PlantConnect = new Guid("848E9E02-5B94-4E13-A0BB-0E1F01D62CCE");
    public static Guid Aanbieder_Matchonline = new Guid("37604D66-A8E1-4F3C-9EB9-B668C5DF5F3C");
    public static Guid Aanbieder_WELVILIA = new Guid("60FA897E-9967-4E2C-9006-9B4EC7449F3E");
    public static Guid AanbiederFloricodeTestCentre = new Guid("395620DF-8FAD-4E5A-AADD-75A5C5BBFFD3");
    public static Guid Aanbieder_Greenflor = new Guid("94827E08-BF91-44A5-A32E-E814AC95F1B0");
    public static Guid Aanbieder_FreshPortal = new Guid("E97D5665-948E-4670-86FA-D31A9995CF44");
    public static Guid Aanbieder_Mivefen = new Guid("3337DD75-C65C-4BEA-8D65-CF2F2DAA3F90");
    public static Guid Aanbieder_Phc = new Guid("84F4A94D-FE35-4AFA-B1FA-A0DACF91233B");
    public static Guid Aanbieder_PelvirelIntern = new Guid("A0475DAD-D387-4B08-9608-83B9B19462D9");    
    public static Guid Aanbieder_Garlanor = new Guid("372EC72A-19A0-4313-853C-6B8067817C2C");
    public static Guid Aanbieder_Garlanor2 = new Guid("45536AA0-A6F6-415B-9E45-923DE7025B2A");
    #endregion

    #region ### Magic values ShopHomePaginas ###
    public static readonly Guid ShopHomePagina_Aanbod = new Guid("3921B781-6E77-46E8-A1F2-5B9C0945C8AD");
    public static readonly Guid ShopHomePagina_Custom = new Guid("00C54E9D-2CF9-4DC9-90BD-2EC21B0FFC63");
    #endregion

    #region ### Magic values ShopTaken ###
    public static Guid ShopTaak_VerversCache = new Guid("EA7A9D3F-158F-4293-87E2-695CDD8227D8");
    public static Guid ShopTaak_NieuweOrder = new Guid("72F4700B-0820-4C5A-B0E2-D4D1E6E29D2C");
    public static Guid ShopTaak_VerversReservering = new Guid("0C858C49-4A69-4C12-98CD-297E277B0FAB");
    public static Guid ShopTaak_CheckOpen = new Guid("B978192F-9152-416F-B6A5-AE78216BA4EB");

    public static readonly Guid ServiceTaakSubType_WisLaatsteUpdate = new Guid("E387B8D2-07DF-4683-BA97-F7F54CDE6DFD");
    public static readonly Guid ServiceTaakSubType_BijwerkenEnOpschonen = new Guid("AB2FCD2A-E2BB-4F02-925F-0776CD2AD8C1");
    public static readonly Guid ServiceTaakSubType_AfbeeldingenBijwerken = new Guid("4E5B9A36-CC29-43F3-B3D0-3F8EC7E51294");
    #endregion

    #region ## Magic values Mail ##
    public static Guid MailSjabloonTypeOfferte = new Guid("98C420FB-2827-4F67-B5A1-4920E9730C7C");
    public static Guid MailSjabloonTypeBestelling = new Guid("DEFD179D-3B9A-4B5B-8837-21723325C287");
    public static Guid MailSjabloonTypeOrderbevestiging = new Guid("3FCE7794-41AB-44B7-B626-5DAD1B70B9A3");
    public static Guid MailSjabloonTypePakbon = new Guid("9D240CB8-995B-485E-B6CC-429919343E78");
    public static Guid MailSjabloonTypeFactuur = new Guid("EB093A93-AD86-46AC-9AA5-911DE4D6C2C6");
    public static Guid MailSjabloonTypeAfnemerfactuur = new Guid("E5AED663-6CAD-4282-A863-F0B7F881506B");
    public static Guid MailSjabloonTypeServiceContract = new Guid("12DAC54F-9139-4903-B1CB-04C9DE1D33E3");
    public static Guid MailSjabloonTypeRapport = new Guid("3914CBBC-0B94-40FF-81E7-FA0B56617F5C");
    public static Guid MailSjabloonTypeWebshopLogin = new Guid("7CEE15BF-02F0-42F9-8E82-7DC17672EE3E");
    public static Guid MailSjabloonTypeWebshopRegistratie = new Guid("20AE413B-4DDF-404A-AE17-666367287904");
    public static Guid MailSjabloonTypeShopMandjeHerinnering = new Guid("8437BE9D-FAC7-4EF3-B2E9-A7EA7D174492");
    public static Guid MailSjabloonTypeShopOrderbevestiging = new Guid("588A5AC5-DBBA-422B-9DF2-ACFEBC6B1274");
    public static Guid MailSjabloonTypeShopWachtwoordReset = new Guid("D3D7AFB9-6A92-47C3-9B6E-E99A9C2B40BC");
    public static Guid MailSjabloonTypeFustbon = new Guid("E735972A-F7E3-47C6-8D9D-ECDA2453E7B2");
    public static Guid MailSjabloonTypeBetalingsHerinnering = new Guid("A033FC8F-D8E0-47EC-A513-9416CD6F14A7");
    public static Guid MailSjabloonTypeTicket = new Guid("CBFDA072-07A4-45D7-A5E0-87EEE43C0678");
    public static Guid WebTekstTypeGeblokkeerd = new Guid("5953F38B-60C4-47F8-97F5-3355A08CD9A1");
    public static Guid WebTekstTypeVrijgegeven = new Guid("E3C85359-A497-4124-8419-0D71A6F04DBD");

    #endregion
    public static Guid BtwTarief_Nul = new Guid("DDC95FCD-2DE2-460B-AE81-EA9C074C73D7");
    public static Guid BtwTarief_Laag = new Guid("B94C5ED1-BA94-428F-B04A-BD3C5BDFDDC2");
    public static Guid BtwTarief_Hoog = new Guid("8D02EDC9-34DA-4341-BC53-467D5157F49A");
    /// <summary>
    /// Computed once, when the class is initialised, from the local application data folder plus a
    /// fixed subfolder joined with backslashes, the Windows separator. The folder is not created
    /// here.
    /// </summary>
    public static string PDFPath =
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
        @"\3WT\Nevolution 2.0\tmp";
  }
}
