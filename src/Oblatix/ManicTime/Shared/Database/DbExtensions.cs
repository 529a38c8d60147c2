using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Oblatix.ManicTime.Shared.Database
{
    /// <summary>
    /// Rows as object arrays, and conversions of the values they hold. A null or DBNull value gives
    /// the type's default (null for strings and nullable types).
    /// </summary>
    public static class DbExtensions
    {
        /// <summary>
        /// Runs the query when the first row is asked for; the reader stays open until the rows are
        /// read or the enumeration is disposed.
        /// </summary>
        public static IEnumerable<object[]> ExecuteQuery(this IDbConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        yield return row;
                    }
                }
            }
        }

        /// <summary>
        /// Gives no rows when the table the query reads FROM is not in the database.
        /// </summary>
        public static IEnumerable<object[]> QueryIfTableExists(this DbConnection connection, string sql)
        {
            var table = Regex.Match(sql, @"FROM\s+\[?(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            var exists = connection.GetSchema("Tables").Rows.Cast<DataRow>()
                .Any(row => string.Equals(row["TABLE_NAME"] as string, table, StringComparison.OrdinalIgnoreCase));
            return exists ? connection.ExecuteQuery(sql) : Enumerable.Empty<object[]>();
        }

        public static T As<T>(this object value)
        {
            if (value == null || value is DBNull)
                return default(T);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        public static string GetAsString(this object value) => value.As<string>();

        public static string ToStrOrNull(this object value) => value.As<string>();

        public static int GetAsInt(this object value) => value.As<int>();

        public static int? GetAsNullableInt(this object value) => value.As<int?>();

        public static int? ToInt32OrNull(this object value) => value.As<int?>();

        public static uint ToUInt32(this object value) => value.As<uint>();

        public static uint? ToUInt32OrNull(this object value) => value.As<uint?>();

        public static long? ToInt64OrNull(this object value) => value.As<long?>();

        public static DateTime? GetAsNullableDateTime(this object value) => value.As<DateTime?>();

        public static T? ToNullable<T>(this object value) where T : struct => value.As<T?>();

        public static T ToEnum<T>(this object value) where T : struct => value.As<T>();
    }
}
