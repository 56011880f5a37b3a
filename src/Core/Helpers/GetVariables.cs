/*
 * Lists each '@' followed by a run of ASCII letters and digits in a formula, in order and keeping
 * repeats. Example: "@a+@b1*@a" gives @a, @b1, @a.
 */
namespace DORNEFEN.Core.Helpers;

public static class GetVariables
{
	public static List<string> Parse(string formule) {
		var varList = new List<string>();

		if (string.IsNullOrEmpty(formule)) return varList;
		var posStart = formule.IndexOf("@");
		if (posStart == -1) return varList;
		posStart++;

		var strVarTemp = string.Empty;
		bool found;
		while (posStart != -1 && posStart < formule.Length) {
			var c = formule[posStart];
			posStart++;
			found = false;

			if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) {
				strVarTemp += c;
				found = true;
			}

			// A run closes at a non-identifier character or at the end of the formula, whichever
			// comes first.
			if ((!found || posStart == formule.Length) && !string.IsNullOrEmpty(strVarTemp))
			{
				varList.Add("@" + strVarTemp);
				strVarTemp = string.Empty;
				// One back, so a marker that ended the variable starts the next one.
				posStart = formule.IndexOf("@", posStart - 1);
			}
		}
		return varList;
	}
}
