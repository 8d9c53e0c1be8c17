using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky.HiRes
{
	/// <summary>
	/// High-resolution surface of a planet: one sphere child per layer (main surface, clouds...),
	/// each with the layer's shader and its textures from Resources "HD/Planet/textureName".
	/// Nothing is drawn unless ShouldRender is set.
	/// </summary>
	public class Obj6 : MonoBehaviour
	{
		public List<GameObject> layers = new List<GameObject>();
		public bool hasCamera;
		public Vector3D solarObjectPosition;
		public Vector3 objectTransformPosition;
		public Vector3 roundingCompensation;

		private string planetName;
		private int drawLayer;
		private bool shouldRender = true;

		/// <summary>
		/// targetFPS and objFPS pace tile streaming; the layers here are whole spheres, so they
		/// are not kept.
		/// </summary>
		public void Init(string planetName, int targetFPS, int objFPS)
		{
			this.planetName = planetName;
		}

		/// <summary>
		/// Returns the index of the new layer in layers.
		/// </summary>
		public int AddLayer(List<string> textureNames, string shaderPath, string layerName)
		{
			GameObject layer = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			layer.name = layerName;
			layer.transform.parent = transform;
			layer.transform.localPosition = Vector3.zero;
			layer.transform.localRotation = Quaternion.identity;
			// The primitive sphere has radius 0.5; the body's surfaces use the unit sphere.
			layer.transform.localScale = Vector3.one * 2f;

			MeshRenderer renderer = layer.GetComponent<MeshRenderer>();
			Material material = new Material(Shader.Find(shaderPath));
			foreach (string textureName in textureNames)
				material.SetTexture(textureName, Resources.Load<Texture2D>("HD/" + planetName + "/" + textureName));
			material.SetInt("_DrawLayer", drawLayer);
			renderer.material = material;
			renderer.enabled = shouldRender;

			layers.Add(layer);
			return layers.Count - 1;
		}

		/// <summary>
		/// Ready once Init has run and a layer exists.
		/// </summary>
		public bool IsReady
		{
			get { return planetName != null && layers.Count > 0; }
		}

		public bool ShouldRender
		{
			set
			{
				shouldRender = value;
				foreach (GameObject layer in layers)
					layer.GetComponent<MeshRenderer>().enabled = value;
			}
		}

		public void SetShadow(float shadow)
		{
			foreach (GameObject layer in layers)
				layer.GetComponent<MeshRenderer>().material.SetFloat("_Shadow", shadow);
		}

		public void SetColorForLayer(int layer, Color color)
		{
			layers[layer].GetComponent<MeshRenderer>().material.SetColor("_Color", color);
		}

		/// <summary>
		/// Turns the layer about the planet's axis by angle degrees.
		/// </summary>
		public void SetAngleRotForLayer(float angle, int layer)
		{
			layers[layer].transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
		}

		/// <summary>
		/// Detail level of the tiles drawn on every layer.
		/// </summary>
		public void SetCommonDrawLayer(int layer)
		{
			drawLayer = layer;
			foreach (GameObject l in layers)
				l.GetComponent<MeshRenderer>().material.SetInt("_DrawLayer", drawLayer);
		}

		/// <summary>
		/// Light direction packed into a colour (0..1 per axis), as the fragment shader reads it.
		/// </summary>
		public void SetLightPos(Color pos)
		{
			foreach (GameObject layer in layers)
				layer.GetComponent<MeshRenderer>().material.SetColor("_LightPos", pos);
		}

		public void SetLightDir(Vector3 dir)
		{
			foreach (GameObject layer in layers)
				layer.GetComponent<MeshRenderer>().material.SetVector("_LightDir", dir);
		}
	}
}
