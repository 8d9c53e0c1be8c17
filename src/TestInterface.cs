/*
 * Test scene for SelectionControl: it fills the control with sphere items, routes the D-pad to it
 * and plays a sound on each selection change. Update pumps the mouse and hardware input managers
 * itself, keeps the camera at one unit per pixel and lays out. The C key closes the vertical list
 * and O opens it.
 */
using UnityEngine;
using Evrerel.Interface;

public class TestInterface: Evrerel.Interface.Control
{
	public Camera interfaceCamera;
	public int sectionCount = 10;
	public SelectionControl selectionPanel;
	public UnityEngine.Material testMaterial;
	public AudioClip audioClip;
	public AudioSource audioSource;

	void Start()
	{
		selectionPanel.SectionCount = () => { return sectionCount; };
		selectionPanel.CreateSection = (int index) => { return PrimitiveItem.CreateSphere(index.ToString(), testMaterial); };
		// Items are named "section/index", as in "3/12".
		selectionPanel.CreateItem = (int section, int index) => { return PrimitiveItem.CreateSphere(section + "/" +index.ToString(), testMaterial);};
		// Section 7 gets 20 + 7 % 5 = 22 items.
		selectionPanel.ItemCount = (int section) => { return 20+section%5; };
		selectionPanel.SelectionWillChange = (int section, int index) => {
			audioSource.PlayOneShot(audioClip, 0.5f);
			Debug.Log("SelectionWillChange " + section + "/" + index);
		};
		selectionPanel.VerticalWillOpen = (int section) => {
			Debug.Log("Vertical open " + section);
		};
		selectionPanel.VerticalDidClose = (int section) => {
			Debug.Log("Vertical closed " + section);
		};

		selectionPanel.Init();
		HardwareInputManager.DPadPressed += DPadPressed;
	}

	void DPadPressed (HardwareInputManager.DPad direction)
	{
		selectionPanel.OnDPadPressed(direction);
	}

	void Update()
	{
		MouseManager.Update();
		HardwareInputManager.Update();

		if (interfaceCamera != null) {
			interfaceCamera.orthographicSize = Screen.height / 2.0f;
		}
		Layout();
		if(Input.GetKeyUp(KeyCode.C))
		{
			selectionPanel.CloseVertical();
		}else if(Input.GetKeyUp(KeyCode.O))
		{
			selectionPanel.OpenVertical();
		}
	}
}
