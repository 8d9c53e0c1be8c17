namespace Evrerel.Interface.Menu
{
	/// <summary>What the menu reads, writes and runs, by name, in the application.</summary>
	public interface IMenuController
	{
		bool GetBoolean(string name);
		void SetBoolean(string name, bool value);
		string GetString(string name);
		void SetString(string name, string value);
		float GetFloat(string name);
		void SetFloat(string name, float value);
		void PerformAction(string name, string parameter);
		void PlayClick();
		bool PerformResultAction(string name, string parameter);
		bool IsItemEnabled(string name);
	}
}
