/*
 * Orders registered transparent objects from back to front, as seen from the attached camera, just
 * before each cull. Each entry stores its squared distance minus its squared shift. The list is
 * then sorted farthest first, and each object is given its index as its draw order.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Evrerel.Sky;
using Evrerel.Serialization;
using Evrerel.Collections;

[RequireComponent(typeof(Camera))]
public class TransparentSorter : MonoBehaviour
{
	public interface ISortHelperObject
	{
		void OnTransparentSort(TransparentOrderInfo info);

		bool isActiveAndEnabled { get; }

		Transform transform { get; }
	}

	public struct TransparentOrderInfo
	{
		public int order;
	}

	private class SortHelper
	{
		public ISortHelperObject    go;
		public float				sqrMagnitude;
		public string				methodName;
		public float				shift;
	}

	List<SortHelper> list = new List<SortHelper>();

	public void	AddObject(ISortHelperObject _go, string _methodName)
	{
		list.Add(new SortHelper() { go = _go, methodName = _methodName });
	}

	public void	AddObject(ISortHelperObject _go, string _methodName, float _shift)
	{
		// The shift is stored squared and subtracted from the squared distance, so a shift of 2
		// makes an object at distance 3 sort as 9 - 4 = 5.
		list.Add(new SortHelper() { go = _go, methodName = _methodName, shift = _shift*_shift });
	}

	public void RemoveObject(ISortHelperObject go)
	{
		list.RemoveAll(h => h.go == go);
	}

	public void RemoveObject(ISortHelperObject go, string methodName)
	{
		list.RemoveAll(h => h.go == go && h.methodName == methodName);
	}

	static Comparison<SortHelper> comparer = (SortHelper x, SortHelper y) =>
		{
			// The comparison is reversed so the list sorts in descending order and index 0 is the
			// farthest entry.
			return y.sqrMagnitude.CompareTo(x.sqrMagnitude);
		};

	void	Start()
	{
	}

	void OnPreCull()
	{
		for (int i = 0; i < list.Count; i++)
		{
			SortHelper h = list[i];
			h.sqrMagnitude = (transform.position - h.go.transform.position).sqrMagnitude - h.shift;
		}

		list.Sort(comparer);
		for (int i = 0; i < list.Count; i++)
		{
			SortHelper h = list[i];
			h.go.OnTransparentSort(new TransparentOrderInfo() { order=i });
		}
	}
}
