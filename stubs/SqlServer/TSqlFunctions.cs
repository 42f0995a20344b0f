// SQL Server 的替身 (stand-in for SQL Server): T-SQL's built-in functions and conversions, as SQLite functions.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// T-SQL 内置函数与类型转换；日期以文本保存，读取时接受调用方传入的任何格式
    /// </summary>
    internal static class TSqlFunctions
    {
        internal const string Int = "int", Real = "real", Text = "text", Date = "date";

        internal static void Register()
        {
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
            SqliteFunction.RegisterFunction(typeof(DateDiffFunction));
            SqliteFunction.RegisterFunction(typeof(DateAddFunction));
            SqliteFunction.RegisterFunction(typeof(ConvertFunction));
        }

        /// <summary>
        /// 类型名归类：int / real / text / date
        /// </summary>
        internal static string Kind(string typeName)
        {
            switch (typeName.ToLowerInvariant())
            {
                case "int": case "bigint": case "smallint": case "tinyint": case "bit":
                    return Int;
                case "decimal": case "numeric": case "money": case "smallmoney": case "float": case "real":
                    return Real;
                case "datetime": case "datetime2": case "smalldatetime": case "date":
                    return Date;
                default:
                    return Text;
            }
        }

        internal static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        internal static DateTime? ToDate(object value)
        {
            if (IsNull(value)) return null;
            if (value is DateTime) return (DateTime)value;
            DateTime date;
            string s = value.ToString().Trim();
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
                return date;
            throw new InvalidCastException("Conversion failed when converting date and/or time from character string '" + s + "'.");
        }

        internal static string FormatDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 把值转换为 int / real / text / date 类的值 (如 SQL Server 的隐式转换)
        /// </summary>
        internal static object To(object value, string kind)
        {
            if (IsNull(value)) return null;
            if (value is bool) value = (bool)value ? 1L : 0L;
            switch (kind)
            {
                case Int:
                    if (value is string)
                    {
                        string s = ((string)value).Trim();
                        long l;
                        if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
                        // A decimal string is truncated here, so " 2.9 " gives 2. SQL Server fails
                        // when converting a varchar such as '2.9' to int.
                        return (long)double.Parse(s, CultureInfo.InvariantCulture);
                    }
                    return Convert.ToInt64(Math.Truncate(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                case Real:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case Date:
                    return FormatDate(ToDate(value).Value);
                default:
                    if (value is DateTime) return FormatDate((DateTime)value);
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        [SqliteFunction(Name = "tsql_getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetDateFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // GETDATE returns text in the FormatDate layout, built from the local clock,
                // rather than the datetime value SQL Server returns.
                return FormatDate(DateTime.Now);
            }
        }

        /// <summary>
        /// DATEDIFF(part, start, end)：跨越的边界数
        /// </summary>
        [SqliteFunction(Name = "tsql_datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateDiffFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? a = ToDate(args[1]), b = ToDate(args[2]);
                if (a == null || b == null) return DBNull.Value;
                DateTime x = a.Value, y = b.Value;
                switch (args[0].ToString().ToLowerInvariant())
                {
                    case "year": case "yy": case "yyyy":
                        return (long)(y.Year - x.Year);
                    case "month": case "mm": case "m":
                        return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
                    case "day": case "dd": case "d":
                        return (long)(y.Date - x.Date).TotalDays;
                    case "hour": case "hh":
                        return (long)(Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
                    case "minute": case "mi": case "n":
                        return (long)(Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
                    case "second": case "ss": case "s":
                        return (long)(Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
                    // Parts such as week, quarter, dayofyear and millisecond throw here, and
                    // DATEADD below does the same, although SQL Server accepts all of them.
                    default:
                        throw new NotSupportedException("DATEDIFF " + args[0]);
                }
            }

            private static long Trunc(DateTime date, long unit)
            {
                return date.Ticks - date.Ticks % unit;
            }
        }

        /// <summary>
        /// DATEADD(part, number, date)
        /// </summary>
        [SqliteFunction(Name = "tsql_dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateAddFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? d = ToDate(args[2]);
                if (d == null || IsNull(args[1])) return DBNull.Value;
                int n = (int)(long)To(args[1], Int);
                switch (args[0].ToString().ToLowerInvariant())
                {
                    case "year": case "yy": case "yyyy": return FormatDate(d.Value.AddYears(n));
                    case "month": case "mm": case "m": return FormatDate(d.Value.AddMonths(n));
                    case "day": case "dd": case "d": return FormatDate(d.Value.AddDays(n));
                    case "hour": case "hh": return FormatDate(d.Value.AddHours(n));
                    case "minute": case "mi": case "n": return FormatDate(d.Value.AddMinutes(n));
                    case "second": case "ss": case "s": return FormatDate(d.Value.AddSeconds(n));
                    default: throw new NotSupportedException("DATEADD " + args[0]);
                }
            }
        }

        /// <summary>
        /// CONVERT / CAST (type, length, value, style)：字符类型按样式格式化日期并截断到长度
        /// </summary>
        [SqliteFunction(Name = "tsql_convert", Arguments = 4, FuncType = FunctionType.Scalar)]
        private sealed class ConvertFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                object value = args[2];
                if (IsNull(value)) return DBNull.Value;
                string kind = Kind(args[0].ToString());
                if (kind != Text) return To(value, kind);
                string s;
                if (!IsNull(args[3]) && !(value is long) && !(value is double))
                {
                    DateTime date = ToDate(value).Value;
                    switch ((long)To(args[3], Int))
                    {
                        case 23: s = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); break;
                        case 108: s = date.ToString("HH:mm:ss", CultureInfo.InvariantCulture); break;
                        case 112: s = date.ToString("yyyyMMdd", CultureInfo.InvariantCulture); break;
                        case 120: s = date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
                        // Every other style, for example 101 or 103, yields the yyyy-MM-dd
                        // HH:mm:ss.fff form, whereas SQL Server gives each style its own layout.
                        default: s = FormatDate(date); break;
                    }
                }
                else
                {
                    s = (string)To(value, Text);
                }
                long length = (long)To(args[1], Int);
                return length > 0 && s.Length > length ? s.Substring(0, (int)length) : s;
            }
        }
    }
}
