/*
 * A dock item drawn as a sphere primitive with a random color. OnLayout scales it to the item
 * width and tints it by the dock's light and alpha.
 */
using UnityEngine;
using Evrerel.Interface;

public class PrimitiveItem : DockItem 
{
    public static PrimitiveItem CreateSphere(string name, Material material = null) 
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere).AddComponent<PrimitiveItem>();
        // Normalizing keeps the RGB vector at length 1, so no channel exceeds 1.
        var rvec = new Vector3(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f)).normalized;
        go.ownColor = new Color(rvec.x, rvec.y, rvec.z, 1);
        if (material != null) {
            go.GetComponent<MeshRenderer>().material = material;
        }
	    go.GetComponent<MeshRenderer>().material.color = go.ownColor;
        go.gameObject.name = name;
        return go;
    }

    public Color ownColor;

    public override void OnLayout()
    {
        transform.localScale = size.x * Vector3.one;
        var color = ownColor * lightColorComponent;
        // Alpha comes from the item's final alpha, not from the light-scaled color.
        color.a = finalAlpha;
        gameObject.GetComponent<MeshRenderer>().material.color = color;
    }
}
