/*
 * Keeps one process-wide set of option bits and exposes each bit as a read-only boolean. Every
 * OPT_ property reads Options. While DevelopLicense is true, which it is from the start, the
 * Options getter returns the DebugOptions bits, and it returns the stored m_options only
 * otherwise. A value given to the Options setter therefore has no visible effect until
 * DevelopLicense is set to false. All of this state is static and shared by every caller.
 */
namespace DORNEFEN.Core
{
    public static class Opties
    {
        /// <summary>
        /// True only when the effective value has no bits at all; with DevelopLicense true and
        /// DebugOptions never set the value is 0, so this is true and every other OPT_ property is
        /// false.
        /// </summary>
        public static bool OPT_READONLY { get { return (Options == 0); } }

        /// <summary>
        /// Each OPT_ property masks one bit and compares the result with the mask, so it is true
        /// whenever that bit is set, whatever other bits are present. Example: Options 34 is 32
        /// plus 2, which makes OPT_VOORRAAD and OPT_HALVERKOOP true and the rest false.
        /// </summary>
        public static bool OPT_HALVERKOOP { get { return ((Options & (ulong)NevolutionOptions.Halverkoop) == (ulong)NevolutionOptions.Halverkoop); } }

        public static bool OPT_RECHTEN { get { return ((Options & (ulong)NevolutionOptions.Rechten) == (ulong)NevolutionOptions.Rechten); } }

        public static bool OPT_STANDARDMODE { get { return ((Options & (ulong)NevolutionOptions.Standardmode) == (ulong)NevolutionOptions.Standardmode); } }

        public static bool OPT_NOHTMODE { get { return ((Options & (ulong)NevolutionOptions.NoHTmode) == (ulong)NevolutionOptions.NoHTmode); } }

        public static bool OPT_EXPORTFIN { get { return ((Options & (ulong)NevolutionOptions.Exportfinancieel) == (ulong)NevolutionOptions.Exportfinancieel); } }

        public static bool OPT_VOORRAAD { get { return ((Options & (ulong)NevolutionOptions.Voorraad) == (ulong)NevolutionOptions.Voorraad); } }

        public static bool OPT_XXX1 { get { return ((Options & (ulong)NevolutionOptions.Xxx1) == (ulong)NevolutionOptions.Xxx1); } }

        public static bool OPT_GRENSFACTUREN { get { return ((Options & (ulong)NevolutionOptions.GrensFacturen) == (ulong)NevolutionOptions.GrensFacturen); } }

        public static bool OPT_MEARTOMS { get { return ((Options & (ulong)NevolutionOptions.MeerdereArtikeloms) == (ulong)NevolutionOptions.MeerdereArtikeloms); } }

        public static bool OPT_ARTIKELKENMERKEN { get { return ((Options & (ulong)NevolutionOptions.Artikelkenmerken) == (ulong)NevolutionOptions.Artikelkenmerken); } }

        public static bool OPT_FUSTADMINISTRATIE { get { return ((Options & (ulong)NevolutionOptions.FustAdministratie) == (ulong)NevolutionOptions.FustAdministratie); } }

        public static bool OPT_REPLICATIE { get { return ((Options & (ulong)NevolutionOptions.Replicatie) == (ulong)NevolutionOptions.Replicatie); } }

        public static bool OPT_TERMINALCLIENT { get { return ((Options & (ulong)NevolutionOptions.TerminalClient) == (ulong)NevolutionOptions.TerminalClient); } }

        public static bool OPT_MAATWERK { get { return ((Options & (ulong)NevolutionOptions.Maatwerk) == (ulong)NevolutionOptions.Maatwerk); } }

        public static bool OPT_INCASSO { get { return ((Options & (ulong)NevolutionOptions.Incasso) == (ulong)NevolutionOptions.Incasso); } }

        public static bool OPT_XXX2 { get { return ((Options & (ulong)NevolutionOptions.Xxx2) == (ulong)NevolutionOptions.Xxx2); } }

        /// <summary>
        /// Tests the Bestellingen bit, 65536.
        /// </summary>
        public static bool OPT_INKOOP { get { return ((Options & (ulong)NevolutionOptions.Bestellingen) == (ulong)NevolutionOptions.Bestellingen); } }

        public static bool OPT_STATISTIEKAANGIFTE { get { return ((Options & (ulong)NevolutionOptions.StatistiekAangifte) == (ulong)NevolutionOptions.StatistiekAangifte); } }

        public static bool OPT_OVERGAVE { get { return ((Options & (ulong)NevolutionOptions.Overgave) == (ulong)NevolutionOptions.Overgave); } }

        public static bool OPT_WEBSHOP { get { return ((Options & (ulong)NevolutionOptions.Webshop) == (ulong)NevolutionOptions.Webshop); } }

        public static bool OPT_ARTIKELCODESKLANTEN { get { return ((Options & (ulong)NevolutionOptions.ArtikelcodesKlanten) == (ulong)NevolutionOptions.ArtikelcodesKlanten); } }

        public static bool OPT_FLORIDATA_AANGIFTE { get { return ((Options & (ulong)NevolutionOptions.FloridataAangifte) == (ulong)NevolutionOptions.FloridataAangifte); } }

        public static bool OPT_XXX3 { get { return ((Options & (ulong)NevolutionOptions.Xxx3) == (ulong)NevolutionOptions.Xxx3); } }

        public static bool OPT_INTERN { get { return ((Options & (ulong)NevolutionOptions.Intern) == (ulong)NevolutionOptions.Intern); } }

        public static bool OPT_POS { get { return ((Options & (ulong)NevolutionOptions.POS) == (ulong)NevolutionOptions.POS); } }

        public static bool OPT_ORDERIMPORT { get { return ((Options & (ulong)NevolutionOptions.OrderImport) == (ulong)NevolutionOptions.OrderImport); } }

        public static bool OPT_IDEVStatistiek { get { return ((Options & (ulong)NevolutionOptions.IDEVStatistiek) == (ulong)NevolutionOptions.IDEVStatistiek); } }

        public static bool OPT_CONTRACT { get { return ((Options & (ulong)NevolutionOptions.Contract) == (ulong)NevolutionOptions.Contract); } }

        public static bool OPT_CRM { get { return ((Options & (ulong)NevolutionOptions.CRM) == (ulong)NevolutionOptions.CRM); } }

        public static bool OPT_PRODUCTIE { get { return ((Options & (ulong)NevolutionOptions.Productie) == (ulong)NevolutionOptions.Productie); } }

        public static bool OPT_VERDELEN { get { return ((Options & (ulong)NevolutionOptions.Verdelen) == (ulong)NevolutionOptions.Verdelen); } }

        public static bool OPT_PRIJSLIJSTEN { get { return ((Options & (ulong)NevolutionOptions.Prijslijsten) == (ulong)NevolutionOptions.Prijslijsten); } }

        public static bool OPT_ETRADE { get { return ((Options & (ulong)NevolutionOptions.ETrade) == (ulong)NevolutionOptions.ETrade); } }

        public static bool OPT_ECERT { get { return ((Options & (ulong)NevolutionOptions.ECert) == (ulong)NevolutionOptions.ECert); } }

        /// <summary>
        /// Starts true and can be changed from anywhere in the assembly; while it stays true,
        /// values given to the Options setter are stored but never read back.
        /// </summary>
        internal static bool DevelopLicense = true;

        /// <summary>
        /// Each member is a distinct power of two, from bit 0 up to bit 33, so members combine with
        /// OR and are tested independently. ETrade and ECert lie beyond 32 bits, so the enum and
        /// the Options value must be ulong.
        /// </summary>
        private enum NevolutionOptions : ulong
        {
            Standardmode = 1,
            Halverkoop = 2,
            Rechten = 4,
            NoHTmode = 8,
            Exportfinancieel = 16,
            Voorraad = 32,
            Xxx1 = 64,
            GrensFacturen = 128,
            MeerdereArtikeloms = 256,
            Artikelkenmerken = 512,
            FustAdministratie = 1024,
            Replicatie = 2048,
            TerminalClient = 4096,
            Maatwerk = 8192,
            Incasso = 16384,
            Xxx2 = 32768,
            Bestellingen = 65536,
            StatistiekAangifte = 131072,
            Overgave = 262144,
            Webshop = 524288,
            ArtikelcodesKlanten = 1048576,
            FloridataAangifte = 2097152,
            Xxx3 = 4194304,
            Intern = 8388608,
            POS = 16777216,
            OrderImport = 33554432,
            IDEVStatistiek = 67108864,
            Contract = 134217728,
            CRM = 268435456,
            Productie = 536870912,
            Verdelen = 1073741824,
            Prijslijsten = 2147483648,
            ETrade = 4294967296,
            ECert = 8589934592,
        }

        public static ulong Options
        {
            set
            {
                // Any ulong is accepted as it is; bits with no enum member are kept, but no OPT_
                // property reads them.
                m_options = (NevolutionOptions)value;
            }
            get
            {
                // Both backing fields default to 0 until set, so with no value ever assigned
                // either branch returns 0.
                if (DevelopLicense)
                {
                    return (ulong)m_DebugOptions;
                }

                return (ulong)m_options;
            }
        }

        public static ulong DebugOptions
        {
            set
            {
                // Writes the bits that the Options getter returns while DevelopLicense is true.
                m_DebugOptions = (NevolutionOptions)value;
            }
            // Returns the debug bits directly, whatever DevelopLicense holds.
            get { return (ulong)m_DebugOptions; }
        }

        /// <summary>
        /// Holds the value from the Options setter; it is read only when DevelopLicense is false.
        /// </summary>
        private static NevolutionOptions m_options;

        private static NevolutionOptions m_DebugOptions;
    }
}
