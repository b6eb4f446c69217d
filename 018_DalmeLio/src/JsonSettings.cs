/*
 * Stores key/value settings in UserData.json under a folder that SetFolderPath must supply first.
 * Each call reads the whole file, and each write rewrites all of it.
 */
using System.IO;
using Newtonsoft.Json.Linq;

public static class JsonSettings
{
	static string _path;

	public static string GetFolderPath() => _path;

	public static void SetFolderPath(string value) => _path = value;

	static string InternalPath()
	{
		return System.IO.Path.Combine(GetFolderPath(), "UserData.json");
	}

	static void InternalEnsureJsonFile()
	{
		try
		{
			if (!Directory.Exists(GetFolderPath()))
			{
				Directory.CreateDirectory(GetFolderPath());
			}

			if (!File.Exists(InternalPath()))
			{
				File.WriteAllText(InternalPath(), "{}");
			}
		}
		catch { }
	}
	public static void SetSetting(string key, object value)
	{
		try
		{
			InternalEnsureJsonFile();

			JObject optionsAll = JObject.Parse(File.ReadAllText(InternalPath()));
			optionsAll[key] = JToken.FromObject(value);
			File.WriteAllText(InternalPath(), optionsAll.ToString());
		}
		catch { }
	}

	/// <summary>
	/// Returns default(T) when the key is absent, the file cannot be read or parsed, or the value
	/// does not convert. For example, with {"a":1}, GetSetting&lt;int&gt;("b") gives 0.
	/// </summary>
	public static T GetSetting<T>(string key)
	{
		try
		{
			InternalEnsureJsonFile();

			JObject optionsAll = JObject.Parse(File.ReadAllText(InternalPath()));

			return optionsAll.ContainsKey(key) ? optionsAll[key].ToObject<T>() : default(T);
		}
		catch { return default; }
	}
}
