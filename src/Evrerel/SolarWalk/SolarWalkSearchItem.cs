/*
 * A search row backed by a sky object. The constructor stores the object, its time behaviour and
 * its flags, and takes its search words. Name, display name, comment, icon and optional parameter
 * are each worked out from the object on first read and cached in the base fields. Setting a
 * display name also gives the row a search word when it had none.
 */
using System.Collections.Generic;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class SolarWalkSearchItem : Evrerel.Interface.SearchItem
    {
        public SolarWalkSearchItem(SkyObject skyObject, bool isAccessible, bool isSelectable, SelectTime selectTime)
        {
            SkyObject           = skyObject;
            this.SelectTime = selectTime;
            this.isAccessible   = isAccessible;
            this.isSelectable   = isSelectable;

            // A null object or a null word list leaves searchTexts as the base class set it.
            IList<string> toks = SkyObject != null ? SkyObject.Search : null;

            if (toks != null)
            {
                searchTexts = toks;
            }
        }

        public SkyObject SkyObject { get; private set; }

        public SelectTime SelectTime { get; private set; }

        public bool IsEnabledInOrrery
        {
            get { return SkyObject.IsEnabledInOrrery(); }
        }

        public override string comment
        {
            get
            {
                // Stars show a magnitude line, e.g. the localized tag followed by 1.25; other
                // objects show their own comment. A null result is worked out again on the next
                // read.
                if (base.comment == null)
                {
                    base.comment = SkyObject is Star ? string.Format("{0} {1}", Localization.Localize("VISUAL_MAGNITUDE_TAG_NAME", "infotags"), ((Star)SkyObject).magnitude) :
                                                       SkyObject.Comment;
                }

                return base.comment;
            }
            set { base.comment = value; }
        }

        public override string displayName
        {
            get
            {
                if (base.displayName == null)
                {
                    // Satellites build their name from the object name and id string; other
                    // objects use their title.
                    if (SkyObject is SatelliteSolarObject)
                    {
                        base.displayName = SatelliteSolarObject.GetLocalizedName(SkyObject.name, (SkyObject as SatelliteSolarObject).idString);
                    }
                    else
                    {
                        base.displayName = SkyObject.Title;
                    }
                }

                return base.displayName;
            }
            set
            {
                base.displayName = value;

                // Only the first display name set becomes a search word. CreateFakeSearchItem
                // relies on this list existing before it clears it.
                if (searchTexts == null)
                {
                    searchTexts = new List<string> {value};
                }
            }
        }

        public override UnityEngine.Texture itemImage
        {
            get
            {
                if (base.itemImage == null && SkyObject != null)
                {
                    base.itemImage = GetIcon(SkyObject);
                }

                return base.itemImage;
            }
            set { base.itemImage = value; }
        }

        public override string name
        {
            get
            {
                if (base.name == null && SkyObject != null)
                {
                    base.name = SkyObject.name;
                }

                return base.name;
            }
            set { base.name = value; }
        }

        public override object optionalParam
        {
            get
            {
                if (base.optionalParam == null)
                {
                    // Defaults to the sky object itself, so whoever reads the parameter receives
                    // the body.
                    optionalParam = SkyObject;
                }
                return base.optionalParam;
            }
            set { base.optionalParam = value; }
        }

        private UnityEngine.Texture GetIcon(SkyObject skyObject)
        {
            // Tries the object's own icon first, then its type's default; if both are missing
            // there is no image.
            return LoadIcon(skyObject.GetIconName()) ??
                   LoadIcon(skyObject.DefaultIconName);
        }

        private UnityEngine.Texture LoadIcon(string name)
        {
            var suffix = Utils.PixelScale(1) >= 2.0f ? "@2x" : string.Empty;

            // For example, "Asteroids/Asteroid" loads
            // "Textures/Interface/Search/Asteroids/Asteroid@2x" when the pixel scale is 2 or more.
            return UnityEngine.Resources.Load<UnityEngine.Texture>(string.Format("Textures/Interface/Search/{0}{1}", name, suffix));
        }
    }
}
