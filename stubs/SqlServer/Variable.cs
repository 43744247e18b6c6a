// Stand-in for SQL Server: a T-SQL variable or procedure parameter, with its declared type.
using System;
using System.Globalization;

namespace SqlServerStandIn
{
    internal sealed class Variable
    {
        public Variable(string type, object value)
        {
            Type = type;
            Value = DBNull.Value;
            Set(value);
        }

        public string Type { get; private set; }
        public object Value { get; private set; }

        /// <summary>
        /// Stores value as the declared type: text cut to the declared length, a whole number,
        /// or a float. NULL stays NULL; with no declared type (command parameters) the value
        /// stays as it is.
        /// </summary>
        public void Set(object value)
        {
            if (value == null || value is DBNull || Type == null)
            {
                Value = value ?? DBNull.Value;
                return;
            }
            int open = Type.IndexOf('(');
            string baseType = (open < 0 ? Type : Type.Substring(0, open)).ToUpperInvariant();
            switch (baseType)
            {
                case "VARCHAR":
                case "NVARCHAR":
                    string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                    int length;
                    if (open >= 0 && int.TryParse(Type.Substring(open + 1).TrimEnd(')'), out length) && text.Length > length)
                        text = text.Substring(0, length);
                    Value = text;
                    break;
                case "INT":
                    Value = value is string ? long.Parse(((string)value).Trim(), CultureInfo.InvariantCulture)
                        : (long)Math.Truncate(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case "FLOAT":
                    Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    break;
                default:
                    Value = value;
                    break;
            }
        }
    }
}
