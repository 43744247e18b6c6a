/*
 * Turns any object into JSON text using Json.NET's default settings.
 */
using Newtonsoft.Json;

namespace SoldeVex.SolreraES.Common
{
    public static class JSONHelper
    {
        public static string objectToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
