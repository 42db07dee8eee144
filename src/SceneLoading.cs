/*
 * Loads "mainscene" asynchronously at start and fills loadingBar with the load progress each frame
 * until it is done.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneLoading : MonoBehaviour {

    public Image loadingBar;

    IEnumerator Start () {
        yield return LoadLevelWithProgress("mainscene");
    }

    IEnumerator LoadLevelWithProgress(string level){
        AsyncOperation async = SceneManager.LoadSceneAsync(level);

        // Unity reports progress up to 0.9 until activation, so the bar sits near 90% when the
        // scene switches.
        while(!async.isDone){
            //Loading bar progress
            loadingBar.fillAmount = async.progress;
            yield return null;
        }
    }
}
