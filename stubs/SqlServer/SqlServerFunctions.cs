// Stand-in for SQL Server: the functions of SQL Server and of the program's database that SQLite
// lacks, registered with SQLite: GETDATE(), DATEDIFF(day, a, b), QUOTENAME(name),
// fn_formatdatetime(date, format) and fn_formatdatetime_indonesia(yyyymmdd, format).
using Mono.Data.Sqlite;
using System;
using System.Globalization;

namespace SqlServerStandIn
{
    internal static class SqlServerFunctions
    {
        public static void Register()
        {
            SqliteFunction.RegisterFunction(typeof(GetDate));
            SqliteFunction.RegisterFunction(typeof(DateDiff));
            SqliteFunction.RegisterFunction(typeof(QuoteName));
            SqliteFunction.RegisterFunction(typeof(FormatDateTime));
            SqliteFunction.RegisterFunction(typeof(FormatDateTimeIndonesia));
        }

        /// <summary>
        /// A date given as yyyymmdd, yyyy-mm-dd, yyyy-mm-dd hh:mi:ss or another invariant form.
        /// </summary>
        private static DateTime ParseDate(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            DateTime date;
            if (DateTime.TryParseExact(text, new[] { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date in a format such as 'yyyymmdd' or 'dd-mm-yyyy' (mm is the month); NULL or
        /// empty text gives NULL.
        /// </summary>
        private static object Format(object[] args)
        {
            if (args[0] == null || args[0] is DBNull || Convert.ToString(args[0], CultureInfo.InvariantCulture).Trim() == "")
                return DBNull.Value;
            string format = Convert.ToString(args[1], CultureInfo.InvariantCulture).ToLowerInvariant().Replace("mm", "MM");
            return ParseDate(args[0]).ToString(format, CultureInfo.InvariantCulture);
        }

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // Gives the current local time as yyyy-MM-dd HH:mm:ss text, whereas SQL Server's
                // GETDATE returns a datetime value.
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }

        [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string unit = Convert.ToString(args[0]).ToLowerInvariant();
                if (unit != "day" && unit != "dd" && unit != "d")
                    throw new NotSupportedException("The SQL Server stand-in counts DATEDIFF in days only.");
                if (args[1] is DBNull || args[2] is DBNull)
                    return DBNull.Value;
                return (long)(ParseDate(args[2]).Date - ParseDate(args[1]).Date).TotalDays;
            }
        }

        [SqliteFunction(Name = "QUOTENAME", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class QuoteName : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // A NULL argument gives [] here, because Convert.ToString turns DBNull into empty
                // text; SQL Server's QUOTENAME returns NULL for NULL input.
                return "[" + Convert.ToString(args[0]).Replace("]", "]]") + "]";
            }
        }

        [SqliteFunction(Name = "fn_formatdatetime", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class FormatDateTime : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return Format(args);
            }
        }

        [SqliteFunction(Name = "fn_formatdatetime_indonesia", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class FormatDateTimeIndonesia : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return Format(args);
            }
        }
    }
}
