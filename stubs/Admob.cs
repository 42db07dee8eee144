// Stand-in for the AdMob plug-in's component (Admob): nothing is fetched; GameOver prints the
// interstitial it would show.
using System;
using UnityEngine;

public class Admob : MonoBehaviour {

    public void GameOver () {
        Console.WriteLine ("[AdMob] interstitial shown");
    }
}
