/*
 * Turns a DataTable or DataSet into an untyped JSON object tree by serializing it with Json.NET
 * and parsing that text back.
 */
using Newtonsoft.Json;
using System.Data;

namespace API_PRILAZA.Common
{
    public static class clsJson
    {
        public static object Deserializable(DataTable dataTable)
        {
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(dataTable));
        }

        public static object Deserializable(DataSet dataSet)
        {
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(dataSet));
        }
    }
}
