/*
 * Loads the add-in's JSON settings once, at construction: the given path is resolved against the
 * folder holding the running assembly, then the file is read whole and deserialized into the
 * AddInConfig kept in Config.
 */
using System;
using System.Reflection;
using System.IO;
using Newtonsoft.Json;

namespace RUIANSearchAddin.Models
{
    public class AddInConfigModel
    {
        private AddInConfig _config;
        public AddInConfig Config
        {
            get{ return _config; }
            set { _config = value; }
        }

        public AddInConfigModel(string configFilePath)
        {
            //načíst json file
            Config = TrySetConfigFromFile(configFilePath);
        }

        private AddInConfig TrySetConfigFromFile(string configFilePath)
        {
            string configFileContent;
            string configFileFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), configFilePath);
            // A missing file stops construction with a FileNotFoundException that names the full
            // resolved path.
            if (!File.Exists(configFileFullPath)) { throw new FileNotFoundException(String.Format("Nepodařilo se nalézt soubor {0}.", configFileFullPath)); }

            using (StreamReader sr = new StreamReader(configFileFullPath))
            {
                configFileContent = sr.ReadToEnd();
            }

            return JsonConvert.DeserializeObject<AddInConfig>(configFileContent);
        }
    }
}
