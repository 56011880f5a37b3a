/*
 * Abstract dictionary that stores values in a Hashtable and records the keys passed to Add, in
 * order, in an ArrayList, so values can also be read by position. Add, Remove and Clear update
 * both stores. The object and string indexers write only the Hashtable. Keys, Values and
 * enumeration follow Hashtable order, not insertion order.
 */
namespace DORNEFEN.Core.Helpers;

public abstract class HashList : System.Collections.IDictionary
{
	protected System.Collections.ArrayList KeyList = new System.Collections.ArrayList();
	protected System.Collections.Hashtable ValueList = new System.Collections.Hashtable();

	protected HashList()
	{
	}

	public int Count => ValueList.Count;

	public bool IsSynchronized => ValueList.IsSynchronized;

	public object SyncRoot => ValueList.SyncRoot;

	public void CopyTo(Array oArray, int iArrayIndex)
	{
		ValueList.CopyTo(oArray, iArrayIndex);
	}

	public void Add(object oKey, object oValue)
	{
		KeyList.Add(oKey);
		ValueList.Add(oKey, oValue);
	}

	public bool IsFixedSize => KeyList.IsFixedSize;

	public bool IsReadOnly => KeyList.IsReadOnly;

	public System.Collections.ICollection Keys => ValueList.Keys;

	public void Clear()
	{
		ValueList.Clear();
		KeyList.Clear();
	}

	public bool Contains(object oKey)
	{
		return ValueList.Contains(oKey);
	}

	public virtual bool ContainsKey(object oKey)
	{
		return ValueList.ContainsKey(oKey);
	}

	public System.Collections.IDictionaryEnumerator GetEnumerator()
	{
		return ValueList.GetEnumerator();
	}

	public void Remove(object oKey)
	{
		ValueList.Remove(oKey);
		KeyList.Remove(oKey);
	}

	public object this[object oKey] { get {
			return ValueList[oKey];
		} set {
			ValueList[oKey] = value;
		} }

	public System.Collections.ICollection Values => ValueList.Values;

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return ValueList.GetEnumerator();
	}

	public object this[string key] { get {
			return ValueList[key];
		} set {
			ValueList[key] = value;
		} }
	/// <summary>
	/// Position i is the i-th key from Add that is still present. Remove shifts later positions
	/// down by one, and an index past the list throws.
	/// </summary>
	public object this[int index] { get {
			return ValueList[KeyList[index]];
		} set {
			ValueList[KeyList[index]]=value;
		} }
}
