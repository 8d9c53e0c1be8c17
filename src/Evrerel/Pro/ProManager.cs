using UnityEngine;

namespace Evrerel.Pro
{
	/// <summary>
	/// Controller of the solar prominences prefab: one material shared by all prominence items,
	/// tinted by color and sized by ItemsScale.
	/// </summary>
	public class ProManager : MonoBehaviour
	{
		public Material material;

		public Color color
		{
			set { material.SetColor("_Color", value); }
		}

		public float ItemsScale
		{
			set { material.SetFloat("_ItemsScale", value); }
		}
	}
}
