/*
 * Save-data bucket that claims the A/B group key and the FTUE group key. AddKeys registers them in
 * a shared key-to-bucket map; Dictionary.Add throws if either key is already present.
 */
using Core.Utils;
using System.Collections.Generic;
using UnityEngine;

public class BucketABSettings : BucketBase
{

    private const string BUCKET_KEY = "BUCKET_AB_GAME_SETTINGS";
    public const string AB_GROUP_KEY = "AB_GROUP_KEY";
    public const string FTUE_AB_GROUP_KEY = "FTUE_AB";

    public override string GetBucketKey()
    {
        return BUCKET_KEY;
    }

    public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
    {
        base.AddKeys(keyBucketDict);
        keyBucketDict.Add(AB_GROUP_KEY, this);
        keyBucketDict.Add(FTUE_AB_GROUP_KEY, this);
    }
}
