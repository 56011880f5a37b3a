/*
 * Creates a TEntity and fills the public properties whose names match a DataRow column, or a
 * source object's property, exactly or else ignoring case. Each value goes through its string form
 * into string, bool, long, int, decimal, double, DateTime, Guid or byte properties, with nullable
 * forms included except for long. Properties of other types, and DBNull or null sources, keep
 * their defaults. Map(DataTable) and Map(object) skip a property whose conversion throws, while
 * Map(DataRow) lets the exception through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace DORNEFEN.Core.Helpers;

public class Mapper<TEntity> where TEntity : class, new()
{
	public TEntity Map(DataRow row) {
		var mappings = GetMappings(row.Table.Columns);
		var entity = new TEntity();

		foreach (var mapping in mappings) {
			Map(row, mapping, entity);
		}

		return entity;
	}

	public TEntity Map(object entity) {
		// The source's property names are wrapped as DataColumns only to reuse the name matching.
		// Each value is then read from the source by that name.
		var mappings = GetMappings(entity.GetType().GetProperties().Select(p => new DataColumn(p.Name)));
		var result = new TEntity();

		foreach (var mapping in mappings) {
			try {
				var value = entity.GetType().GetProperty(mapping.Key).GetValue(entity);
				if (value != null) {
					ParsePrimitive(mapping.Value, result, value);
				}
			}
			catch (Exception) { }
		}
		return result;
	}

	public IEnumerable<TEntity> Map(DataTable table) {
		var list = new List<TEntity>();
		var mappings = GetMappings(table.Columns);

		foreach (DataRow row in table.Rows) {
			var entity = new TEntity();
			foreach (var mapping in mappings) {
				try {
					Map(row, mapping, entity);
				}
				catch (Exception) { }
			}
			list.Add(entity);
		}

		return list;
	}

	private Dictionary<string, PropertyInfo> GetMappings(DataColumnCollection columns) {
		return GetMappings(columns.OfType<DataColumn>());
	}

	/// <summary>
	/// Columns with no matching property are left out. An exact name match wins over a
	/// case-insensitive one.
	/// </summary>
	private Dictionary<string, PropertyInfo> GetMappings(IEnumerable<DataColumn> columns) {
		var mappings = new Dictionary<string, PropertyInfo>();
		var props = typeof(TEntity).GetProperties();
		foreach (var colName in columns.Select(x => x.ColumnName)) {
			var prop = props.FirstOrDefault(p => p.Name == colName);
			if (prop != null) {
				mappings.Add(colName, prop);
			}
			else { //case insensitive search
				prop = props.FirstOrDefault(p => p.Name.ToLower() == colName.ToLower());
				if (prop != null) {
					mappings.Add(colName, prop);
				}
			}
			
		}
		return mappings;
	}

	private void Map(DataRow row, KeyValuePair<string, PropertyInfo> mapping, object entity) {
		var val = row[mapping.Key];
		// DBNull leaves the property at its default.
		if (val == DBNull.Value) return;

		ParsePrimitive(mapping.Value, entity, val);
	}

	/// <summary>
	/// int, long and byte use Parse, so text like "1.5" throws. decimal and double are checked with
	/// TryParse first, so unparsable text leaves the property at its default. All parsing uses the
	/// current culture.
	/// </summary>
	private void ParsePrimitive(PropertyInfo prop, object entity, object value) {
		if (prop.PropertyType == typeof(string)) {
			prop.SetValue(entity, value.ToString());
		}
		else if (prop.PropertyType == typeof(bool) || prop.PropertyType == typeof(bool?)) {
			if (value == null) {
				prop.SetValue(entity, null);
			}
			else {
				prop.SetValue(entity, ParseBoolean(value.ToString()));
			}
			
		}
		else if (prop.PropertyType == typeof(long)) {
			prop.SetValue(entity, long.Parse(value.ToString()));
		}
		else if (prop.PropertyType == typeof(int) || prop.PropertyType==typeof(int?)) {
			if (value == null) {
				prop.SetValue(entity, null);
			}
			else {
				prop.SetValue(entity, int.Parse(value.ToString()));
			}	
		}
		else if (prop.PropertyType == typeof(decimal)||prop.PropertyType == typeof(decimal?)) {
			var isDec = decimal.TryParse(value.ToString(), out _);

			if (isDec) prop.SetValue(entity, decimal.Parse(value.ToString()));
		}
		else if (prop.PropertyType == typeof(double)||prop.PropertyType == typeof(double?)) {
			var isD = double.TryParse(value.ToString(), out _);

			if (isD) prop.SetValue(entity, double.Parse(value.ToString()));
		}
		else if (prop.PropertyType == typeof(DateTime)||prop.PropertyType==typeof(DateTime?)) {
			DateTime dt;
			var isDt = DateTime.TryParse(value.ToString(), out dt);
			if (isDt) {
				prop.SetValue(entity, dt);
			}
			else {
				// Text the current culture cannot read as a date is retried as exactly eight
				// digits in month, day, year order.
				isDt = DateTime.TryParseExact(value.ToString(), "MMddyyyy", new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.AssumeLocal, out dt);
				if (isDt) {
					prop.SetValue(entity, dt);
				}
			}
		}
		else if (prop.PropertyType == typeof(Guid)||prop.PropertyType == typeof(Guid?)) {
			if (value == null) {
				prop.SetValue(entity, null);
			}
			else {
				Guid guid;
				var isGuid = Guid.TryParse(value.ToString(), out guid);

				if (isGuid) prop.SetValue(entity, guid);
				else {
					isGuid = Guid.TryParseExact(value.ToString(), "B", out guid);
					if (isGuid) prop.SetValue(entity, guid);
				}
			}
		}
		else if (prop.PropertyType == typeof(byte)||prop.PropertyType == typeof(byte?)) {
			if (value == null) {
				prop.SetValue(entity, null);
			}
			else {
				prop.SetValue(entity, byte.Parse(value.ToString()));
			}	
		}
	}

	/// <summary>
	/// Matching is case-insensitive: "1", "y", "yes" and "true" give true, and any other text, such
	/// as "2", gives false.
	/// </summary>
	private bool ParseBoolean(object value) {
		if (value == null || value == DBNull.Value) return false;

		switch (value.ToString().ToLowerInvariant()) {
			case "1":
			case "y":
			case "yes":
			case "true":
				return true;
			case "0":
			case "n":
			case "no":
			case "false":
				return false;
		}
		return false;
	}
}
