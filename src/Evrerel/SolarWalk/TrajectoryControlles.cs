/*
 * Shows orbit trajectories through TrajectoryManager for the sky viewer: all planets when the
 * orbits setting is on, plus the selected object when it is not a planet. Each frame it watches
 * States.isOrbits. Turning orbits off hides every trajectory but the selected object's, and
 * turning them on shows them again. TrajectoryManager is then updated.
 */
using UnityEngine;
using Evrerel.Sky;
using System;

namespace Evrerel.SolarWalk
{
    public class TrajectoryControlles : MonoBehaviour
    {
        /// <summary>
        /// Passed as the dot-part argument of ShowTrajectory; missions use the second value,
        /// planets and other objects the first.
        /// </summary>
        public static double PlanetTrajectoryDotPart = 0.75;
        public static double MissionTrajectoryDotPart = 0.75;

        void Start()
        {
            if (States.isOrbits)
            {
                foreach (SolarObject item in Objects.Instance.map[SkyObjectType.Planet])
                {
                    ShowObjectTrajectory(item);
                }
            }

            if (!Objects.Instance.map[SkyObjectType.Planet].Contains(SkyCore.selection.SelectedObject))
            {
                ShowObjectTrajectory(SkyCore.selection.SelectedObject);
            }
        }

        public static void ShowObjectTrajectory(SkyObject obj)
        {
            // Already-shown trajectories are skipped, so repeated calls from Start and Update add
            // no duplicates and keep the existing colors.
            if (TrajectoryManager.Instance.GetTrajectoryObjects(SkyCore.skyViewer).Contains(obj.TrajectoryObject))
            {
                return;
            }

            if (obj.type == SkyObjectType.Planet)
            {
                var color = Color.white;
                var found = Styles.Instance.ColorByKey("objectColor" + obj.name, out color);
                if (!found)
                {
                    var trColor = new Vector3(UnityEngine.Random.Range(0, 1f), UnityEngine.Random.Range(0, 1f), UnityEngine.Random.Range(0, 1f));
                    // Without a style color, a random RGB vector is normalized, e.g. (0.3, 0.4, 0)
                    // becomes (0.6, 0.8, 0), so a new color is picked each time a planet's
                    // trajectory is shown again.
                    trColor = trColor.normalized;
                    color = new Color(trColor.x, trColor.y, trColor.z, 1);
                }

                TrajectoryManager.Instance.ShowTrajectory(
                    obj.TrajectoryObject,
                    SkyCore.skyViewer,
                    obj.name,
                    PlanetTrajectoryDotPart,
                    color, color
                    );
            }
            else
            {
                double part = obj is MissionSolarObject ? MissionTrajectoryDotPart : PlanetTrajectoryDotPart;
                TrajectoryManager.Instance.ShowTrajectory(
                obj.TrajectoryObject,
                SkyCore.skyViewer,
                obj.name,
                part,
                Styles.Instance.ColorByKey("lineSelectedColor"),
                Styles.Instance.ColorByKey("dotSelectedColor")
                );
            }
        }

        /// <summary>
        /// Starts false, so when orbits are on at startup the first Update runs the show branch
        /// again; the check in ShowObjectTrajectory makes that a no-op for trajectories already
        /// shown.
        /// </summary>
        bool previousVisible;

        void Update()
        {
            if (States.isOrbits != previousVisible)
            {
                if (!States.isOrbits)
                {
                    var tObjects = TrajectoryManager.Instance.GetTrajectoryObjects(SkyCore.skyViewer);
                    for (int i = 0; i != tObjects.Count; i++)
                    {
                        var obj = tObjects[i];
                        // The selected object's trajectory stays visible; if it has no trajectory,
                        // every one is hidden.
                        if (SkyCore.selection.SelectedObject.TrajectoryObject == null || obj != SkyCore.selection.SelectedObject.TrajectoryObject)
                        {
                            TrajectoryManager.Instance.HideTrajectory(obj, SkyCore.skyViewer);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i != Objects.Instance.planets.Count; i++)
                    {
                        var obj = Objects.Instance.planets[i] as SolarObject;
                        ShowObjectTrajectory(obj);
                    }

                    if (!Objects.Instance.map[SkyObjectType.Planet].Contains(SkyCore.selection.SelectedObject))
                    {
                        ShowObjectTrajectory(SkyCore.selection.SelectedObject);
                    }
                }
                previousVisible = States.isOrbits;

            }
            // Runs every frame whether or not the setting changed.
            TrajectoryManager.Instance.Update(false);
        }
    }
}
