using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Shows the tutorial hints on the cabin controls. Manager decides whether a hint is due; showing
/// tutorial N saves "tutor" + N, so it is shown only once.
/// </summary>
public class Tutorial : MonoBehaviour {

    public string[]     tutorText = { "Hold both levers to drive the train" };

    List<GameObject> allTutors = new List<GameObject>();

    /// <summary>
    /// Puts a hint holding text, width pixels wide, on child "child" of the cabin "parent" under
    /// Manager's gameMenu.
    /// </summary>
    public void showTutor (int number, string text, string parent, string child, int width) {
        GameObject tutor = new GameObject ("tutor" + number, typeof(RectTransform));
        tutor.AddComponent<Text> ().text = text;
        tutor.GetComponent<RectTransform> ().sizeDelta = new Vector2 (width, tutor.GetComponent<RectTransform> ().sizeDelta.y);
        tutor.transform.parent = SFun.getChildGameObject (SFun.getChildGameObject (this.GetComponent<Manager> ().gameMenu, parent), child).transform;
        allTutors.Add (tutor);
        PlayerPrefs.SetInt ("tutor" + number, 1);
    }

    public void closeAllTutor () {
        for (int i = 0; i < allTutors.Count; i++) {
            Destroy (allTutors [i]);
        }
        allTutors.Clear ();
    }
}
