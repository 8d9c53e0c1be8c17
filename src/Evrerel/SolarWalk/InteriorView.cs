/*
 * Draws leader lines from a column of text rows to the layers of a body's interior cut-away. When
 * the body switches to its "Interior" surface while the info mode is "MenuInterior", one Layer is
 * built per interior object. Each Layer owns a marker sprite, a line and a text row with a button.
 * Every LateUpdate stacks the rows, projects each layer's outline to the screen and finds where a
 * leader from each row meets it. It then fades all layers in or out together, depending on how
 * closely the viewer faces the cut-away. Any change of info mode, or a surface change outside the
 * interior menu, tears the layers down.
 */
using System;
using System.Collections.Generic;
using Evrerel.Sky;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;
using Evrerel.Module;
using Evrerel.Engine;

namespace Evrerel.SolarWalk
{
    public class InteriorView : Control
    {
        /// <summary>
        /// Invoked with "MenuInterior" when a row's button is clicked; a layer's button subscribes
        /// only if this is non-null when that layer is built.
        /// </summary>
        public Action<string> OwnerButtonClick;
		InfoProvider infoProvider;
		InteriorSurface interiorSurface;
		List<Layer> layers = new List<Layer>();

		/// <summary>
		/// Widest label among the current layers; caps the shared row width in LateUpdate.
		/// </summary>
		float maxTextWidth = 0.0f;

		/// <summary>
		/// Builds a closed outline of radius r. First, count+1 points run a half circle from
		/// (0,r,0) down to (0,-r,0) in a plane turned by +angle about the y axis. Then count more
		/// points climb back up through the plane turned by -angle and end at the start. With count
		/// 20 this gives 41 points whose first and last coincide; an angle of 0 retraces the same
		/// arc.
		/// </summary>
		Vector3[] GeneratePoints(float r, float angle, int count)
		{
			Vector3 ax = new Vector3(0.0f, r, 0.0f);
			Vector3 av = Quaternion.AngleAxis(angle, ax) * new Vector3(-r, 0.0f, 0.0f);
			List<Vector3> array = new List<Vector3>();
			for (int i = 0; i <= count; i++)
				array.Add(Quaternion.AngleAxis(180.0f / count * i, av) * ax);

			av = Quaternion.AngleAxis(-angle, ax) * new Vector3(-r, 0.0f, 0.0f);
			for (int i = 1; i <= count; i++)
				array.Add(Quaternion.AngleAxis(180.0f - (180.0f / count * i), av) * ax);

			return array.ToArray();
		}

		/// <summary>
		/// Raised after each rebuild triggered by a switch to the interior surface, even when that
		/// surface is not an InteriorSurface and no layers were made.
		/// </summary>
		public event Action InterfaceCreated;

		void DestroyInterface()
		{
			interiorSurface = null;

			foreach (var layer in layers)
				layer.Destroy();
			layers.Clear();
		}

		void CreateInterface()
		{
			// Runs only after interiorSurface is set; layer order follows the order ObjectsDB
			// returns the interior objects in.
			var ios = ObjectsDB.GetInteriorObjectsBySolarObject(interiorSurface.solarObject);
			int layerNo = 0;
			maxTextWidth = 0.0f;
			foreach (var io in ios)
			{
				// The layer number follows a literal zero in the key, so layer 3 ends in "_03".
				var label = string.Format("interior_{0}_0{1}", interiorSurface.solarObject.name, io.layer);
				var wiki = Localization.Localize(Localization.Localize(label, "info"));

				Layer l;
				// The first object becomes a single point on the -z axis at its radius, which
				// LateUpdate uses as the anchor that every other leader is aimed parallel to.
				if (layerNo == 0)
					l = new Layer(this, wiki, new[] { new Vector3(0.0f, 0.0f, -io.radius) });
				else l = new Layer(this, wiki, GeneratePoints(io.radius, io.angle, 20));
				if (l.textWidth > maxTextWidth)
					maxTextWidth = l.textWidth;

				layers.Add(l);

				layerNo++;
			}
		}

		public void SetProvider(InfoProvider provider)
		{
			// Stores the provider, then subscribes to surface and info-mode changes that rebuild
			// or clear the layers.
			infoProvider = provider;

			BaseBody.OnSurfaceChanged +=
				(body, val) =>
				{
					// Outside the interior menu any surface change clears the layers, so none
					// linger from an earlier visit.
					if (infoProvider.InfoMode != "MenuInterior")
					{
						DestroyInterface();
						return;
					}

					if (val != "Interior") return;
					if (!body.HasSurface("Interior")) return;

					// Old layers are destroyed before the new surface is read, so a repeated
					// switch never leaves two sets of objects on screen.
					DestroyInterface();
					interiorSurface = body.GetSurface("Interior") as InteriorSurface;

					if (interiorSurface)
						CreateInterface();

					if (InterfaceCreated != null) 
						InterfaceCreated();
				};

			InfoProvider.OnInfoModeChanged +=
				(t, o) =>
				{
					DestroyInterface();
				};
		}

		/// <summary>
		/// One ring of the interior: its local outline points, the screen point where its leader
		/// ends, and the sprite, line and text objects it creates and destroys.
		/// </summary>
		class Layer
		{
			public Vector3[] points;

			public Vector2 point;
			public Sprite sprite;
			public InteriorLine line;
			public SpriteText text;
			public Button button;
			AnimatedFloat visibilityAnimation = new AnimatedFloat();
			public float textWidth;

			public Layer(InteriorView ownerView, string name, Vector3[] points)
			{
				this.points = points;

				this.sprite = GameObject.Instantiate((GameObject)Resources.Load("Prefabs/InteriorSprite")).GetComponent<Sprite>();
				// Parts are parented under the owner view; the text is parented only after its
				// style and content are set.
				this.sprite.transform.parent = ownerView.transform;
				UIUtils.ColorizeRecursively(sprite.transform, Styles.Instance.ColorByKey);

				this.line = GameObject.Instantiate((GameObject)Resources.Load("Prefabs/InteriorLine")).GetComponent<InteriorLine>();
				this.line.transform.parent = ownerView.transform;

				this.text = GameObject.Instantiate((GameObject)Resources.Load("Prefabs/InteriorText")).GetComponent<SpriteText>();
				button = text.GetComponentInChildren<Button>();
				if (ownerView.OwnerButtonClick != null)
					button.OnButtonClick += x => { ownerView.OwnerButtonClick("MenuInterior"); };
				
				text.characterSizeTag = "objectPlanetTextSize";
				UIUtils.ChangeStyleRecursively(text.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
				
				text.Text = name;
				text.alpha = 1.0f;
				text.transform.parent = ownerView.transform;

				// Measured on the unwrapped label so the view can pick one row width for all
				// layers.
				textWidth = text.GetTextWidth(name);

				Styles.Instance.OnModeChanged += ModeChanged;
				ModeChanged();

				// New layers aim for hidden, and UpdateVisibility applies the fade value at once
				// so the parts do not sit at full alpha until the first LateUpdate.
				this.visibilityAnimation.target = 0.0f;
				this.UpdateVisibility();
			}

			void ModeChanged()
			{
				if (line != null)
					line.meshRenderer.material.color = Styles.Instance.ColorByKey("objectInteriorLine");
			}

			public void Destroy()
			{
				UnityEngine.Object.Destroy(sprite.gameObject);
				UnityEngine.Object.Destroy(line.gameObject);
				UnityEngine.Object.Destroy(text.gameObject);
			}

			public void SetVisibility(bool show)
			{
				float val = show ? 1 : 0;
				// The 0.3 s fade restarts only when the target changes, so calling this every
				// frame does not reset a fade in progress.
				if (this.visibilityAnimation.target == val) return;
				this.visibilityAnimation.StartAnimation(val, this.visibilityAnimation.Current, Curve.NonLinear, 0.3f);
			}

			public void UpdateVisibility()
			{
				// Advances the fade by frame time and copies the value into the alpha of the
				// sprite, text and line material.
				var v = visibilityAnimation.Update(Time.deltaTime);

				sprite.alpha = v;

				var c = text.color;
				c.a = v;
				text.color = c;

				c = line.meshRenderer.material.color;
				c.a = v;
				line.meshRenderer.material.color = c;
			}

            public void UpdateCenterPoint(InteriorSurface o, Vector3 dir, Vector3 B)
            {
                // The projected point goes into the sprite as +min and -max borders divided by
                // PixelScale, shifting the sprite by that offset without changing its size; the
                // line then runs from the sprite to B.
                this.point = o.LocalPointToScreenCentered(points[0]);

                sprite.BorderMin = point / sprite.PixelScale;
                sprite.BorderMax = -point / sprite.PixelScale;
                sprite.Layout();
                
                line.DrawLine(sprite.transform.position, B);
            }

            /// <summary>
            /// Intersects segment B–B1 with each edge of the projected outline and keeps the hit
            /// nearest B, so when a closed outline is crossed twice the leader stops on the near
            /// side. If no edge is hit, point keeps its previous value and false is returned.
            /// </summary>
            public bool UpdatePoint(InteriorSurface o, Vector3 dir, Vector2 B, Vector2 B1)
            {
                float maxD = float.MaxValue;
                bool hasPoint = false;
                for (int i = 1; i < points.Length; i++)
                {
                    Vector2 A = o.LocalPointToScreenCentered(points[i-1]);
                    Vector2 A1 = o.LocalPointToScreenCentered(points[i]);

                    var r = Vector2.zero;
                    if (!Mathfx.LineIntersection(A, A1, B, B1, out r)) continue;
                    hasPoint = true;

                    float d = (r - B).magnitude;
                    if (d < maxD)
                    {
                        maxD = d;
                        point = r;
                    }
                }

                sprite.BorderMin = point / sprite.PixelScale;
                sprite.BorderMax = -point / sprite.PixelScale;
                sprite.Layout();
                
                line.DrawLine(sprite.transform.position, B);

                return hasPoint;
            }
		}

		void LateUpdate()
		{
			if (interiorSurface == null) return;

			Vector3 dir = (SkyCoreBase.Viewer.Position - interiorSurface.transform.position).normalized;

			if (layers == null || layers.Count == 0) return;

			// Rows may take at most a third of the screen width in design units, and no more than
			// the widest label.
			var width = Screen.width / (3.0f * Utils.PixelScale());
			var maxWidth = Mathf.Min(width, maxTextWidth);
			layers[0].text.DesignSize.x = maxWidth;
			layers[0].text.Layout();

			// Each leader starts at the left edge of its row's button.
			var B = layers[0].button.position;
			B.x -= layers[0].button.size.x / 2;

			// Update first point
			layers[0].UpdateCenterPoint(interiorSurface, dir, B);

            // Scaling the first leader's direction by 100 gives every later row a long segment
            // parallel to it; if the first point lies 50 px left of its button, D reaches 5000 px
            // leftwards.
            var D = (layers[0].point - B) * 100;

            var viewerPos = interiorSurface.InverseTransformPoint(SkyCoreBase.Viewer.Position);
            var point0 = (Vector3D)layers[0].points[0];

            var l1 = viewerPos;
            var l2 = point0;

            // Zeroing y compares viewer and anchor directions in the x–z plane; zeroing x below
            // compares them in the y–z plane. Both angles must stay under 0.8 for the labels to
            // show.
            l1.y = 0.0;
            l2.y = 0.0;

            var a = Vector3D.Angle(l1, l2);

            var l3 = viewerPos;
            var l4 = point0;

            l3.x = 0.0;
            l4.x = 0.0;

            var b = Vector3D.Angle(l3, l4);

			// Ratios of the body's PixelSize to the camera's pixel height and width; both must be
			// below 1 for the labels to show.
			var pixelSizeV = interiorSurface.baseBody.bodyObject.PixelSize / SkyCore.skyViewer.cameraManager.MainCamera.pixelHeight;
			var pixelSizeH = interiorSurface.baseBody.bodyObject.PixelSize / SkyCore.skyViewer.cameraManager.MainCamera.pixelWidth;

            var repaint = b < 0.8 && a < 0.8 && pixelSizeV < 1.0f && pixelSizeH < 1.0f;

            for (int i = 1; i < layers.Count; i++)
            {
                layers[i].text.DesignSize.x = maxWidth;
                // Each row is offset 20 units from the previous row's BorderMin.y.
                layers[i].text.BorderMin.y = layers[i-1].text.BorderMin.y + 20;
                layers[i].text.Layout();
     
                B = layers[i].button.position;
                B.x -= layers[i].button.size.x / 2;
                var A1 = B + D;
                // The non-short-circuit & keeps UpdatePoint running for every layer after repaint
                // turns false, so all positions stay current. Any layer whose leader misses its
                // outline hides every layer.
                repaint = repaint & layers[i].UpdatePoint(interiorSurface, dir, B, A1);
            }

			// All layers share one visibility target, so they fade together.
			foreach (var layer in layers)
			{
				layer.SetVisibility(repaint);
				layer.UpdateVisibility();
			}
		}
    }
}
