/*
 * Averages the frame rate over batches of valid frames and shows it in a box in the top-left
 * corner. When extended is set, it also draws a toggle button for each scene object that Start
 * found by name. Names that are not found are logged and left out.
 */
using UnityEngine;
using System.Collections.Generic;

public class FPSmeter : MonoBehaviour
{
    public bool extended;

    double FPS = 0.0;
    double sumDT = 0.0;
    int countDT = 0;

    List<GameObject> objects = new List<GameObject>();
    string[] names = { "Sky", "Sky/Belts", "Sky/Stars", "Sky/Gala", "Sky/Solar", "Sky/Trajectories", "Captions", "Selection", "PanelManager", "Interface", "CamerasEffects", "BlurScreen", "SkyViewer" };

    // Use this for initialization
    void Awake()
    {
    }

    void Start()
    {
        foreach (string name in names)
        {
            GameObject item = GameObject.Find(name);
            if(item == null)
            {
                Debug.LogWarning("DONT FIND " + name);
            }
            else
            {
                objects.Add(item);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        double dt = Time.deltaTime;

        if(dt > 0.0 && dt < 50.0)
        {
            // The check runs before the current frame is added, so the average covers exactly 100
            // frames. The value stays 0 until the first batch is complete.
            if(countDT >= 100)
            {
                // For example, 100 frames summing to 2.0 seconds give 50.
                FPS = countDT/sumDT;

                sumDT = 0.0;
                countDT = 0;
            }
            sumDT += dt;
            countDT++;
        }

    }

    void OnGUI()
    {
        GUI.Box(new Rect(0, 0, 200, 20), "FPS avr: " + FPS.ToString());

        if(extended == true)
        {
            int x = 0;
            int y = 20;
            foreach(GameObject item in objects)
            {
                if (GUI.Button(new Rect(x, y, 200, 40), (item.name + " " + item.activeSelf)))
                {
                    item.SetActive(!item.activeSelf);
                }
                y += 40;

                // When the next button would run past the bottom edge, the layout wraps to a new
                // column 200 pixels to the right.
                if(y > (Screen.height- 40))
                {
                    y = 20;
                    x += 200;
                }
            }
        }


    }
}
