/*
 * Wraps Newtonsoft.Json for converting objects to and from JSON, and turns a DateTime into
 * milliseconds since the Unix epoch.
 */
namespace FactoryApplication
{
    using Newtonsoft.Json;

    internal class JsonTool
    {
        // 序列化 Json
        public static string SerializeJSON<T>(T data)
        {
            return JsonConvert.SerializeObject(data);
        }

        // 反序列化 Json
        public static T? DeserializeJSON<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        // 时间戳
        public static long ConvertToTimeStamp(DateTime time)
        {
            var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Eight hours are subtracted before measuring from the UTC epoch, and the input's Kind
            // is ignored; for example, 1970-01-01 08:00 gives 0.
            return (long)(time.AddHours(-8) - start).TotalMilliseconds;
        }
    }
}
