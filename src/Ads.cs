/*
 * Base class for ad providers. Every virtual member here does nothing or reports false, so a
 * subclass must override them to load, show and report its state, and AdsManager sets OnReady and
 * OnClose.
 */
using System;
using UnityEngine;

public class Ads : MonoBehaviour
{
    protected string url = "http://switch.example/switchv2.php?appname=sanlite&store=";

    public Action OnReady;
    public Action OnClose;    

    protected string GetUrl()
    {
        return url + ReleaseVersion.Instance.Channel;
    }

    public virtual bool isEnable()
    {
        return false;
    }

    public virtual void LoadAd() { }
    public virtual void ShowAd() { }
    public virtual bool isReady() { return false; }
    public virtual bool isShowing() { return false; }
    public virtual bool isLoading() { return false; }
}
