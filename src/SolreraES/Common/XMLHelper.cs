using SoldeVex.SolreraES.Core.Application.Message;
using System.IO;
using System.Xml.Serialization;

namespace SoldeVex.SolreraES.Common
{
    public static class XMLHelper
    {
        /// <summary>
        /// The value as XML text, in the data of the result.
        /// </summary>
        public static SolreraResult Serialize(object value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return new SolreraResult { success = true, data = writer.ToString() };
            }
        }
    }
}
