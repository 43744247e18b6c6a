using System;
using System.Globalization;

namespace SoldeVex.SolreraES.Core.Util
{
    /// <summary>
    /// Turns dates into the text forms that the database stores.
    /// </summary>
    public class DateConverter
    {
        private static DateConverter instance = null;
        public static DateConverter Instance
        {
            get
            {
                if (instance == null)
                    instance = new DateConverter();
                return instance;
            }
        }

        /// <summary>
        /// The eight-character database date, yyyyMMdd.
        /// </summary>
        public string DatetimeToDateStrDB8(DateTime value)
        {
            return value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
