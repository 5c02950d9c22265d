/*
 * Loads an interstitial ad with ID at start; Mostrar shows it and then loads the next one.
 */
using UnityEngine;

public class IniciarInterticial : MonoBehaviour
{
    public string ID;

    // Start is called before the first frame update
    void Start()
    {        
        var manager = EasyGoogleMobileAds.GetInterstitialManager();
        manager.PrepareInterstitial(ID);
    }

    public void Mostrar()
    {
        EasyGoogleMobileAds.GetInterstitialManager().ShowInterstitial();
        EasyGoogleMobileAds.GetInterstitialManager().PrepareInterstitial(ID);
    }
}
