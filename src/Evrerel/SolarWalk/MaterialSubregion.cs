using UnityEngine;

// The MaterialSubregion class is simply a container for an UnityEngine.Material instance and whatever subregion
// Unity will render it on in UV space

namespace Evrerel.SolarWalk {
/// <summary>
/// Pairs a material with the UV-space rectangle it covers.
/// </summary>
public class MaterialSubregion {
	public MaterialSubregion(Material material, Rect rect) {
		this.Material = material;
		this.Rect     = rect;		
	}

	public Material Material { get; set; }
	public Rect Rect { get; set; }

}
}
