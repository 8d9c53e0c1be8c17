/*
 * Places a mission or satellite model prefab and lights it. The model tag comes from a static
 * override delegate when set, otherwise from the objects database, with fallbacks. Each material
 * update passes the light direction in local space, and a shadow intensity blended between
 * dark-side and light-side values by how the light direction lines up with the direction from the
 * parent body. Satellites take their base rotation from the database before the base
 * transformation runs.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.Sky
{
	public class MissionSurface : PrefabSurface
	{
        public Vector2 shadowIntensityOnDarkSide = new Vector2(0.5f, 0.5f);
        public Vector2 shadowIntensityOnLightSide = new Vector2(0.2f, 0.8f);
        private SatelliteObject _satelliteDBObject;
        public static ModelTagDelegate ModelTagFunction;

        /// <summary>
        /// Looked up lazily and cached; it stays null for non-satellites, and a failed lookup is
        /// retried on each access.
        /// </summary>
        private SatelliteObject SatelliteDBObject
        {
            get
            {
                if (_satelliteDBObject == null && solarObject.type == SkyObjectType.Satellite)
                {
                    _satelliteDBObject = ObjectsDB.GetSatellite((solarObject as SatelliteSolarObject).id);
                }
                return _satelliteDBObject;
            }
        }

        protected string ModelTag
        {
            get
            {
                var obj = (solarObject as MissionSolarObject);
                // A static delegate, when set, decides the tag for every object, satellites
                // included.
                if (ModelTagFunction != null)
                {
                    return ModelTagFunction(obj);
                }
                if (!(solarObject is SatelliteSolarObject))
                {
                    // Non-satellites ask the database with the id and the orbit at the current JD,
                    // falling back to the object's own tag when the answer is null or empty.
                    var tag = ObjectsDB.MissionModelTag(obj.id, obj.baseObject.OrbitByJD(TimeManager.Instance.JD));
                    if (string.IsNullOrEmpty(tag))
                    {
                        tag = obj.tag;
                    }
                    return tag;
                }
                else
                {
                    // Satellites use the database model tag, or "Default" when there is none.
                    var tag = SatelliteDBObject != null ? SatelliteDBObject.modelTag : null;
                    if (string.IsNullOrEmpty(tag))
                    {
                        tag = "Default";
                    }
                    return tag;
                }
            }
        }



        protected override void UpdateMaterial()
        {
            var pos = baseBody.bodyObject.Position;

            // Converted into local space so the shader gets the light direction in object
            // coordinates.
            var solarDir = transform.InverseTransformDirection((Vector3)baseBody.bodyObject.LightDirection);
            transform.UpdateMaterialRecursively(x => x.SetVector("_LightDir", solarDir));

            var c = mainColor;
            c.a = c.a * (opacity * solarObject.ExternalAlpha);

            UpdateColors(c);

            // Vector from the parent body's position at the current JD to this body.
            var toShadow = pos - solarObject.baseObject.Parent(TimeManager.Instance.JD).GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter);
            var moonToShadow = toShadow.normalized;
            var d = Vector3D.Dot(baseBody.bodyObject.LightDirection, moonToShadow);
            // t = clamp01(0.5 + d): d ≤ -0.5 gives the dark-side pair, d ≥ 0.5 the light-side
            // pair, and d = 0 with the defaults gives (0.35, 0.65).
            var shadow = Vector2.Lerp(shadowIntensityOnDarkSide, shadowIntensityOnLightSide, (float)MathEx.clamp01(0.5 + d));
            transform.UpdateMaterialRecursively(x => x.SetVector("_ShadowIntensity", shadow));
            transform.UpdateMaterialRecursively(x => Helper.SetKeywords(x, keywordsOn, keywordsOff));
        }

        protected override void UpdateTransformation()
        {
            if (SatelliteDBObject != null)
            {
                // The database base rotation replaces the local rotation before the base class
                // applies its own transformation.
                var rot = (QuaternionD)SatelliteDBObject.baseRotation;
                transform.localRotation = (Quaternion)rot;
            }
            base.UpdateTransformation();
        }

        protected override void UpdateColors(Color color)
        {
        }

        protected override void LoadingComplete(int lod)
        {
            base.LoadingComplete(lod);

            // The tag is checked after each completed load, and the extra component is added only
            // for the tag "Santa".
            if (ModelTag == "Santa")
            {
                gameObject.AddComponent<SantaSurface>();
            }
        }

        public delegate string ModelTagDelegate(MissionSolarObject obj);
	}
}
