/*
 * Checks the helpers that run without the game scene: RepeatImage tiling a ground sprite, and the
 * SFun calls for finding and reordering children, copying a sprite's pixels, sizing from anchors,
 * and timing the Wazzapps ad through PlayerPrefs. Each test builds its own objects. The assembly
 * attribute makes every test in the assembly run one at a time, because the tests share
 * PlayerPrefs, Console and culture state.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

// The jobs that need no scene: the ground's tiling and the SFun calls.
public class ScriptTests {

    static Sprite sprite (int width, int height) {
        // Sprite.Create's default is 100 pixels per unit, so a 250-pixel height gives a sprite 2.5
        // units deep.
        return Sprite.Create (new Texture2D (width, height), new Rect (0, 0, width, height), new Vector2 (0.5f, 0.5f));
    }

    [Fact]
    public void groundLyingAlongZIsTiledAtStepsOfItsDepth () {
        GameObject ground = new GameObject ("ground");
        ground.transform.position = new Vector3 (0, 0, 10);
        // The 90° tilt about x lays the sprite's height along z.
        ground.transform.rotation = Quaternion.Euler (90, 0, 0);
        ground.AddComponent<SpriteRenderer> ().sprite = sprite (100, 250);
        ground.AddComponent<RepeatImage> ();

        // Skip(1) drops the ground's own renderer, which comes first. true includes inactive
        // tiles.
        SpriteRenderer[] tiles = ground.transform.GetComponentsInChildren<SpriteRenderer> (true).Skip (1).ToArray ();
        // 2.5 units deep rounds to 2, so 2 * 1000 - 1 copies and the first tile.
        Assert.Equal (2000, tiles.Length);
        // The first tile sits one depth past the ground: 10 + 2.5.
        Assert.Equal (12.5f, tiles [0].transform.position.z, 3);
        Assert.Equal (2.5f, tiles [1].transform.position.z - tiles [0].transform.position.z, 3);
        // The last tile lands back on the ground's own z.
        Assert.Equal (10f, tiles.Last ().transform.position.z, 3);
        Assert.False (ground.GetComponent<SpriteRenderer> ().enabled);
    }

    [Fact]
    public void childrenAreFoundInactiveAndMovedAmongSiblings () {
        GameObject root = new GameObject ("root");
        GameObject child = new GameObject ("child");
        GameObject grandchild = new GameObject ("grandchild");
        GameObject last = new GameObject ("last");
        child.transform.parent = root.transform;
        last.transform.parent = root.transform;
        grandchild.transform.parent = child.transform;
        child.SetActive (false);

        // The search goes below an inactive child and reaches the grandchild.
        Assert.Same (grandchild, SFun.getChildGameObject (root, "grandchild"));
        Assert.Null (SFun.getChildGameObject (root, "missing"));

        // Moving child to index 1 shifts last down to 0.
        SFun.moveInHierarchy (1, child);
        Assert.Equal (0, last.transform.GetSiblingIndex ());
        Assert.Equal (1, child.transform.GetSiblingIndex ());
    }

    [Fact]
    public void spriteNarrowerThanItsTextureGetsItsOwnPixels () {
        Sprite wide = sprite (4, 2);
        // Red holds each pixel's index 0 to 7, filling row 0 first, with four pixels to a row.
        wide.texture.SetPixels (Enumerable.Range (0, 8).Select (i => new Color (i, 0, 0, 1)).ToArray ());
        Sprite narrow = Sprite.Create (wide.texture, new Rect (1, 0, 2, 2), new Vector2 (0.5f, 0.5f));

        Texture2D copy = SFun.textureFromSprite (narrow);

        // The sprite's rect covers columns 1 to 2 of both rows, so row 0 gives 1 and 2, and row 1
        // gives 4 + 1 = 5 and 4 + 2 = 6.
        Assert.Equal (new[] { 1f, 2f, 5f, 6f }, copy.GetPixels (0, 0, 2, 2).Select (c => c.r));
        // A sprite covering its whole texture gets that same texture back instead of a copy.
        Assert.Same (wide.texture, SFun.textureFromSprite (wide));
    }

    [Fact]
    public void sizeComesFromTheAnchorsInScreenPixels () {
        GameObject panel = new GameObject ("panel", typeof (RectTransform));
        RectTransform rect = panel.GetComponent<RectTransform> ();
        rect.anchorMin = new Vector2 (0.25f, 0);
        rect.anchorMax = new Vector2 (0.75f, 0.5f);

        Vector2 size = SFun.getSizeGameObject (panel);

        // The anchors span half the width and half the height, so each expected size is half the
        // matching screen side.
        Assert.Equal (540, size.x);
        Assert.Equal (960, size.y);
    }

    [Fact]
    public void wazzappsAdIsDueWithNoTimeOrAfterFiveWholeMinutes () {
        PlayerPrefs.DeleteAll ();
        Assert.True (SFun.checkWazzAdShow ());
        // The time is stored as DateTime.ToBinary text. Four minutes ago is too soon for another
        // ad.
        PlayerPrefs.SetString ("wazzad_showtime", DateTime.Now.AddMinutes (-4).ToBinary ().ToString ());
        Assert.False (SFun.checkWazzAdShow ());
        // Six minutes ago passes the five-minute gap.
        PlayerPrefs.SetString ("wazzad_showtime", DateTime.Now.AddMinutes (-6).ToBinary ().ToString ());
        Assert.True (SFun.checkWazzAdShow ());
    }
}
