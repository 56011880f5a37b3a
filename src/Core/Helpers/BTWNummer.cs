using System;
using System.Text.RegularExpressions;

namespace DORNEFEN.Core.Helpers
{
    public static class BTWNummer
    {
        /// <summary>
        /// Checks the shape only, with no checksum. Spaces are removed and letters uppercased
        /// first, so "nl 123456789 b01" passes.
        /// </summary>
        public static bool ValideerBTWNummerNL(string btwNummer)

        {
            if (string.IsNullOrEmpty(btwNummer)) return false;

            // Verwijder alle spaties en zet naar hoofdletters
            btwNummer = btwNummer.Replace(" ", "").ToUpper();

            // Controleer of het nummer begint met 'NL' en met 'B'
            if (Regex.IsMatch(btwNummer, @"^NL\d{9}B\d{2}$"))
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Only "BE0" followed by exactly nine digits passes, which is 12 characters after spaces
		/// are removed.
		/// </summary>
		public static bool ValideerBTWNummerBE(string btwNummer)
		{
			// Controleer of het BTW-nummer niet null of leeg is
			if (string.IsNullOrEmpty(btwNummer)) return false;

			// Verwijder alle spaties en zet naar hoofdletters
			btwNummer = btwNummer.Replace(" ", "").ToUpper();

			// Controleer of het nummer begint met 'BE0' gevolgd door 9 cijfers
			if (Regex.IsMatch(btwNummer, @"^BE0\d{9}$"))
			{
				return true;
			}
			return false;
		}

	}
}
