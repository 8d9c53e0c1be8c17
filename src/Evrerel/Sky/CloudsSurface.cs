/*
 * A solid surface whose material also scrolls a clouds texture horizontally over time and tints
 * the clouds with the surface colour scaled by a fixed colour.
 */
using UnityEngine;
using System;

namespace Evrerel.Sky
{
	public class CloudsSurface : SolidSurface
	{
		private Vector2 _cloudsOffset;
		private Color _cloudsColor;

		public CloudsSurface()
		{
		}

		
		public Vector2 CloudsOffset
		{
			get { return _cloudsOffset; }
			set
			{
				_cloudsOffset = value; 
			}
		}

		public Color CloudsColor
		{
			get { return _cloudsColor; }
			set
			{
				_cloudsColor = new Color(0.196f, 0.156f, 0.117f, 1) * value; 
			}
		}

		
		protected override void UpdateMaterial()
		{
			base.UpdateMaterial();

			float cloudsSpeed = 0.07f;
			double time = Time.timeSinceLevelLoad / 20d;

			// IEEERemainder keeps the offset within -0.5..0.5; after 200 seconds the raw value of
			// 0.7 becomes -0.3.
			CloudsOffset = new Vector2((float)Math.IEEERemainder(cloudsSpeed * time, 1), 0);
			meshRenderer.material.SetTextureOffset("_CloudsTex", CloudsOffset);
		}

		protected override void UpdateColors(Color color)
		{
			base.UpdateColors(color);
			
			CloudsColor = color;
			meshRenderer.material.SetColor("_CloudsColor", CloudsColor);
		}
	}
}
