/*
 * Holds the body link, shader keyword state and show/hide protocol that sky surfaces build on.
 * Launch runs the enable or disable hook and then Show or Hide, which must end in OnShowDone or
 * OnHideDone so that VisibilityChangeFinished fires; OnHideDone also deactivates the object.
 * Update pushes the transformation each frame, and UpdateMaterial applies the collected keywords.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class BaseSurface : MonoBehaviour
	{
		public MeshFilter meshFilter;
		public MeshRenderer meshRenderer;
		public BaseBody baseBody;
		public System.Action VisibilityChangeFinished;

		public static double MagicMissionDistance = 7.0d;
		public static float infoFade = 1f;

		public Color mainColor;

		protected Matrix4x4 mvp1 = Matrix4x4.identity;
		protected List<string> keywordsOn = new List<string>();
		protected List<string> keywordsOff = new List<string>();
		private float _opacity;
		
		/// <summary>
		/// Keeps keywordsOn and keywordsOff disjoint; a keyword that is already on is left
		/// untouched.
		/// </summary>
		protected void EnableKeyword(string keyword)
		{
			if (!keywordsOn.Contains(keyword))
			{
				keywordsOn.Add(keyword);
				keywordsOff.Remove(keyword);
			}
		}
		
		/// <summary>
		/// Acts only on a keyword that is currently on, so a keyword that was never enabled is not
		/// added to keywordsOff.
		/// </summary>
		protected void DisableKeyword(string keyword)
		{
			if (keywordsOn.Contains(keyword))
			{
				keywordsOff.Add(keyword);
				keywordsOn.Remove(keyword);
			}
		}

		public SolarObject solarObject => baseBody.solarObject;

		public float opacity
		{
			get => _opacity;
			set => _opacity = value;
		}

		
		/// <summary>
		/// Stores the body before ConfigureLoader runs, so subclasses can read baseBody and
		/// solarObject while setting up their loader.
		/// </summary>
		public virtual void Init(BaseBody baseBody)
		{
			this.baseBody = baseBody;

			ConfigureLoader();
		}

		
		public void Launch(bool open)
		{
			if (open)
			{
				OnEnableSurface();

				Show();
			}
			else
			{
				OnDisableSurface();

				Hide();
			}
		}

		protected virtual void Show()
		{
			gameObject.SetActive(true);
			OnShowDone();
		}

		protected virtual void Hide()
		{
			OnHideDone();
		}

		protected void OnShowDone()
		{
			if (VisibilityChangeFinished != null)
			{
				VisibilityChangeFinished();
			}
		}
		
		protected void OnHideDone()
		{
			gameObject.SetActive(false);
			
			if (VisibilityChangeFinished != null)
			{
				VisibilityChangeFinished();
			}
		}
		
		protected virtual void UpdateMaterial()
		{
			Helper.SetKeywords(meshRenderer.sharedMaterial, keywordsOn, keywordsOff);
		}

		protected virtual void ConfigureLoader()
		{
		}

		public virtual void LoadResources()
		{
		}

		public virtual void UnloadResources()
		{
		}

		protected virtual void Update()
		{
			UpdateTransformation();
		}

		public virtual void UpdateTransformation(Matrix4x4 mvp1)
		{
			// The matrix is kept for later frames and is also applied at once.
			this.mvp1 = mvp1;
			UpdateTransformation();
		}

		protected virtual void UpdateTransformation()
		{
			meshRenderer.material.SetMatrix("mvp1", mvp1);
		}

		public virtual bool EnabledFadeColor
		{
			get
			{
				return keywordsOn.Contains("COLOR_POST_EFFECT_ON");
			}

			set
			{
				if (value)
				{
					EnableKeyword("COLOR_POST_EFFECT_ON");
				}
				else
				{
					DisableKeyword("COLOR_POST_EFFECT_ON");
				}
			}
		}

		public virtual void UpdateFadeColor(Color color)
		{
			meshRenderer.material.SetColor("_FadeColor", color);
		}

		public virtual void OnEnableSurface()
		{
			// Intentionally left blank.
		}

		public virtual void OnDisableSurface()
		{
			// Intentionally left blank.
		}

		public virtual bool IsReady { get; protected set; }
	}
}
