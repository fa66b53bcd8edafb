using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// A group of save-data keys kept together as one JSON object in a single PlayerPrefs entry,
    /// named by GetBucketKey. A bucket claims its keys in AddKeys; SaveDataManager stores those keys
    /// here.
    /// </summary>
    public abstract class BucketBase
    {
        public abstract string GetBucketKey();

        /// <summary>
        /// Adds an entry for each key this bucket owns. The base bucket owns none.
        /// </summary>
        public virtual void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
        {
        }

        public bool TryGetValue(string key, out object value)
        {
            return GetValues().TryGetValue(key, out value);
        }

        /// <summary>
        /// Sets the value and writes the whole bucket to PlayerPrefs; PlayerPrefs.Save puts it on
        /// disk.
        /// </summary>
        public void SetValue(string key, object value)
        {
            Dictionary<string, object> values = GetValues();
            values[key] = value;
            PlayerPrefs.SetString(GetBucketKey(), JsonConvert.SerializeObject(values));
        }

        /// <summary>
        /// The bucket is read from PlayerPrefs on first use.
        /// </summary>
        private Dictionary<string, object> GetValues()
        {
            string json = PlayerPrefs.GetString(GetBucketKey(), string.Empty);
            return string.IsNullOrEmpty(json)
                ? new Dictionary<string, object>()
                : JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }
    }
}
