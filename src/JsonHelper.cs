/*
 * Converts typed objects to and from JSON strings with DataContractJsonSerializer over UTF-8
 * bytes. It also parses untyped JSON into dynamic objects through a shared JavaScriptSerializer
 * with DynamicJsonConverter registered.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web.Script.Serialization;

namespace IxveTor
{
    public class JsonHelper
    {
        public static string JsonSerializer<T>(T t)
        {
            // A new serializer is built on each call for the static type T, not for the runtime
            // type of t.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                ser.WriteObject(ms, t);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static T JsonDeserialize<T>(string jsonString)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                // Malformed JSON throws here rather than returning null; LoadSettings catches that
                // exception.
                return (T)ser.ReadObject(ms);
            }
        }

        private static JavaScriptSerializer serializer;
        public static JavaScriptSerializer Serializer
        {
            get
            {
                // The serializer is created on first use and then reused. It is stored only after
                // its converter is registered, so no other thread can take it without one.
                if (serializer == null)
                {
                    var created = new JavaScriptSerializer();
                    created.RegisterConverters(new[] { new DynamicJsonConverter() });
                    serializer = created;
                }
                return serializer;
            }
        }

        public static dynamic JsonDeserialize(string jsonString)
        {
            return Serializer.Deserialize(jsonString, typeof(object));
        }
    }
}
