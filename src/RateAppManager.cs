using Core.Utils;
using UnityEngine;

/// <summary>
/// The rate-us prompt, in place of the store's review dialog: it is asked for and printed.
/// </summary>
public class RateAppManager : MonoSingleton<RateAppManager>
{
    protected override void Init()
    {
    }

    public void SendShowRateAppEvent()
    {
        Debug.Log("[rate] rate-us prompt shown");
    }
}
