/*
 * The typed getters and setters all go through GetValue and SetValue, which choose a bucket by
 * exact key. GetBucket sees the combined key, so a sub-keyed value goes to a registered bucket
 * only if that combined key was claimed. Every set marks the manager dirty, and Save(false) writes
 * only then. The static constructor registers BucketABSettings before first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// The game's saved values. A key claimed by a registered bucket is stored in that bucket; every
    /// other key goes to the default bucket. Each bucket is one JSON entry in PlayerPrefs.
    /// Sub-keyed values are stored under "key_subKey".
    /// </summary>
    public static class SaveDataManager
    {
        /// <summary>
        /// Receives every key that no registered bucket claims; GetBucketKey names its PlayerPrefs
        /// entry.
        /// </summary>
        private class DefaultBucket : BucketBase
        {
            public override string GetBucketKey()
            {
                return "BUCKET_DEFAULT";
            }
        }

        /// <summary>
        /// Maps each claimed key to its bucket and is filled only through RegisterBucket.
        /// </summary>
        private static readonly Dictionary<string, BucketBase> s_keyBuckets = new Dictionary<string, BucketBase>();
        private static readonly BucketBase s_defaultBucket = new DefaultBucket();
        private static bool s_dirty;

        static SaveDataManager()
        {
            RegisterBucket(new BucketABSettings());
        }

        public static void RegisterBucket(BucketBase bucket)
        {
            // The bucket writes its own keys into s_keyBuckets; from then on lookups of those keys
            // resolve to it.
            bucket.AddKeys(s_keyBuckets);
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            // Convert accepts a stored value of another type, so an int 1 reads as true, but a
            // string that Convert can't parse as a bool throws.
            return Convert.ToBoolean(GetValue(key, defaultValue));
        }

        public static bool GetBool(string key, string subKey, bool defaultValue = false)
        {
            return GetBool(CombineKey(key, subKey), defaultValue);
        }

        public static void SetBool(string key, bool value)
        {
            SetValue(key, value);
        }

        public static void SetBool(string key, string subKey, bool value)
        {
            SetValue(CombineKey(key, subKey), value);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Convert.ToInt32(GetValue(key, defaultValue));
        }

        public static void SetInt(string key, int value)
        {
            SetValue(key, value);
        }

        public static long GetLong(string key, long defaultValue = 0)
        {
            // Convert widens a stored int, so GetLong also reads keys that were written with
            // SetInt.
            return Convert.ToInt64(GetValue(key, defaultValue));
        }

        public static void SetLong(string key, long value)
        {
            SetValue(key, value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Convert.ToString(GetValue(key, defaultValue));
        }

        public static void SetString(string key, string value)
        {
            SetValue(key, value);
        }

        /// <summary>
        /// Writes PlayerPrefs to disk, when something changed since the last save or when forced.
        /// </summary>
        public static void Save(bool force)
        {
            if (force || s_dirty)
            {
                PlayerPrefs.Save();
                // Cleared only after a write, so a skipped Save(false) keeps pending changes
                // marked.
                s_dirty = false;
            }
        }

        private static string CombineKey(string key, string subKey)
        {
            // Key "level" with subKey "3" is stored as "level_3".
            return key + "_" + subKey;
        }

        private static BucketBase GetBucket(string key)
        {
            BucketBase bucket;
            // Matching is exact and case-sensitive, and a null key makes TryGetValue throw.
            return s_keyBuckets.TryGetValue(key, out bucket) ? bucket : s_defaultBucket;
        }

        private static object GetValue(string key, object defaultValue)
        {
            object value;
            // On a miss the default is returned, not stored.
            return GetBucket(key).TryGetValue(key, out value) ? value : defaultValue;
        }

        private static void SetValue(string key, object value)
        {
            GetBucket(key).SetValue(key, value);
            // Marks dirty on every set, even when the value is unchanged, so the next Save(false)
            // writes.
            s_dirty = true;
        }
    }
}
