namespace Evrerel.Sky
{
	/// <summary>
	/// sqlite-net row; the properties map to columns by name.
	/// </summary>
	public sealed class DSOGlobularInfo //Та же таблица, только о шаровых звездных скоплениях
	{

		public int id { get; set; }
		public float concentration { get; set; }
		public int concentrationIndex { get; set; }
	}
}
