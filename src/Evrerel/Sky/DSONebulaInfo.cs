using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// sqlite-net row. The Ignore-marked properties are derived from stored columns and are not
	/// columns themselves.
	/// </summary>
	public class DSONebulaInfo		//Таблица информации о туманностях
	{
		
		public int id { get; set; }
		public float fade { get; set; }
		public float scale { get; set; }
		public float angle { get; set; }
		public float axisX { get; set; }
		public float axisY { get; set; }
		public float axisZ { get; set; }
		public float ra { get; set; }
		public float dec { get; set; }
		
		
		
		[SQLite.Ignore]
		public Quaternion BaseRotation		//Поворот на угол angle вокруг оси BaseAxis
		{
			// The angle is in degrees, as AngleAxis expects.
			get{ return Quaternion.AngleAxis( angle, BaseAxis ); }
		}
		[SQLite.Ignore]
		public Vector3 BaseAxis				//Ось вращения туманности
		{
			get{ return new Vector3( axisX, axisY, axisZ ); }
			// The setter writes through to the three stored axis columns.
			set
			{
				axisX = value.x;
				axisY = value.y;
				axisZ = value.z;
			}
		}
		[SQLite.Ignore]
		public Vector3 position				//нормализованная позиция в мире
		{
			get{ return (Vector3)SkyUtils.RaDecToWorld( ra, dec ); }
		}
		
		
		
	}
}
