// Replacement for the MiniJSON copy inside the deltaDNA SDK (DeltaDNA.MiniJSON.Json): the JSON text of an object
// (dictionaries, lists, strings, numbers, booleans), on Newtonsoft.Json.
using Newtonsoft.Json;

namespace DeltaDNA.MiniJSON
{
	public static class Json
	{
		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj, Formatting.None);
		}
	}
}
