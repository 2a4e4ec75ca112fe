using System;
using Newtonsoft.Json;

namespace Elvilia.Helpers
{
    public class JsonTypeConverter
    {
        /// <summary>
        /// Convert one object to the other type using Json serialization
        /// 
        /// WARNING: Properies serialized and deserialized can differ...
        /// </summary>
        /// <typeparam name="T">Target type</typeparam>
        /// <param name="src">Source object</param>
        /// <returns>Object with cloned data</returns>
        public T ConvertTo<T>(object src)
        {
            // Only members the serializer writes and T can read carry over. A null source becomes
            // "null" and yields default(T).
            string json = JsonConvert.SerializeObject(src);
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
