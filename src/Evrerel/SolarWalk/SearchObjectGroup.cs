/*
 * Stands in as a sky object for rows that are not real bodies. These are group headings such as
 * the dwarfs, asteroids and comets rows, and fixed rows such as the store entry, which are built
 * with type None. Its name doubles as its tag, and the localized title is looked up from that tag
 * and cached. The icon and icon name are chosen from the type it was given, with stars whose name
 * starts with "UNLOCK" left without a group icon.
 */
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class SearchObjectGroup : SkyObject
    {
        /// <summary>
        /// Set once by the constructor. The type property reads it, so Icon and IconName choose per
        /// group by this value.
        /// </summary>
        private SkyObjectType _type;

        public SearchObjectGroup(string name, SkyObjectType t)
        {
            this.name = name;

            _type = t;
        }

        public override SkyObjectType type
        {
            get
            {
                return _type;
            }
        }

        public override string tag
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Localizes the tag in the "name" table on the first read only; every later read returns
        /// the cached title.
        /// </summary>
        public override string Title
        {
            get
            {
                if (title == null)
                {
                    title = Localization.Localize(tag, "name");
                }

                return title;
            }
        }

        public override UnityEngine.Texture Icon
        {
            get
            {
                // Uses the double-resolution texture when the pixel scale is 2 or more, e.g.
                // "Textures/Interface/Search/Dwarfs/Dwarf@2x".
                string suffix = Utils.PixelScale(1) >= 2.0f ? "@2x" : string.Empty;

                if (type == SkyObjectType.Asteroid)
                {
                    return UnityEngine.Resources.Load("Textures/Interface/Search/Asteroids/Asteroid" + suffix) as UnityEngine.Texture;
                }
                else if (type == SkyObjectType.Comet)
                {
                    return UnityEngine.Resources.Load("Textures/Interface/Search/Other/Comet" + suffix) as UnityEngine.Texture;
                }
                else if (type == SkyObjectType.Dwarf)
                {
                    return UnityEngine.Resources.Load("Textures/Interface/Search/Dwarfs/Dwarf" + suffix) as UnityEngine.Texture;
                }
                else if (type == SkyObjectType.MeteorShower)
                {
                    return UnityEngine.Resources.Load("Textures/Interface/Search/Other/MeteorShower" + suffix) as UnityEngine.Texture;
                }
                else if (type == SkyObjectType.Satellite)
                {
                    // Satellites load a single texture with no @2x suffix.
                    return UnityEngine.Resources.Load("Textures/Interface/Search/Other/Satellites") as UnityEngine.Texture;
                }
                else if (type == SkyObjectType.Star)
                {
                    // Stars whose name starts with "UNLOCK" get no icon; other stars get the
                    // search icon.
                    return !name.StartsWith("UNLOCK") ? UnityEngine.Resources.Load("Textures/Interface/Search/Other/Search" + suffix) as UnityEngine.Texture : null;
                }

                // Any other type, None included, has no icon.
                return null;
            }
        }

        public override string IconName
        {
            get
            {
                // These are the same choices as Icon, given as paths relative to the search
                // texture folder; everything else falls back to the base class's name.
                if (type == SkyObjectType.Asteroid)
                {
                    return "Asteroids/Asteroid";
                }
                else if (type == SkyObjectType.Comet)
                {
                    return "Other/Comet";
                }
                else if (type == SkyObjectType.Dwarf)
                {
                    return "Dwarfs/Dwarf";
                }
                else if (type == SkyObjectType.MeteorShower)
                {
                    return "Other/MeteorShower";
                }
                else if (type == SkyObjectType.Satellite)
                {
                    return "Other/Satellites";
                }
                else if (type == SkyObjectType.Star && !name.StartsWith("UNLOCK"))
                {
                    return "Other/Search";
                }
                return base.IconName;
            }
        }

        public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
        {
            // The result is a fixed 99.9 whatever sun, date or navigator is passed.
            return 99.9f;
        }
    }
}
