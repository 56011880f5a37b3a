/*
 * Turns GUID lists into comma-separated single-quoted GUIDs and back. A null or empty list gives
 * '' or, with emptyGuid, the quoted Guid.Empty. Both '' and an empty string parse back to an empty
 * list.
 */
namespace DORNEFEN.Core.Helpers;

public static class GuidList
{
	public static string GuidListToQuotedString(List<Guid> guids, bool emptyGuid = false) => (guids != null && guids.Count != 0) ?
			string.Join(",", guids.Select(id => "'" + id.ToString() + "'").ToArray()) : (emptyGuid ? $"'{Guid.Empty}'" : "''");

	public static List<Guid> QuotedStringToGuidList(string quotedString) {
		var guidString = quotedString;
		if (string.IsNullOrEmpty(guidString) || guidString == "''") {
			return [];
		}
		guidString = guidString.Replace("'',", "");
		return guidString.Split(',').Select(id => Guid.Parse(id.Replace("'", ""))).ToList();
	}
}
