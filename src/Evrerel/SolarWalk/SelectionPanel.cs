/*
 * Shows the TV object picker: a dock of ten solar sections from Sun to Pluto, each opening a
 * vertical list of its moons followed by its missions, all drawn as solar objects on a separate
 * camera layer. Awake builds these lists and hands SelectionControl delegates that create items on
 * demand. Opening and closing slide the content between a hidden offset and its rest position and
 * fade it. Closing first waits for the vertical list to collapse before the slide continues.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Sky;
using System.Linq;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class SelectionPanel: Panel
	{
		public SelectionControl content;
		Vector2 initialBorderMin;
		Camera interfaceSolarCamera;

		public Control backView;

		public int interfaceSolarLayer = 31;
		
		string[] sections = {"Sun", "Mercury", "Venus", "Earth", "Mars",
			"Jupiter", "Saturn", "Uranus", "Neptune", "Pluto"};
		
		List<SolarObject> sectionObjects = new List<SolarObject>();
		Dictionary<SolarObject, List<SolarObject>> itemObjects = new Dictionary<SolarObject, List<SolarObject>>();

		public override void Awake ()
		{
			base.Awake();

			cacheLoader = GameObject.Find("/ResourceCacheLoader").GetComponent<ResourceCacheLoader>();
			initialBorderMin = content.BorderMin;
			// The content starts hidden: the rest offset is pushed down by the horizontal dock's
			// width plus the rest offset itself, the same value UpdateAppearanceProgress lerps
			// from.
			content.BorderMin.y = -content.horizontal.DesignSize.x-initialBorderMin.y;
			interfaceSolarCamera = GameObject.Find("InterfaceSolarCamera").GetComponent<Camera>();
			content.SelectionWillChange = (x,y) =>
			{
				Audio.PlayClick();
			};
			content.VerticalWillOpen = _ =>
			{ 
				Audio.PlayClick(); 
			};
			content.VerticalDidClose = _ => 
			{ 
				Audio.PlayClick(); 
			};
			PrepareContent();
		}

		void PrepareContent()
		{
			foreach(string name in sections)
			{
				SolarObject sectionObject = Objects.Instance.solarObjects.Find(x => x.tag == name);
				sectionObjects.Add(sectionObject);
				// Moons are sorted by distance from the origin; Pluto instead takes every object
				// tagged Charon, and the Sun gets none.
				List<SolarObject> moons = new List<SolarObject>(SkyCore.solar.GetMoons(sectionObject));
				if(name == "Pluto")
				{
					moons = Objects.Instance.solarObjects.FindAll(x => x.tag == "Charon").ToList();
				}
				if(name == "Sun")
				{
					moons.Clear();
				}
				moons.Sort((x, y) => x.position.magnitude.CompareTo(y.position.magnitude));

				List<LinkedMission> missions = SkyCore.solar.GetMissions(sectionObject).ToList();
				// On Earth the mission tagged Santa is moved to the end of the mission list.
				if(name == "Earth")
				{
					LinkedMission radcircle = missions.Find(x => x.Mission.tag == "Santa");
					if(radcircle != null)
					{
						missions.Remove(radcircle);
						missions.Add(radcircle);
					}
				}
				itemObjects[sectionObject] = moons.Concat(missions.ConvertAll(x => x.Mission as SolarObject)).ToList();
			}

			TransparentSorter sorter = interfaceSolarCamera.GetComponent<TransparentSorter>();
			content.SectionCount = () => sectionObjects.Count;
			content.CreateSection = (i) => 
				InterfaceSolarGameObject.Create(sectionObjects[i], sorter, gameObject.layer, interfaceSolarLayer);
			content.ItemCount = (i) => itemObjects[sectionObjects[i]].Count;
			content.CreateItem = (s, i) => 
				InterfaceSolarGameObject.Create(itemObjects[sectionObjects[s]][i], sorter, gameObject.layer, interfaceSolarLayer);
			content.Init();
		}

		TransparentSorter Sorter
		{
			get{
				if(interfaceSolarCamera != null)
				{
					return interfaceSolarCamera.GetComponent<TransparentSorter>();
				}
				return null;
			}
		}

		public void OnDPadPressed(HardwareInputManager.DPad dpad)
		{
			content.OnDPadPressed(dpad);
		}

		public Control SelectedItem
		{
			get{
				// A chosen moon or mission wins over its section; with no vertical selection, the
				// section itself is returned.
				Control res = content.vertical.SelectedItem;
				if(res == null)
				{
					res = content.horizontal.SelectedItem;
				}
				return res;
			}
		}

		ResourceCacheLoader cacheLoader;
		public bool IsReady{ get { return cacheLoader.IsComplete; }}

		bool waitForVerticalClose = false, closing = false;
		float beginAnimationState = 0;
		float currentAnimationState;

		public override void WillOpen ()
		{
			base.WillOpen ();

			waitForVerticalClose = false;
			closing = false;
			beginAnimationState = 0f;
		}

		public override void DidOpen ()
		{
			base.DidOpen ();

			content.OpenVertical();
		}

		public override void WillClose ()
		{
			base.WillClose ();

			// This callback runs when the vertical close finishes: it records how far the panel
			// animation had got, so that later progress is rescaled from there.
			content.CloseVertical (() => {
				beginAnimationState = currentAnimationState;
				waitForVerticalClose = false;
			});
			closing = true;
			waitForVerticalClose = true;
			beginAnimationState = 1;
		}

		public override PanelAnchorType PanelAnchorX
		{
			get {
				return PanelAnchorType.Full;
			}
		}

		public override void Update ()
		{
			base.Update ();

			if (interfaceSolarCamera != null) {
				// An orthographic size of half the screen height makes one world unit equal one
				// pixel.
				interfaceSolarCamera.orthographicSize = Screen.height / 2.0f;
			}
		}

		public override void UpdateAppearanceProgress (float animationState)
		{
			currentAnimationState = animationState;

			// Until the vertical list has closed, the panel stays fully shown; after that,
			// progress is divided by the state captured at that moment, so with 0.6 captured, 0.3
			// reads as 0.5 and 0 stays 0.
			if(waitForVerticalClose)
			{
				animationState = 1;
			}else if(closing)
			{
				animationState /= beginAnimationState;
			}
			content.BorderMin.y = Mathf.Lerp(-content.horizontal.DesignSize.x-initialBorderMin.y, initialBorderMin.y, animationState);
			alpha = animationState;
		}
	}
}
