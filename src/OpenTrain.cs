using UnityEngine;
using UnityEngine.Advertisements;

public class OpenTrain : MonoBehaviour {

    /// <summary>
    /// Unity Ads starts with test mode off. Unsupported platforms only log.
    /// </summary>
    void Awake () {
        if (Advertisement.isSupported) {
            Advertisement.Initialize ("YOUR_UNITY_ADS_GAME_ID", false);
        } else {
            Debug.Log("Platform not supported");
        }
    }

    public delegate void UnityAdsCallback <T>(T value);

    /// <summary>
    /// Shows "rewardedVideoZone" if it is ready. The result callback runs once: true only for
    /// Finished, and false for Skipped, Failed or a zone that is not ready.
    /// </summary>
    public static void showAd (UnityAdsCallback<bool> onVideoPlayed ) {
        string zone = "rewardedVideoZone";
        ShowOptions options = new ShowOptions
        {
            resultCallback = result => {
                switch(result){
                    case ShowResult.Finished:
                        onVideoPlayed(true);
                        break;
                    case ShowResult.Skipped:
                        onVideoPlayed(false);
                        break;
                    case ShowResult.Failed:
                        onVideoPlayed(false);
                        break;
                }
            }
        };
        if (Advertisement.isReady(zone))
            Advertisement.Show (zone, options);
        else
            onVideoPlayed(false);
    }
}
