/*
 * Derives a four-character upper-case code from a name. It first removes . ' & / * |, collapses
 * runs of spaces, and left-pads names shorter than four characters with '_'. If any step throws,
 * the code is empty.
 */
using System;
using System.Linq;

namespace DORNEFEN.Core.Helpers;

public class Leveranciercode
{
	public static string Genereer(string Naam) {
		var code = "";
		try {
			Naam = Naam.Replace(".", "").Replace("'", "").Replace("&", "").Replace("/", "").Replace("*", "").Replace("|", "").Trim();
			while (Naam.IndexOf("  ") != -1) Naam = Naam.Replace("  ", " ");
			if (Naam.Length < 4) {
				Naam = Naam.PadLeft(4, '_');
			}
			var naamList = Naam.Split(' ').ToList();
			// Four or more words take one letter each ("Red Oak Tree Farm" gives ROTF). Three
			// words give one word two letters, preferring the last ("Blue Sky Co" gives BSCO). Two
			// words take two letters each ("Alpha Beta" gives ALBE). One word gives its first four
			// letters.
			if (naamList.Count > 3)
				code = naamList[0].Substring(0, 1) + naamList[1].Substring(0, 1) + naamList[2].Substring(0, 1) + naamList[3].Substring(0, 1);
			else if (naamList.Count == 3) {
				if (naamList[2].Length > 1) code = naamList[0].Substring(0, 1) + naamList[1].Substring(0, 1) + naamList[2].Substring(0, 2);
				else if (naamList[1].Length > 1) code = naamList[0].Substring(0, 1) + naamList[1].Substring(0, 2) + naamList[2].Substring(0, 1);
				else if (naamList[0].Length > 1) code = naamList[0].Substring(0, 2) + naamList[1].Substring(0, 1) + naamList[2].Substring(0, 1);
				else code = naamList[0].Substring(0, 1) + naamList[1].Substring(0, 1) + naamList[2].Substring(0, 1) + "1";
			}
			else if (naamList.Count == 2) {
				if (naamList[0].Length > 1 && naamList[1].Length > 1) code = naamList[0].Substring(0, 2) + naamList[1].Substring(0, 2);
				else if (naamList[1].Length > 2) code = naamList[0].Substring(0, 1) + naamList[1].Substring(0, 3);
				else if (naamList[0].Length > 2) code = naamList[0].Substring(0, 3) + naamList[1].Substring(0, 1);
				else code = string.Format("{0, -4}", naamList[0] + naamList[1]).Replace(" ", "1");
			}
			else code = string.Format("{0, -4}", naamList[0].Substring(0, 4)).Replace(" ", "1");
		}
		catch (Exception) {

		}
		return code.ToUpper();
	}
}
