/*
 * Keeps three ad providers on its own game object and shows one ready provider picked at random.
 * Awake adds each provider, sets its OnReady to add it to the ready list once, starts it loading,
 * and keeps the object alive across scene loads. Show rebuilds the ready list by asking each
 * provider isReady, shows the chosen one, sets it to reload when it closes, and then asks idle
 * providers to load again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AdsManager : MonoBehaviour
{
    static AdsManager m_inst;
    List<Ads> adslist;
    List<Ads> readylist;

    public static AdsManager Instance { get { return m_inst; } }

    void Awake()
    {
        m_inst = this;
        adslist = new List<Ads>();
        readylist = new List<Ads>();

        Ads ad1 = gameObject.AddComponent<Admob>();
        adslist.Add(ad1);
        ad1.OnReady = () => {
            if (!readylist.Contains(ad1))
            {
                readylist.Add(ad1);
            }
        };
        
        ad1.LoadAd();
       
        

        
        Ads ad2 = gameObject.AddComponent<UnityAds>();
        ad2.OnReady = () => {
            if (!readylist.Contains(ad2))
            {
                readylist.Add(ad2);
            }
        };
        adslist.Add(ad2);
        ad2.LoadAd();

        Ads ad3 = gameObject.AddComponent<AdChartboost>();
        adslist.Add(ad3);
        ad3.OnReady = () =>
        {
            if (!readylist.Contains(ad3))
            {
                readylist.Add(ad3);
            }
        };
        ad3.LoadAd();
            

        DontDestroyOnLoad(gameObject);

    }

    public void Show()
    {
        
        collectReadlist();
        if (readylist.Count > 0)
        {
            // With int bounds Range leaves out the upper bound, so with three ready ads idx is 0,
            // 1 or 2.
            int idx = UnityEngine.Random.Range(0, readylist.Count);
            Debug.Log("ready =" + readylist.Count + " selected=" + idx);
            Ads ad = readylist[idx];
            readylist.Remove(ad);
            ad.ShowAd();
            ad.OnClose = () => {
                ad.LoadAd();
            };
        }

        foreach (var ad in adslist)
        {
            // A provider that is neither in the ready list nor loading is asked to load, so a
            // later Show can pick it.
            if (!readylist.Contains(ad) && !ad.isLoading())
            {
                ad.LoadAd();
            }
        }
        
    }

    public bool isReady()
    {
        return readylist.Count > 0;
    }

    void collectReadlist()
    {
        readylist.Clear();
        foreach (var ad in adslist)
        {
            if (ad.isReady())
            {
                readylist.Add(ad);
            }
        }
    }

}
