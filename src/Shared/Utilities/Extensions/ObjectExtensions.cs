using System.Text;
using Newtonsoft.Json;

namespace Selvavan.Antenno.Mobile.Shared.Utilities.Extensions
{
    /// <summary>
    /// Turns an object into bytes and back, e.g. for intent extras. The JSON keeps each object's
    /// type, so lists of interfaces come back with their concrete items.
    /// </summary>
    public static class ObjectExtensions
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        public static byte[] ToByteArray(this object obj)
        {
            return obj == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, Settings));
        }

        public static object ToObject(this byte[] bytes)
        {
            return bytes == null ? null : JsonConvert.DeserializeObject(Encoding.UTF8.GetString(bytes), Settings);
        }
    }
}
