/*
 * Test control that spawns copies of a prefab loaded from Resources on button clicks, parenting
 * each under this object and keeping all of them in a list. Each frame it updates the mouse, sizes
 * its orthographic camera to half the screen height and lays out its children.
 */
using Evrerel.Interface;
using UnityEngine;
using System.Collections.Generic;


public class TestCamera : Control
{
	public Button btnInstantiateResource;
	public Button btnInstantiateGameObject;
	
	private GameObject resLoaded;
	private Camera testCamera;
	

	private List<GameObject> go = new List<GameObject>(20);
	
	
	private void Start ()
	{
		btnInstantiateGameObject.OnButtonClick = goClick;
		btnInstantiateResource.OnButtonClick = resClick;
		
		resLoaded = Resources.Load("Prefabs/Interface/Switcher") as GameObject;
	}
	
	private void Update ()
	{
		
		MouseManager.Update();
		
		if(null == testCamera)
			testCamera = GetComponent<Camera>();
		
		// Half the screen height makes one world unit match one screen pixel.
		testCamera.orthographicSize = (float)Screen.height/2;
		
		transform.position = new Vector3(0, 0, 0);
		
		Layout (null);
	}
	
	void goClick(Button who)
	{
		GameObject nextLoaded = null;
		
		
		// The first copy comes from the prefab and the other nine are clones of that first
		// instance.
		for(int i = 0; i < 10; ++i)
		{
			if(null == nextLoaded)
			{
				nextLoaded = GameObject.Instantiate(resLoaded) as GameObject;
				nextLoaded.transform.parent = this.transform;
				
				go.Add(nextLoaded);
			}
			else
			{
				GameObject copyNextLoaded = GameObject.Instantiate(nextLoaded) as GameObject;
				copyNextLoaded.transform.parent = this.transform;
				go.Add(copyNextLoaded);
			}
		}
	}
	
	void resClick(Button who)
	{
		for(int i = 0; i < 10; ++i)
		{
			GameObject nextLoaded = GameObject.Instantiate(resLoaded) as GameObject;
			nextLoaded.transform.parent = this.transform;
			
			go.Add(nextLoaded);
		}
	}
}
