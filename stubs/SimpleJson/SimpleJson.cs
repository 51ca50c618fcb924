// Stand-in for the SimpleJson library (SimpleJson.SimpleJson, SimpleJson.JsonObject): a replacement written
// from the game's calls that hands the work on to Newtonsoft.Json. Objects serialize their public fields.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJson
{
	// A JSON object read without a target type: a string-keyed map whose nested objects are JsonObjects too.
	public class JsonObject : Dictionary<string, object>
	{
	}

	public static class SimpleJson
	{
		// Date-like strings stay strings.
		static readonly JsonSerializerSettings Strings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

		public static string SerializeObject(object json)
		{
			return JsonConvert.SerializeObject(json);
		}

		public static T DeserializeObject<T>(string json)
		{
			if (typeof(T) == typeof(JsonObject)) return (T)Plain(JsonConvert.DeserializeObject<JToken>(json, Strings));
			return JsonConvert.DeserializeObject<T>(json);
		}

		// Objects become JsonObjects, arrays lists of objects, the rest their plain values.
		static object Plain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var obj = new JsonObject();
					foreach (var p in (JObject)token) obj[p.Key] = Plain(p.Value);
					return obj;
				case JTokenType.Array:
					return token.Select(Plain).ToList();
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
