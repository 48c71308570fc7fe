/*
 * Saves the game settings with changed values to GameConfig.dat, loads them back and checks the
 * player's name.
 */
using System;
using System.IO;
using ConfigDLL;
using pelvodex;

namespace ConfigExample
{
	class Program
	{
		static void Main()
		{
			// The file is placed in the system temp directory under the name ConfigData supplies,
			// so the example writes nowhere else.
			string path = Path.Combine(Path.GetTempPath(), ConfigData.FileName);
			var data = new ConfigData { PlayerName = "呑兵衛", IsFullScreen = true, BGMVolume = 3, PlaySE = false, Cancel = KeyCode.Escape, Group_1 = KeyCode.Q };
			ConfigFunctions.Save(data, path);

			var loaded = ConfigFunctions.Load(path);
			Console.WriteLine("saved to {0}", path);
			Console.WriteLine("name {0} (valid: {1})", loaded.PlayerName, ConfigFunctions.CheckName(loaded, 16));
			// PlayBGM and SEVolume were never set, so these print whatever defaults survived the
			// save and load.
			Console.WriteLine("full screen {0}, BGM {1} volume {2}, SE {3} volume {4}", loaded.IsFullScreen, loaded.PlayBGM, loaded.BGMVolume, loaded.PlaySE, loaded.SEVolume);
			// Stop and Menu likewise show their unset defaults.
			Console.WriteLine("keys: Cancel {0}, Stop {1}, Group_1 {2}, Menu {3}", loaded.Cancel, loaded.Stop, loaded.Group_1, loaded.Menu);
		}
	}
}
