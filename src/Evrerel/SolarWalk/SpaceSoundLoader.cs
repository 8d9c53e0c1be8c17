/*
 * Builds SpaceSound objects for sky objects from SpaceSounds.json in streaming assets. The JSON
 * root maps an object tag to a list of entries, each with a radius, a sound name and an optional
 * lon/lat pair. Entries with both coordinates become surface sounds and the rest centered sounds.
 * Each sound is parented to the object's body or model transform, and recreating sounds for an
 * object first destroys its existing AudioSource children. Clips come from an external asset
 * bundle when one is supplied, otherwise from Resources.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;
using System.IO;
using System;
using Evrerel.Astronomy;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class SpaceSoundLoader : MonoBehaviour
    {
        [SerializeField] private SelectionScript _selectionScript;
        [SerializeField] private SolarScript _solarScript;
        [SerializeField] private SkyViewerScript _skyViewerScript;
        [SerializeField] private GameObject _centerPrefab;
        [SerializeField] private GameObject _surfacePrefab;
        [SerializeField] private Camera _mainCamera;

        private Dictionary<string, object> _allSounds;

        /// <summary>
        /// Optional hook; when it is unset or returns null, clips load from Resources only.
        /// </summary>
        public static Func<AssetBundle> GetExternalAssetBundle;

        private void Start()
        {
            var path = Path.Combine( Application.streamingAssetsPath, "SpaceSounds.json");
            // The cast requires the JSON root to be an object; Start must run before ReloadSounds
            // or CreateSoundsForObject, which both read _allSounds.
            _allSounds = (Dictionary<string, object>)Json.Deserialize(Utils.LoadTextFromStreamingAssets(path));
            ReloadSounds();
        }

        public void ReloadSounds()
        {
            foreach (var pair in _allSounds)
            {
                var key = pair.Key;
                // If the lookup returns null, CreateSoundsForObject skips that tag.
                CreateSoundsForObject(_solarScript.FindObjectByTag(key), key);
            }
        }

        public void CreateSoundsForObject(SkyGameObject skyGameObject, string key)
        {
            if (skyGameObject == null)
            {
                return;
            }

            Transform bodyObjectTransform = null;
            var solarGameObject = skyGameObject as SolarGameObject;
            if (solarGameObject != null)
            {
                bodyObjectTransform = solarGameObject.BodyObject.transform;
            }

            var starGameObject = skyGameObject as StarGameObject;
            if (starGameObject != null)
            {
                // Only SolarGameObject and StarGameObject are handled; for any other type the
                // transform stays null and the loop below throws.
                bodyObjectTransform = starGameObject.model.transform;
            }

            foreach (Transform item in bodyObjectTransform)
            {
                if (item.gameObject.GetComponent<AudioSource>() != null)
                {
                    // Children holding an AudioSource are taken as earlier sounds; Unity destroys
                    // them at the end of the frame, so reloading does not stack duplicates.
                    DestroyObject(item.gameObject);
                }
            }

            object sounds;
            if (_allSounds.TryGetValue(key, out sounds) && skyGameObject != null)
            {
                foreach (var sound in (List<object>)sounds)
                {
                    CreateSpaceSound((Dictionary<string, object>)sound, skyGameObject);
                }
            }
        }

        private SpaceSound CreateSpaceSound(Dictionary<string, object> sound, SkyGameObject skyGameObject)
        {
            // A missing "radius" or "sound" key throws KeyNotFoundException; Convert accepts the
            // numeric types MiniJSON produces.
            var radiusScale = Convert.ToSingle(sound["radius"]);
            var audioClipName = Convert.ToString(sound["sound"]);

            object lonStr;
            object latStr;
            // Both lon and lat must be present for a surface sound; one alone yields a centered
            // sound.
            if (sound.TryGetValue("lon", out lonStr) && sound.TryGetValue("lat", out latStr))
            {
                return CreateSurfaceSound(skyGameObject, audioClipName, Convert.ToSingle(latStr), Convert.ToSingle(lonStr), radiusScale);
            }

            return CreateCenterSound(skyGameObject, audioClipName, radiusScale);
        }

        public SpaceSound CreateSurfaceSound(SkyGameObject skyGameObject, string audioClipName, float lat, float lon, float radiusScale)
        {
            var sound = CreateSpaceSoundBase(_surfacePrefab, skyGameObject, audioClipName);

            sound.Lon = lon;
            sound.Lat = lat;
            sound.RadiusScale = radiusScale;

            return sound;
        }

        public SpaceSound CreateCenterSound(SkyGameObject skyGameObject, string audioClipName, float radiusScale)
        {
            var sound = CreateSpaceSoundBase(_centerPrefab, skyGameObject, audioClipName);

            sound.RadiusScale = radiusScale;

            return sound;
        }

        private SpaceSound CreateSpaceSoundBase(GameObject prefab, SkyGameObject skyGameObject, string audioClipName)
        {
            var sound = Instantiate<GameObject>(prefab).GetComponent<SpaceSound>();
            sound.name = string.Format("SpaceSound ({0})", audioClipName);

            sound.SkyGameObject = skyGameObject;

            sound.SelectionScript = _selectionScript;
            sound.SkyViewerScript = _skyViewerScript;
            sound.MainCamera = _mainCamera;

            var solarGameObject = skyGameObject as SolarGameObject;
            if (solarGameObject != null)
            {
                // Passing false for worldPositionStays keeps the prefab's local position, rotation
                // and scale relative to the new parent.
                sound.transform.SetParent(solarGameObject.BodyObject.transform, false);
            }

            var starGameObject = skyGameObject as StarGameObject;
            if (starGameObject != null)
            {
                sound.transform.SetParent(starGameObject.model.transform, false);
            }

            AudioClip audioClip = null;
            if (GetExternalAssetBundle != null)
            {
                var externalAssetBundle = GetExternalAssetBundle();
                if (externalAssetBundle != null)
                {
                    // The bundle is searched by file name only, while Resources uses the full
                    // path: "a/b" looks up "b" in the bundle and "Sounds/a/b" in Resources.
                    audioClip = externalAssetBundle.LoadAsset(Path.GetFileName(audioClipName), typeof(AudioClip)) as AudioClip;
                }
            }
            if(audioClip == null)
            {
                audioClip = Resources.Load<AudioClip>("Sounds/" + audioClipName);
            }
            // If neither source has the clip, the AudioSource gets null.
            sound.GetComponent<AudioSource>().clip = audioClip;

            return sound;
        }
    }
}
