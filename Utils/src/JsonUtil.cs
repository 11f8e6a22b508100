using System;
using Newtonsoft.Json;

namespace Utils
{
    public class JsonUtil
    {
        /// <summary>
        /// Failures are logged and default(T) is returned.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return default(T);
        }

        public static string ToJsonString(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
