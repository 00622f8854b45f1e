/*
 * Turns a JSON text of query templates into an FtsConfig with Newtonsoft.Json. FtsConfigModel
 * rejects empty input and exposes the parsed result, while FtsConfig maps each JSON key (where,
 * string, number, limit, orderby) to one template string.
 */
using Newtonsoft.Json;
using System;

namespace RUIANSearchAddin.Models
{
    public class FtsConfigModel
    {
        private FtsConfig _config;

        public FtsConfig Config
        {
            get { return _config; }
            set { _config = value; }
        }

        public FtsConfigModel(string configJson)
        {
            // Whitespace-only text such as "  " trims to empty and is rejected here; a null
            // configJson fails earlier, inside Trim, with NullReferenceException.
            if (string.IsNullOrEmpty(configJson.Trim()))
                throw new ArgumentNullException("Sablona pro SQL dotazy je prazdna.");

            // Only the JsonProperty names below are mapped, so any of those keys missing from the
            // text leaves its template property null.
            this.Config = JsonConvert.DeserializeObject<FtsConfig>(configJson);
        }
    }

    public class FtsConfig
    {
        private string _queryTemplate;
        private string _stringValueTemplate;
        private string _numberValueTemplate;
        private string _limitValueTemplate;
        private string _orderByTemplate;

        /// <summary>
        /// The JSON key "where" fills this property, whose backing field is named _queryTemplate.
        /// </summary>
        [JsonProperty("where")]
        public string WhereClauseTemplate
        {
            get { return _queryTemplate; }
            set { _queryTemplate = value; }
        }

        [JsonProperty("string")]
        public string StringTemplate
        {
            get { return _stringValueTemplate; }
            set { _stringValueTemplate = value; }
        }

        [JsonProperty("number")]
        public string NumberTemplate
        {
            get { return _numberValueTemplate; }
            set { _numberValueTemplate = value; }
        }

        [JsonProperty("limit")]
        public string LimitTemplate
        {
            get { return _limitValueTemplate; }
            set { _limitValueTemplate = value; }
        }

        [JsonProperty("orderby")]
        public string OrderByTemplate
        {
            get { return _orderByTemplate; }
            set { _orderByTemplate = value; }
        }
    }
}
