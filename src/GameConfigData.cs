/*
 * Serializable configuration: a game config holds subscription data, which lists product ids,
 * per-store product ids and subscribe screens that each offer two product slots. A
 * case-insensitive tag lookup chooses the screen to show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameConfigData : DataFile
{
    public SubscribeData SubscribeData;
}



[Serializable]
public class SubscribeData: BaseData
{
    public string DefaultSubscribeScreenTag;
    public List<string> SubscriptionProductIds = new List<string>();
    public List<StoreSpecificId> StoreSpecificSubscriptionProductIds = new List<StoreSpecificId>();
    public List<SubscribeScreenData> SubscribeScreens = new List<SubscribeScreenData>();

    /// <summary>
    /// Returns the first screen whose Tag equals tag under ordinal case-insensitive comparison,
    /// e.g. "main" matches "MAIN". It returns null when nothing matches or the list is empty; a
    /// null tag matches only a screen whose Tag is also null.
    /// </summary>
    public SubscribeScreenData GetSubscribeScreenForTag(string tag)
    {
        SubscribeScreenData retVal = null;
        foreach(SubscribeScreenData scData in SubscribeScreens)
        {
            if (String.Equals(tag, scData.Tag, StringComparison.OrdinalIgnoreCase))
            {
                retVal = scData;
                break;
            }
        }
        return retVal;
    }
}

[Serializable]
public class StoreSpecificId
{
    public string ProductId;
    public string StoreSpecificProductId;
    public string StoreName;
}


[Serializable]
public class SubscribeScreenData: BaseData
{
    public string Tag;
    public string TrailerVideoURL;
    public string FeatureVideoURL;
    public string ScreenPrefab;
    public SubscriptionProductInfo Product1;
    public SubscriptionProductInfo Product2;
}

[Serializable]
public class SubscriptionProductInfo
{
    public string ProductId;
    public string Period;
}
