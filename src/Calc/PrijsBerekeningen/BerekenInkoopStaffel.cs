/*
 * Computes a cost price and three sales prices from a purchase price, using banded formula rules
 * that are stored per staffel in PrijsStaffelInkoopRegels. BerekenInkoopStaffel loads and caches a
 * staffel's bands on first use. It then picks the band whose PrijsVanaf..PrijsTM range holds the
 * purchase price and passes that band to BerekenInkoopStaffelPrijs, which evaluates the band's
 * formulas in its constructor. Callers read Kostprijs and the Verkoopprijs properties after one of
 * the two Bereken methods, and each call overwrites all four values. When no staffel or band
 * applies, the results stay at the input price.
 */
using System.Text;
using DORNEFEN.Base;
using DORNEFEN.Core;
using DORNEFEN.Core.Helpers;

namespace DORNEFEN.Calc.PrijsBerekeningen
{
    public class BerekenInkoopStaffel : BaseClassChild, IBerekenInkoopStaffel
    {
        #region members
        /// <summary>
        /// Holds the bands of every staffel loaded so far, shared by both calculation methods.
        /// Bands of different staffels sit together in this list, so every lookup filters on
        /// StaffelID. Nothing clears it, so an instance keeps the rows it first read.
        /// </summary>
        private List<InkoopStaffelModel> _staffels = new List<InkoopStaffelModel>();
        #endregion

        #region properties
        /// <summary>
        /// Used when a caller passes Guid.Empty. If this is empty as well, the calculation leaves
        /// the input prices unchanged.
        /// </summary>
        public Guid StandaardStaffel { get; set; } = Guid.Empty;
        #endregion


        #region constructors

        public BerekenInkoopStaffel(SqlAdmin SqlAdmin) : base(SqlAdmin)
        {
        }
        #endregion



        /// <summary>
        /// Adds nothing for an empty id or one already cached. A staffel with no rows also adds
        /// nothing, so it is queried again on the next call.
        /// </summary>
        private void LaadStaffelRegels(Guid staffelId)
        {
            if (staffelId == Guid.Empty || _staffels.Any(s => s.StaffelID == staffelId))
                return;

            // A missing PrijsVanaf becomes 0 and a missing PrijsTM becomes 999999, so an open band
            // reaches from zero or up to that cap. Ordering by PrijsVanaf fixes the order in the
            // cache, and the band lookup relies on that order.
            using var tbl = ExecuteTable(@$"
                SELECT StaffelID, ISNULL(PrijsVanaf,0) AS PrijsVanaf, ISNULL(PrijsTM, 999999) AS PrijsTM, FormuleKostprijs, FormuleVerkoopprijs1, FormuleVerkoopprijs2, FormuleVerkoopprijs3 
                FROM PrijsStaffelInkoopRegels 
                WHERE StaffelID = '{staffelId}'
                ORDER by PrijsVanaf
            ");

            if (tbl.IsEmpty)
                return;

            // One instance serves all four columns of every row: each assignment to Formule
            // replaces the last one, so each FormuleNL read must follow its own assignment
            // directly.
            FormuleVertaling formuleVertaling = new("",null);

            foreach (var row in tbl.Rows)
            {
                var model = new InkoopStaffelModel();
                
                model.StaffelID = row.GetGuid("StaffelID");
                model.PrijsVanaf = row.GetDecimal("PrijsVanaf");
                model.PrijsTM = row.GetDecimal("PrijsTM");


                formuleVertaling.Formule = row.GetString("FormuleKostprijs",true);
                model.FormuleKostprijs = formuleVertaling.FormuleNL;

                formuleVertaling.Formule = row.GetString("FormuleVerkoopprijs1", true);
                model.FormuleVerkoopprijs1 = formuleVertaling.FormuleNL;

                formuleVertaling.Formule = row.GetString("FormuleVerkoopprijs2", true);
                model.FormuleVerkoopprijs2 = formuleVertaling.FormuleNL;

                formuleVertaling.Formule = row.GetString("FormuleVerkoopprijs3", true);
                model.FormuleVerkoopprijs3 = formuleVertaling.FormuleNL;

                _staffels.Add(model);
            }
        }

        public void BerekenInkoopPrijzen(Guid staffelId, decimal inkoopprijs, decimal karrentoeslag = 0)
        {
            // Sets all results to the purchase price before anything else, so every early return
            // and a caught exception leave these defaults instead of a previous call's results.
            _kostprijs = inkoopprijs;
            _verkoopprijs1 = inkoopprijs;
            _verkoopprijs2 = inkoopprijs;
            _verkoopprijs3 = inkoopprijs;

            staffelId = staffelId == Guid.Empty ? StandaardStaffel : staffelId;

            LaadStaffelRegels(staffelId);

            try
            {
                // Checks the cache rather than the query result, so a staffel without rows ends
                // here with the defaults.
                if (staffelId == Guid.Empty || _staffels.All(s => s.StaffelID != staffelId))
                    return;

                // Both bounds are inclusive. With bands 0–10 and 10–50, a price of 10 fits both,
                // and 0–10 is taken because it was loaded first. A price outside every band finds
                // nothing and keeps the defaults.
                var regel = _staffels.Where(s => inkoopprijs >= s.PrijsVanaf && inkoopprijs <= s.PrijsTM && s.StaffelID == staffelId).FirstOrDefault();
                if (regel == null)
                    return;

                BerekenInkoopStaffelPrijs model = new(inkoopprijs, regel, karrentoeslag);

                _kostprijs = model.Kostprijs;
                _verkoopprijs1 = model.Verkoopprijs1;
                _verkoopprijs2 = model.Verkoopprijs2;
                _verkoopprijs3 = model.Verkoopprijs3;
            }
            catch (Exception ex)
            {
                // Puts every cached band into the message of a wrapping exception, with the
                // original as inner exception, and does not rethrow, so the caller sees the
                // default prices.
                StringBuilder sb = new();

                foreach (var staffel in this._staffels)
                {
                    sb.AppendLine($"StaffelID {staffel.StaffelID} - PrijsVanaf {staffel.PrijsVanaf} - PrijsTM {staffel.PrijsTM}");
                }
                ErrorDump.DumpError(new Exception(sb.ToString(), ex));
            }
        }

        public void BerekenInkoopPrijzenBijKostprijs(Guid staffelId, decimal inkoopprijs, decimal kostprijs, decimal karrentoeslag = 0)
        {
            _kostprijs = kostprijs;
            _verkoopprijs1 = kostprijs;
            _verkoopprijs2 = kostprijs;
            _verkoopprijs3 = kostprijs;

            staffelId = staffelId == Guid.Empty ? StandaardStaffel : staffelId;

            LaadStaffelRegels(staffelId);

            try
            {
                if (staffelId == Guid.Empty || _staffels.All(s => s.StaffelID != staffelId))
                    return;

                var regel = _staffels.Where(s => inkoopprijs >= s.PrijsVanaf && inkoopprijs <= s.PrijsTM && s.StaffelID == staffelId).FirstOrDefault();
                if (regel == null)
                    return;

                BerekenInkoopStaffelPrijs model = new(inkoopprijs, kostprijs, regel, karrentoeslag);

                // _kostprijs is not taken from the model, so it stays the supplied kostprijs.
                _verkoopprijs1 = model.Verkoopprijs1;
                _verkoopprijs2 = model.Verkoopprijs2;
                _verkoopprijs3 = model.Verkoopprijs3;
            }
            catch (Exception ex)
            {
                StringBuilder sb = new();

                foreach (var staffel in this._staffels)
                {
                    sb.AppendLine($"StaffelID {staffel.StaffelID} - PrijsVanaf {staffel.PrijsVanaf} - PrijsTM {staffel.PrijsTM}");
                }
                ErrorDump.DumpError(new Exception(sb.ToString(), ex));
            }
        }

        #region IBerekenInkoopStaffel

        private decimal _kostprijs = 0;
        public decimal Kostprijs
        {
            get
            {
                return _kostprijs;
            }
        }

        private decimal _verkoopprijs1 = 0;
        public decimal Verkoopprijs1
        {
            get
            {
                return _verkoopprijs1;
            }
        }

        private decimal _verkoopprijs2 = 0;
        public decimal Verkoopprijs2
        {
            get
            {
                return _verkoopprijs2;
            }
        }

        private decimal _verkoopprijs3 = 0;
        public decimal Verkoopprijs3
        {
            get
            {
                return _verkoopprijs3;
            }
        }

        #endregion
    }

    /// <summary>
    /// Evaluates one band's formulas in the constructor and only carries the results afterwards.
    /// </summary>
    public class BerekenInkoopStaffelPrijs
    {
        #region members

        private decimal m_Inkoopprijs = 0;
        private decimal m_Kostprijs = 0;
        private decimal m_Karrentoeslag = 0;
        private decimal m_Verkoopprijs1 = 0;
        private decimal m_Verkoopprijs2 = 0;
        private decimal m_Verkoopprijs3 = 0;
        private InkoopStaffelModel m_inkoopStaffelModel = new InkoopStaffelModel();
        #endregion

        #region ctor
        public BerekenInkoopStaffelPrijs(decimal Inkoopprijs, InkoopStaffelModel inkoopStaffelModel, decimal karrentoeslag = 0)
        {
            m_Inkoopprijs = Inkoopprijs;
            m_Karrentoeslag = karrentoeslag;
            m_inkoopStaffelModel = inkoopStaffelModel;
            BerekenPrijzen();
        }

        public BerekenInkoopStaffelPrijs(decimal Inkoopprijs, decimal kostPrijs, InkoopStaffelModel inkoopStaffelModel, decimal karrentoeslag = 0)
        {
            m_Inkoopprijs = Inkoopprijs;
            m_Kostprijs = kostPrijs;
            m_Karrentoeslag = karrentoeslag;
            m_inkoopStaffelModel = inkoopStaffelModel;
            BerekenPrijzen(false);
        }
        #endregion

        #region methods
        private void BerekenPrijzen(bool berekenKostprijs = true)
        {
            FormuleParameters formuleParameters = new FormuleParameters();

            // The order of the Add calls matters: @Kostprijs, @Verkoopprijs1 and @Verkoopprijs2
            // end up at indexes 2, 3 and 4, which the write-backs below address directly.
            // Inserting or reordering an Add shifts those indexes.
            formuleParameters.Add(new FormuleParameter("@Inkoopprijs", (double)this.m_Inkoopprijs));
            formuleParameters.Add(new FormuleParameter("@Karrentoeslag", (double)this.m_Karrentoeslag));

            //Kostprijs komt anders niet in de berekening
            formuleParameters.Add(new FormuleParameter("@Kostprijs", (double)this.m_Kostprijs));

            formuleParameters.Add(new FormuleParameter("@Verkoopprijs1", 0d));
            formuleParameters.Add(new FormuleParameter("@Verkoopprijs2", 0d));
            formuleParameters.Add(new FormuleParameter("@Verkoopprijs3", 0d));

            FormuleBerekening formuleBerekening = new FormuleBerekening(formuleParameters,null);

            if (berekenKostprijs)
            {
                formuleBerekening.Formula = m_inkoopStaffelModel.FormuleKostprijs;
                this.m_Kostprijs = formuleBerekening.Calculate();
                formuleBerekening.Parameters[2].Value = (double)this.m_Kostprijs;

            }

            formuleBerekening.Formula = m_inkoopStaffelModel.FormuleVerkoopprijs1;
            this.m_Verkoopprijs1 = formuleBerekening.Calculate();
            formuleBerekening.Parameters[3].Value = (double)this.m_Verkoopprijs1;

            formuleBerekening.Formula = m_inkoopStaffelModel.FormuleVerkoopprijs2;
            this.m_Verkoopprijs2 = formuleBerekening.Calculate();
            formuleBerekening.Parameters[4].Value = (double)this.m_Verkoopprijs2;

            formuleBerekening.Formula = m_inkoopStaffelModel.FormuleVerkoopprijs3;
            this.m_Verkoopprijs3 = formuleBerekening.Calculate();

        }
        #endregion

        #region properties
        public decimal Kostprijs
        {
            get
            {
                return m_Kostprijs;
            }
        }

        public decimal Verkoopprijs1
        {
            get
            {
                return m_Verkoopprijs1;
            }
        }

        public decimal Verkoopprijs2
        {
            get
            {
                return m_Verkoopprijs2;
            }
        }

        public decimal Verkoopprijs3
        {
            get
            {
                return m_Verkoopprijs3;
            }
        }

        #endregion
    }
}
