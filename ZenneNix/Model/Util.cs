/*
 * Deep-copies an object by a Json.NET round trip, so only serialized state survives and shared
 * references become separate copies.
 */
using Newtonsoft.Json;

namespace ZenneNix.Model
{
	public static class Util
	{
		public static T CloneDeep<T>(this T target)
		{
			return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(target));
		}
	}
}
