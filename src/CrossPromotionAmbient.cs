/*
 * Plays a cross-promotion video as ambient content through a CrossPromotion component on the same
 * GameObject, and reports taps to analytics. The public Init stores the locations and optional
 * dependencies that the private Init reads. Start runs the private Init once, and OnEnable reruns
 * it on each later enable. Every pass hides the promotion and plays it again only when the device
 * is online and the location passes all three CanShow checks.
 */
using UnityEngine;
using Application = UnityEngine.Application;
using Core.Utils;
using Core.Analytics;
using System.Collections.Generic;

public class CrossPromotionAmbient : BaseBehaviour {

    private CrossPromotion m_crossPromotion;
    private string m_crossPromoLocation;
    private string m_analyticsLocation;
    /// <summary>
    /// Set at the end of Start so OnEnable skips the first enable, which Unity runs before Start;
    /// Start does that first setup itself.
    /// </summary>
    private bool m_started;
    /// <summary>
    /// Cleared after the first Initialize, so the list is handed over only once.
    /// </summary>
    private List<CrossPromotion.VisualDependency> m_visualDependencies;

    public void PressedButton()
    {
        m_crossPromotion.PressedAd();
        string name = m_crossPromotion.GetCurrentAdAnalyticName();
        var analyticsParams = new List<Dispatcher.Param>();
        analyticsParams.Add(new Dispatcher.Param("name", name));
        analyticsParams.Add(new Dispatcher.Param("location", m_analyticsLocation));
        // Sent with the current ad's name and the analytics location, not the cross-promo
        // location.
        Dispatcher.SendEvent("ambient_video_clicked", analyticsParams.ToArray());
    }

    public void Init(string crossPromoLocation, string analyticsLocation, List<CrossPromotion.VisualDependency> dependencies = null)
    {
        m_analyticsLocation = analyticsLocation;
        m_crossPromoLocation = crossPromoLocation;
        m_visualDependencies = dependencies;
    }

    protected override void Start()
    {
        base.Start();

        Init();

        m_started = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (m_started)
        {
            Init();
        }
    }

    private void Init()
    {
        bool isFirstInit = false;
        // The component is fetched only once. isFirstInit is true only on that first pass, so
        // Initialize runs a single time.
        if (m_crossPromotion == null)
        {
            m_crossPromotion = GetComponent<CrossPromotion>();
            isFirstInit = true;
        }

        // Hidden first on every pass, so nothing here shows it again when offline, when no
        // settings exist or when a check fails.
        m_crossPromotion.Hide();

        bool connectedToInternet = Application.internetReachability != NetworkReachability.NotReachable;
        if (connectedToInternet)
        {
            // GetLocationSettings can return null for an unknown location, which the check below
            // treats as nothing to show.
            Evrario.CrossPromotionLocation location = MonoSingleton<Evrario.CrossPromotionManager>.Instance.GetLocationSettings(m_crossPromoLocation);
            if (location != null)
            {
                if (location.CanShow() && location.CanShow_BootsBetween() && location.CanShow_TimeBefore())
                {
                    if (isFirstInit)
                    { 
                        m_crossPromotion.Initialize(m_crossPromoLocation, m_visualDependencies);
                        m_visualDependencies = null;
                    }
                    m_crossPromotion.PlayAd(null, null, true);
                }
            }
        }
    }

}
