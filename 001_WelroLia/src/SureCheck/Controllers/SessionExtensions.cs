/*
 * Extension methods that serialize any object to JSON and parse JSON back into a typed value with
 * Newtonsoft.Json.
 */
namespace SureCheck.Controllers
{
    using Newtonsoft.Json;
	
    internal static class SessionExtensions
    {
        public static string AsJson(this object o) => JsonConvert.SerializeObject(o);

        public static T FromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
	}
}
