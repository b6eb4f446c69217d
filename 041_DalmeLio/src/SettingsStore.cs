/*
 * Keeps app settings as top-level keys of one JSON object in UserData.json. The file sits in a
 * folder that must be set first through LoadSetting(string). Each save or load creates the folder
 * and a "{}" file if they are missing. The whole file is then read, and for a save it is
 * rewritten. Errors are swallowed: a failed save does nothing, and a failed load returns
 * default(T).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

public static class SettingsStore
{
    static string ConfigDirectory { get; set; }

    public static string GetFolder() => ConfigDirectory;
    public static void LoadSetting(string configDirectory) => ConfigDirectory = configDirectory;

    private static string ConfigPath()
    {
        // The same file as JsonSettings (018): UserData.json in the data folder.
        return Path.Combine(GetFolder(), "UserData.json");
    }

   private static void CreateConfigIfNotExist()
    {
        try
        {
            // If the folder was never set, CreateDirectory throws, and the empty catch absorbs it.
            if (!Directory.Exists(GetFolder()))
                Directory.CreateDirectory(GetFolder());

            if (!File.Exists(ConfigPath()))
                File.WriteAllText(ConfigPath(), "{}");
        }
        catch
        {

        }

    }

    public static void SaveSetting(string config, object obj)
    {
        try
        {
            CreateConfigIfNotExist();
            var jsonObj = JObject.Parse(File.ReadAllText(ConfigPath()));
            // This adds the key or replaces its value. For example, saving ("Theme", "Dark") to {}
            // gives {"Theme":"Dark"}.
            jsonObj[config] = JToken.FromObject(obj);
            File.WriteAllText(ConfigPath(), jsonObj.ToString());
         } catch
         {

         }
    }

    public static T LoadSetting<T>(string config)
    {
        try
        {
            CreateConfigIfNotExist();
            var jsonObj = JObject.Parse(File.ReadAllText(ConfigPath()));
            if (!jsonObj.ContainsKey(config))
                return default(T);
            // A missing key, unreadable JSON or a value that cannot convert to T all yield
            // default(T), for example 0 for int.
            return jsonObj[config].ToObject<T>();
        }
        catch
        {
            return default(T);
        }
    }

 }
