/*
 * A StaticLine that draws a polyline or a single segment with a white, fixed-width material.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

public class InteriorLine : StaticLine
{
    protected override void Awake() 
    {
        base.Awake();
        // Edits the shared material, so every renderer using it changes too.
        meshRenderer.sharedMaterial.color = Color.white;
        meshRenderer.sharedMaterial.SetFloat("_LineWidth", lineWidth);
    }

    public void DrawLine(Vector3[] line)
    {
        GenerateMesh(line);
    }

    public void DrawLine(Vector3 a, Vector3 b)
    {
        GenerateMesh(new Vector3[] { a, b });
    }
}
