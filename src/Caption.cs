/*
 * A SpriteText label, anchored to the minimum side on both axes, that lays itself out against the
 * full screen, swaps in an editor-assigned material once, and accepts hit tests only while fully
 * opaque.
 */
using UnityEngine;
using Evrerel.Interface;
using System;
using Evrerel.MathLib;
using Evrerel.Sky;

// Adds Material, that can be set in editor
public class Caption : SpriteText
{  
    private bool captionMaterialSet;

    public Material captionMaterial;
    public Vector3 center;
    public SkyObject captionedObject;

    public float screenPosAlphaMultiplier;

    public override void Awake()
    {
        base.Awake();

        this.Anchor[0] = Evrerel.Interface.Control.anchor.MIN_SIDE;
        this.Anchor[1] = Evrerel.Interface.Control.anchor.MIN_SIDE;
    }

    public override void Layout(Evrerel.Interface.Control parent)
    {
        // Applied on the first layout after captionMaterial is assigned; later changes to the
        // field are ignored.
        if (!captionMaterialSet && captionMaterial != null)
        {
            TextMaterial = captionMaterial;
            captionMaterialSet = true;
        }

        float alpha = this.alpha;

        // Layout is skipped only when the caption is hidden and was already hidden on the last
        // pass.
        if (finalAlpha == 0 && alpha == 0) return;

        finalAlpha = alpha;

        int relative_scale_m = 1;
        Vector2 parentsize = new Vector2(Screen.width, Screen.height);
        Vector2 parent_pos = Vector2.zero;

        // (int)relativeScale + 1 clamped to 0 or 1.
        finalScaleType = Math.Min(1, Math.Max(0, (int)relativeScale + relative_scale_m));
        size = DesignSize * PixelScale;

        // Offset from screen centre: a 1920×1080 screen, size 100×20 and BorderMin (10,10) at
        // PixelScale 1 give (−900, −520).
        Vector2 pmz = -parentsize / 2 + size / 2 + BorderMin * PixelScale;

        position = parent_pos + pmz;

        Vector3 _local_position = new Vector3(position.x, position.y, transform.localPosition.z);

        // The transform is written only when the position changed, and its z is kept.
        if (local_position != _local_position)
        {
            local_position = _local_position;

            transform.localPosition = _local_position;
        }

        OnLayout();
    }

    public bool Contains(Vector2 pos)
    { 
        if (Alpha != 1) return false; // not to confuse events (close caption selection with planet selection when caption is close by)

        // The hit box is the caption's size centred on get_position(), padded by 5 scaled pixels
        // on each side.
        float eps = PixelScale * 5;
        float w = get_size(false).x;
        float h = get_size(false).y;
        Rect rect = new Rect(get_position().x - w * 0.5f - eps, get_position().y - h * 0.5f - eps, w + eps * 2, h + eps * 2); // relative position

        if (rect.Contains(pos))
        { 
            UnityEngine.Debug.Log("Caption " + Text + " hit");
            return true;
        }

        return false;
    }

    public float dstAlpha;

    /// <summary>
    /// Reads the target alpha; setting it also sets the current alpha at once.
    /// </summary>
    public float Alpha
    {
        get 
        {
            return dstAlpha;
        }
        set 
        {
            alpha = value;
            dstAlpha = value;
        }
    }

    public Vector2 HalfCaptionArea
    {
        get { return DesignSize * 0.6f; }
    }

    public Vector2 halfArea;
}
