/*
 * Builds the tutorial's slides. TutorialSlideInfo holds localization tags and resource paths for
 * one slide, and TutorialSlide lays out a title row with an optional icon above an image and text.
 * TutorialSlideView plugs the info array into the base slide view. One TutorialSlide prefab is
 * created on first use and refilled for every slide, fading in again each time.
 */
using UnityEngine;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;
using Evrerel.MathLib;

public class TutorialSlideInfo {
    public string titleStringTag;
    public string[] mainTextStringTags;
    public string imagePath;
    public string iconPath;

    public string MainText {
        get {
            string result = string.Empty;
            // Localizes each tag from the tutorial table and joins the results with newlines. Null
            // tags give an empty string.
            for (int i = 0; mainTextStringTags != null && i < mainTextStringTags.Length; ++i) {
                result += Localization.Localize(mainTextStringTags[i], "tutorial");

                if ( i < mainTextStringTags.Length - 1 ) {
                    result += "\n";
                }
            }

            return result;
        }
    }

    public string Title {
        get {
            return Localization.Localize(titleStringTag, "tutorial");
        }
    }

    public Texture2D Image {
        get {
            // Loaded from Resources on every access. A missing or non-texture asset yields null,
            // which UpdateItem treats as hiding the image.
            return Resources.Load(imagePath) as Texture2D;
        }
    }

    public Texture2D TitleIcon {
        get {
            return Resources.Load(iconPath) as Texture2D;
        }
    }
}

public class TutorialSlide : Control {
    public SpriteText Title;
    public SpriteText Text;
    public Sprite Image;
    public Sprite TitleIcon;
    public Control Content;
    public Control Header;

    public override void OnLayout()
    {
        Text.SetExpectedWidth(Text.DesignSize.x);
        // The image is shown at half its scaled texture size. Its bottom border reserves room for
        // the text block, including the text's own borders.
        Image.DesignSize = Image.ScaledUVSize() * 0.5f;

        Image.BorderMax.y = Text.DesignSize.y + Text.BorderMax.y + Text.BorderMin.y;
        TitleIcon.DesignSize = TitleIcon.ScaledUVSize() * 0.5f;

        if (Title.Text != null) {
            Title.DesignSize.x = EvenSize(Title.GetTextWidth(Title.Text));
        }

        if (TitleIcon.gameObject.activeInHierarchy) {
            // With an active icon, the title starts after the icon's width and borders; otherwise
            // it starts at the left edge.
            Title.BorderMin.x = TitleIcon.DesignSize.x + TitleIcon.BorderMax.x + TitleIcon.BorderMin.x;
        } else {
            Title.BorderMin.x = 0;
        }

        Header.DesignSize.x = Header.sufficientSize().x;

        // Content takes the slide height that is left after the header and its borders.
        Content.DesignSize.y = size.y - Header.DesignSize.y - Header.BorderMax.y - Header.BorderMin.y;
    }
}

public class TutorialSlideView : SlideView {
    public TutorialSlideInfo[] slideData;
    protected float appearAnimation;
    protected float appearAnimationTarget = 0.6f;

    public TutorialSlideView()
    {
    }

    protected override int ItemCount {
        get {
            if (slideData != null) {
                return slideData.Length;
            } else {
                return 0;
            }
        }
    }

    public override void OnLayout()
    {
        base.OnLayout();
        MathEx.go_to(ref appearAnimation, appearAnimationTarget, Time.deltaTime);
        if (item != null) {
            item.alpha = appearAnimation / appearAnimationTarget;
        }
    }

    protected override void UpdateItem(int index)
    {
        // The slide prefab is built only once, placed at z -10 and restyled. Later calls reuse it
        // and only swap its content.
        if (item == null) {
            var go = Instantiate(Resources.Load("Prefabs/Interface/Tutorial/TutorialSlide")) as GameObject;
            item = go.GetComponent<TutorialSlide>();
            go.transform.parent = gameObject.transform;
            go.transform.localPosition = new Vector3(0, 0, -10);
            Evrerel.Interface.UIUtils.ChangeStyleRecursively(go.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
        }

        var slide = item as TutorialSlide;

        slide.Text.Text = slideData[index].MainText;
        slide.Title.Text = slideData[index].Title;
        slide.TitleIcon.SetTexture(null);
        // Resetting appearAnimation makes OnLayout fade the new content in, with alpha rising from
        // 0 to 1 as appearAnimation approaches 0.6.
        appearAnimation = 0;

        var texture = slideData[index].Image;
        if (texture != null) {
            slide.Image.SetActive(true);
            slide.Image.SetTexture(texture);
            // The UV rectangle covers the whole texture, in pixels.
            slide.Image.uv_size = new Vector2(texture.width, texture.height);
            slide.Image.uv_left = 0;
            slide.Image.uv_top = 0;
            slide.Image.uv_width = texture.width;
            slide.Image.uv_height = texture.height;
        } else {
            slide.Image.SetActive(false);
        }

        var titleIcon = slideData[index].TitleIcon;
        slide.TitleIcon.SetTexture(titleIcon);
        if (titleIcon != null) {
            slide.TitleIcon.SetActive(true);
            slide.TitleIcon.uv_size = new Vector2(titleIcon.width, titleIcon.height);
            slide.TitleIcon.uv_left = 0;
            slide.TitleIcon.uv_top = 0;
            slide.TitleIcon.uv_width = titleIcon.width;
            slide.TitleIcon.uv_height = titleIcon.height;
        } else {
            slide.TitleIcon.SetActive(false);
        }
    }
}
