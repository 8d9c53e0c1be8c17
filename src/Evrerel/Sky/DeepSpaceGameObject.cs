/*
 * Shows one deep-sky object as a body renderer on this GameObject plus a point marker that stands
 * in for it. Start places the object on the unit sphere, sizes and orients it from dso, hooks
 * style changes and then calls the overridable LoadResources. ResourcesLoaded fades the body
 * opacity up. Each frame Update advances that fade and keeps the point at a fixed pixel size,
 * while UpdateColor and ShowVisibily let other code set the alphas and hide the body.
 */
using UnityEngine;
using Evrerel;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class DeepSpaceGameObject : SkyGameObject
	{
		public override SkyObject SkyObject { get { return dso; } }
		[HideInInspector]
		public DeepSpaceObject dso;
		
		public Color color;
		
		public float fadePointColorRate = 4;
		public float fadeColorRate = 4;
		
		protected float bodyOpacity;										//Анимированные значения прозрачности (тело и точка)
		public GameObject point;											//Точка, обозначающая глубинное небо, если ресурсы не загружены
		public MeshFilter pointMeshFilter;
		Renderer pointRenderer;
		protected Renderer meshRenderer;									//Тело глубинного неба
		protected AnimatedFloat opacityAnimation = new AnimatedFloat();		//Домен для анимации
		
		protected Matrix4x4 mvp1 = Matrix4x4.identity;
		
		protected virtual void Start()										//Инициализация объекта и вычисление параметров мира
		{
			Vector3 a = (Vector3)dso.position;
			transform.localPosition = a.normalized;
			// At unit distance a size of tan(angle) spans that angle, so a dimension of 1 degree
			// gives a scale of about 0.0175.
			transform.localScale = Vector3.one * Mathf.Tan( dso.dimension * Mathf.Deg2Rad );
			transform.localRotation = Mathfx.Conjugate( Quaternion.AngleAxis( dso.angle, new Vector3( dso.axisX, dso.axisY, dso.axisZ ) ) );
			
			point.transform.rotation = Quaternion.LookRotation( (Vector3)dso.position, Vector3.up );
			
			bodyOpacity = 0;
			
			// A zero-length start keeps the animated opacity at 0 until ResourcesLoaded starts a
			// 0.5 s fade to 1.
			opacityAnimation.StartAnimation( 0, bodyOpacity, Curve.Linear, 0f );
			
			meshRenderer = GetComponent<Renderer>();
			pointRenderer = point.GetComponent<Renderer>();
			
			VisualState.OnStyleChanged += ModeChanged;
			// Called once right away so color is set before any style change arrives.
			ModeChanged();
			
			LoadResources();												//Вызывает внутреннюю функцию, которую переопределила производная
		}
		
		protected virtual void Update()										//Обновление анимации и размера точки
		{
			if ( opacityAnimation.Processing ) 								//Для анимации opacity_animation
			{
				bodyOpacity = opacityAnimation.Update( Time.deltaTime );
			}
			
			if ( point.activeSelf )
			{
				float scale = SkyUtils.RadiusByPixelSize( SkyCoreBase.Viewer.Height, SkyCoreBase.Viewer.Tan, 1, dso.MinPixelSize );
				
				point.transform.localScale = Vector3.one * scale / transform.localScale.x;
				
				SkyCoreBase.UpdateMatrix( ref mvp1, Vector3D.zero, point.transform.localToWorldMatrix, .5, 1 );
				
				UpdateTransform( pointRenderer );
				
				// Without a body renderer, the point is kept fully opaque every frame.
				if ( meshRenderer == null )
				{
					UpdateColor( color, 1, 0 );
				}
			}
		}
		
		protected void UpdateTransform( Renderer r )
		{
			if ( SkyCoreBase.ProjectionHighQuality )
			{
				r.material.SetMatrix( "mvp1", mvp1 );
			}
		}
		
		public virtual void UpdateColor( Color color, float pointAlpha, float bodyAlpha)
		{
			// A busy object skips the info fade and keeps the alphas it was given.
			if ( !SkyCoreBase.IsBusy( dso ) )
			{
				float infoFadeAlpha = InfoState.infoFade;
				bodyAlpha *= infoFadeAlpha;
				pointAlpha *= infoFadeAlpha;
			}
			
			if ( point.activeSelf )
			{
				color.a = pointAlpha;
				pointRenderer.material.SetColor( "_Color", color );
			}
			if ( meshRenderer != null )
			{
				color.a = bodyAlpha;
				meshRenderer.material.SetColor( "_Color", color );
			}
			
			// Hiding the point at zero alpha also stops the resizing in Update, which runs only
			// while the point is active.
			if ( pointAlpha == 0 && point.gameObject.activeSelf )
			{
				point.gameObject.SetActive( false );
			}
			if ( pointAlpha != 0 && !point.gameObject.activeSelf )
			{
				point.gameObject.SetActive( true );
			}
			
		}
		
		void ModeChanged()
		{
			color = VisualState.GetColorByKey( "object", null );
		}
		
		
		protected virtual void LoadResources()
		{
		}
		
		protected virtual void ResourcesLoaded()
		{
			opacityAnimation.StartAnimation( 1, bodyOpacity, Curve.Linear, .5f );
		}
		
		/// <summary>
		/// Returns true when no fade is running and either showing is asked or the opacity is
		/// already 0. Otherwise it retargets the running fade, or starts a 0.5 s fade to 0, and
		/// returns false.
		/// </summary>
		public virtual bool ShowVisibily( bool value )
		{
			if ( opacityAnimation.Processing ) 
			{
				opacityAnimation.target = value ? 1 : 0;
				return false;
			}
			
			if ( !value && bodyOpacity != 0 ) 
			{
				opacityAnimation.StartAnimation( 0, bodyOpacity, Curve.Linear, .5f );
				return false;
			}
			
			return true;
		}
		
		public virtual void Rotate( QuaternionD rotation )
		{
			transform.rotation = (Quaternion)rotation;
		}
			
		void OnDestroy()
		{
			// Removes the handler added in Start so style changes no longer reach a destroyed
			// component.
			VisualState.OnStyleChanged -= ModeChanged;
		}
		
	}
}
