using System;
using Core.Utils;
using UnityEngine;

/// <summary>
/// Asks for the rate-us prompt: ShowRateApp listeners open it.
/// </summary>
public class RateAppManager : MonoSingleton<RateAppManager>
{
    public static event Action ShowRateApp;

    protected override void Init()
    {
    }

    public void SendShowRateAppEvent()
    {
        Debug.Log("Rate app prompt requested");
        if (ShowRateApp != null)
        {
            ShowRateApp();
        }
    }
}
