using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace OBRETIX.Renmerex.Helpers
{
	/// <summary>
	/// IBAN controle
	/// Codeblock for international bank account number (IBAN) check digit validation.
	/// The most up to date version of the IBAN protocol can be found here - 
	/// http://www.europa.eu.int/comm/internal_market/payments/docs/sepa/eba-ibanstandard-en.pdf
	/// 
	/// Basicly, using IBAN and BIC objects should be safe enough because of
	/// inherent validations.
	/// This only serves as an extra, in case you don't trust the objects.
	/// </summary>
	public static class IbanBIC
	{
		public static bool ValideerIban(string Iban)
		{
			if (string.IsNullOrEmpty(Iban)) return false;
			Iban = Iban.ToUpper(); // BBAN is always upercase;
			try
			{
				if (System.Text.RegularExpressions.Regex.IsMatch(Iban, @"^[A-Z0-9]"))
				{
					Iban = Iban.Replace(" ", string.Empty);
					// Moves the country code and check digits to the end; under four chars
					// Substring throws and the catch returns false.
					string newIban = Iban.Substring(4,Iban.Length-4) +
									Iban.Substring(0,4);

					// 'A' is 65, so 'A' maps to 10 and 'Z' to 35.
					int A_Asc = 55; // AsciiCode - 55  => 'A' = 10;

					StringBuilder sb = new StringBuilder();
					foreach (char character in newIban)
					{
						int CharNumValue;
                        if (Char.IsLetter(character))
                            CharNumValue = character - A_Asc;
                        else
							CharNumValue = int.Parse(character.ToString());

						sb.Append(CharNumValue);
					}
					string checkit = sb.ToString();

					//CheckNumber:
					int Num1 = int.Parse(checkit.Substring(0,1));
					// Reducing mod 97 digit by digit keeps Num1 under 970, so it never overflows;
					// e.g. digits 1,2,3,4 give 1, 12, 26, 70.
					for (int i = 1; i < checkit.Length; i++)
					{
						int Num2 = int.Parse(checkit.Substring(i,1));
						Num1 = Num1 * 10;
						Num1 = Num1 + Num2;
						Num1 = Num1 % 97;
					}
					// A valid IBAN leaves remainder 1.
					return (Num1 == 1);
				}
				else
					return false;
			}
			catch
			{
				return false;
			}
		}

		public static bool ValideerBIC(string Bic)
		{
            if(string.IsNullOrEmpty(Bic)) return false;
            Bic = Bic.ToUpper();
            return Regex.IsMatch(Bic, @"^[A-Z]{6}[A-Z0-9]{2}([A-Z0-9]{3})?$");
		}
	}
}
