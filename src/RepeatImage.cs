/*
 * Tiles a sprite along the z axis at Awake. It builds one plain copy of the sprite, clones that
 * copy at steps of the sprite's unscaled z size, parents the clones and the copy to this object,
 * and hides the original renderer.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RepeatImage : MonoBehaviour {

    private SpriteRenderer sprite;

    void Awake()
    {
        sprite = GetComponent<SpriteRenderer> ();

        // Bounds are in world space, so dividing by local scale gives the unscaled size used as
        // the step.
        Vector3 size = new Vector3(sprite.bounds.size.x / transform.localScale.x,
                                   sprite.bounds.size.y / transform.localScale.y,
                                   sprite.bounds.size.z / transform.localScale.z);
        GameObject bg = new GameObject ();
        SpriteRenderer bgRenderer = bg.AddComponent<SpriteRenderer>();

        bg.transform.position = transform.position;
        bg.transform.rotation = transform.rotation;
        bgRenderer.sprite = sprite.sprite;

        GameObject imageNew;

        // The clone count is the rounded z extent times 1000. An extent of 2 gives clones 1 to
        // 1999, each i steps of size.z from this object.
        for(int i = 1; i < ((int)Mathf.Round(sprite.bounds.size.z)) * 1000; i++)
        {
            imageNew = Instantiate(bg);
            imageNew.transform.position = transform.position + new Vector3(0f, 0f, size.z) * i;
            imageNew.transform.parent = transform;
        }

        bg.transform.parent = transform;

        sprite.enabled = false;
    }
}
