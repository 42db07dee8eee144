/*
 * Static helpers for Unity objects: a name lookup in a hierarchy, copying a sprite's region into
 * its own texture, sibling reordering, screen size from anchors, and a five-minute gate on the
 * stored ad show time.
 */
using UnityEngine;
using System;

public class SFun  {

    public static GameObject getChildGameObject(GameObject fromGameObject, string withName) {
        // The search includes inactive objects and the root itself, and returns the first match in
        // that order, or null if none matches.
        Transform[] ts = fromGameObject.transform.GetComponentsInChildren<Transform>(true);
        foreach (Transform t in ts) if (t.gameObject.name == withName) return t.gameObject;
        return null;
    }

    public static  Texture2D textureFromSprite(Sprite sprite)
    {
        // Only the width is compared. A sprite as wide as its texture returns the shared texture
        // itself rather than a copy.
        if (sprite.rect.width != sprite.texture.width)
        {
            Texture2D newTexture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);
            Color[] newColors = sprite.texture.GetPixels((int)sprite.textureRect.x,
                                                         (int)sprite.textureRect.y,
                                                         (int)sprite.textureRect.width,
                                                         (int)sprite.textureRect.height);
            newTexture.SetPixels(newColors);
            newTexture.Apply();
            return newTexture;
        }
        else
            return sprite.texture;
    }

    public static void moveInHierarchy(int delta, GameObject go) {
        int current = go.transform.GetSiblingIndex();
        go.transform.SetSiblingIndex(current + delta);
    }

    public static Vector2 getSizeGameObject(GameObject go) {
        // Size comes from the anchor span alone, and offsets are ignored. For example, anchors
        // 0.25 to 0.75 on a 1080-pixel-wide screen give 540.
        float width = Screen.width *
            (go.GetComponent<RectTransform>().anchorMax.x - 
                go.GetComponent<RectTransform>().anchorMin.x);
        float height = Screen.height *
            (go.GetComponent<RectTransform>().anchorMax.y -
                go.GetComponent<RectTransform>().anchorMin.y);
        return new Vector2(width, height);
    }

    public static bool checkWazzAdShow()
    {
        DateTime currentDate = System.DateTime.Now;

        // With no stored time, an ad may show.
        if (PlayerPrefs.GetString ("wazzad_showtime").Equals (String.Empty))
            return true;
        else
        {
            DateTime oldDate = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("wazzad_showtime")));

            // The cast truncates, so 5.9 minutes gives 5 and returns false; at least 6 whole
            // minutes must pass.
            long result = (long)currentDate.Subtract(oldDate).TotalMinutes;

            if (result > 5)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
