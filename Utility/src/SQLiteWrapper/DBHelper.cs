using System;
using System.Data;
using System.Reflection;

namespace SQLiteWrapper
{
	public static class DBHelper
	{
		/// <summary>
		/// Copies each column into the public property of the same name (case aside). NULL columns and
		/// columns without a property are skipped; integers become long or bool, dates "u" text.
		/// </summary>
		public static T ConvertDataRowToClass<T>(DataRow row) where T : new()
		{
			T item = new T();
			foreach (DataColumn column in row.Table.Columns)
			{
				PropertyInfo property = typeof(T).GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				object value = row[column];
				if (property == null || !property.CanWrite || value == DBNull.Value)
					continue;
				if (property.PropertyType == typeof(long))
					value = Convert.ToInt64(value);
				else if (property.PropertyType == typeof(bool))
					value = value is string text ? text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(value);
				else if (value is DateTime date)
					value = date.ToString("u");
				else
					value = Convert.ToString(value);
				property.SetValue(item, value);
			}
			return item;
		}
	}
}
