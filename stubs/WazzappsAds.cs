// Stand-in for the Wazzapps ads SDK (Wazzapps.WazzappsAds): nothing is fetched. An ad is ready 1.5 s
// after the component wakes and 30 s after each one shown; the viewer closes it at once. The "see
// also" button loads a text and a blank picture, and its action opens the promoted game's page.
using System;
using UnityEngine;

namespace Wazzapps {

    public class WazzappsAds : MonoBehaviour {

        public static class SeeAlsoButton {
            public static string Text;
            public static Texture2D Texture;
        }

        public static event Action AdClosed;
        public static event Action ButtonLoaded;

        static WazzappsAds instance;
        public bool isAdReady;
        float readyAt;

        /// <summary>A new scene's SDK starts with no handlers from the old one.</summary>
        void Awake () {
            instance = this;
            AdClosed = null;
            ButtonLoaded = null;
            readyAt = Time.time + 1.5f;
        }

        void Update () {
            if (Time.time >= readyAt)
                isAdReady = true;
        }

        public static void ShowAd () {
            Console.WriteLine ("[Wazzapps] ad shown and closed");
            instance.isAdReady = false;
            instance.readyAt = Time.time + 30;
            if (AdClosed != null)
                AdClosed ();
        }

        public static void LoadButton () {
            SeeAlsoButton.Text = "See also";
            SeeAlsoButton.Texture = new Texture2D (128, 128);
            if (ButtonLoaded != null)
                ButtonLoaded ();
        }

        public static void RunButtonAction () {
            Application.OpenURL ("market://details?id=see.also");
        }
    }
}
