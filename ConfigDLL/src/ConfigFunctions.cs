/*
 * Reads and writes ConfigData as an XML document whose ConfigData root holds BaseConfig,
 * SoundConfig and KeyConfig sections, and checks the player name's length in UTF-16 bytes. Load
 * starts from a new ConfigData and overwrites its fields from the document. HasConfigElement and
 * PerseKeycon decide whether an element counts as present and whether a missing one falls back to
 * a default or throws. Save writes the same element names, including the ones that differ from
 * field names, so its output can be read back by Load as long as the name passes the length check.
 * WriteLog is separate and dumps an exception's text to a file.
 */
namespace ConfigDLL {
	using System;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml;
	using System.Xml.Linq;

	using pelvodex;

	/// <summary>
	/// Holds no state: each method works only on its arguments and the files they name.
	/// </summary>
	public static class ConfigFunctions {
		/// <summary>
		/// 名前のチェック
		/// </summary>
		/// <param name="data">コンフィグ情報</param>
		/// <param name="max">名前の最大バイト数</param>
		/// <returns>正しい長さならtrue、それ以外はfalse</returns>
		public static bool CheckName(ConfigData data, int max) {
			var playerName = data.PlayerName;
			// The name is measured in UTF-16 bytes, two per ordinary character. With max 16, a
			// name of 8 characters (16 bytes) passes, 9 characters (18 bytes) fails, and an empty
			// name (0 bytes) fails. A null PlayerName makes GetBytes throw ArgumentNullException.
			if (System.Text.Encoding.Unicode.GetBytes(playerName).Length <= max && System.Text.Encoding.Unicode.GetBytes(playerName).Length > 0) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// ファイル名を指定して、コンフィグ情報をロードする
		/// </summary>
		/// <param name="filename">ファイル名</param>
		/// <returns>コンフィグデータ</returns>
		public static ConfigData Load(string filename) {
			var data = new ConfigData();
			// XDocument.Load throws on a missing file or malformed XML, and nothing here catches
			// it, so the caller sees the exception.
			var xdoc = XDocument.Load(filename);

			// Descendants searches at any depth, and only ConfigData elements that have all three
			// section children qualify. First throws InvalidOperationException when none qualify;
			// when several do, the first in document order is used.
			var configElements = xdoc.Descendants("ConfigData").Where(c => (c.Element("BaseConfig") != null && c.Element("SoundConfig") != null && c.Element("KeyConfig") != null));
			var configElement = configElements.First();

			// 全データ取得
			// ベース部分
			data.PlayerName = configElement.Element("BaseConfig").Element("PlayerName").Value;
			// PlayerName above is required, and a missing element makes .Value throw
			// NullReferenceException. Serial and IsFullScreen are optional and keep their
			// ConfigData defaults when they are absent or written as a self-closing element.
			if (HasConfigElement(configElement.Element("BaseConfig"), "Serial"))
				data.Serial = configElement.Element("BaseConfig").Element("Serial").Value;
			// bool.Parse accepts True or False in any case, which matches what Save writes with
			// bool.ToString; any other text throws FormatException.
			if (HasConfigElement(configElement.Element("BaseConfig"), "IsFullScreen"))
				data.IsFullScreen = bool.Parse(configElement.Element("BaseConfig").Element("IsFullScreen").Value);

			// サウンド絡み
			data.PlayBGM = Convert.ToBoolean(configElement.Element("SoundConfig").Element("BGM").Element("DoPlay").Value);
			// The BGM and SE paths have no presence check, so any missing element along them
			// throws NullReferenceException. The volume is stored as parsed, with no range
			// adjustment.
			data.BGMVolume = int.Parse(configElement.Element("SoundConfig").Element("BGM").Element("Volume").Value);
			data.PlaySE = Convert.ToBoolean(configElement.Element("SoundConfig").Element("SE").Element("DoPlay").Value);
			data.SEVolume = int.Parse(configElement.Element("SoundConfig").Element("SE").Element("Volume").Value);

			// キーコンフィグ大量展開
			var keyconElement = configElement.Element("KeyConfig");
			// A call without a third argument makes the key required, because PerseKeycon throws
			// when the element is missing or empty. A call that passes the field's current value
			// makes the key optional and keeps the ConfigData default.
			data.ChooseHome = PerseKeycon(keyconElement, "ChooseHome");
			data.Home = PerseKeycon(keyconElement, "Home");
			data.House = PerseKeycon(keyconElement, "House");
			data.Border = PerseKeycon(keyconElement, "Border", data.Border);
			data.Wall = PerseKeycon(keyconElement, "Wall");
			data.School = PerseKeycon(keyconElement, "School");
			data.Alcohol = PerseKeycon(keyconElement, "Alcohol");
			data.Tower = PerseKeycon(keyconElement, "Tower");
			// Element names differ from field names in places: Red, Green and Blue here, and
			// Delete and SearchFarmer below. Save writes the same names, which is what lets a
			// saved file load.
			data.MagicCircleRed = PerseKeycon(keyconElement, "Red");
			data.MagicCircleGreen = PerseKeycon(keyconElement, "Green");
			data.MagicCircleBlue = PerseKeycon(keyconElement, "Blue");
			data.CreateFarmer = PerseKeycon(keyconElement, "CreateFarmer");
			data.CreateRedArmy = PerseKeycon(keyconElement, "CreateRedArmy");
			data.CreateGreenArmy = PerseKeycon(keyconElement, "CreateGreenArmy");
			data.CreateBlueArmy = PerseKeycon(keyconElement, "CreateBlueArmy");
			data.CreateRedCannon = PerseKeycon(keyconElement, "CreateRedCannon");
			data.CreateGreenCannon = PerseKeycon(keyconElement, "CreateGreenCannon");
			data.CreateBlueCannon = PerseKeycon(keyconElement, "CreateBlueCannon");
			data.CreateLastCannon = PerseKeycon(keyconElement, "CreateLastCannon");
			data.TechRedArmy = PerseKeycon(keyconElement, "TechRedArmy", data.TechRedArmy);
			data.TechGreenArmy = PerseKeycon(keyconElement, "TechGreenArmy", data.TechGreenArmy);
			data.TechBlueArmy = PerseKeycon(keyconElement, "TechBlueArmy", data.TechBlueArmy);
			data.TechRedCannon = PerseKeycon(keyconElement, "TechRedCannon", data.TechRedCannon);
			data.TechGreenCannon = PerseKeycon(keyconElement, "TechGreenCannon", data.TechGreenCannon);
			data.TechBlueCannon = PerseKeycon(keyconElement, "TechBlueCannon", data.TechBlueCannon);
			data.TechLastCannon = PerseKeycon(keyconElement, "TechLastCannon", data.TechLastCannon);
			data.CreateSmallSuika = PerseKeycon(keyconElement, "CreateSmallSuika", data.CreateSmallSuika);
			data.TechLvUp = PerseKeycon(keyconElement, "TechLvUp", data.TechLvUp);
			data.Unique_1 = PerseKeycon(keyconElement, "Unique_1");
			data.Unique_2 = PerseKeycon(keyconElement, "Unique_2");
			data.Unique_3 = PerseKeycon(keyconElement, "Unique_3");
			data.TechUnique_1 = PerseKeycon(keyconElement, "TechUnique_1", data.TechUnique_1);
			data.TechUnique_2 = PerseKeycon(keyconElement, "TechUnique_2", data.TechUnique_2);
			data.TechUnique_3 = PerseKeycon(keyconElement, "TechUnique_3", data.TechUnique_3);
			data.TechBrewing = PerseKeycon(keyconElement, "TechBrewing", data.TechBrewing);
			data.TechBrewery = PerseKeycon(keyconElement, "TechBrewery", data.TechBrewery);
			data.TechWatchdog = PerseKeycon(keyconElement, "TechWatchdog", data.TechWatchdog);
			data.TechGraze = PerseKeycon(keyconElement, "TechGraze", data.TechGraze);
			data.TechCast = PerseKeycon(keyconElement, "TechCast", data.TechCast);
			data.TechQuickFire = PerseKeycon(keyconElement, "TechQuickFire", data.TechQuickFire);
			data.TechFortification = PerseKeycon(keyconElement, "TechFortification", data.TechFortification);
			data.TechWarehouse = PerseKeycon(keyconElement, "TechWarehouse", data.TechWarehouse);
			data.TechDeadlyBomb = PerseKeycon(keyconElement, "TechDeadlyBomb", data.TechDeadlyBomb);
			data.SpellAttack = PerseKeycon(keyconElement, "SpellAttack");
			// Kill has no fallback even though its default is None, so a file without a Delete
			// element fails to load.
			data.Kill = PerseKeycon(keyconElement, "Delete");
			data.SearchNeet = PerseKeycon(keyconElement, "SearchFarmer");
			data.SearchArmy = PerseKeycon(keyconElement, "SearchArmy");
			data.Cancel = PerseKeycon(keyconElement, "Cancel");
			data.Menu = PerseKeycon(keyconElement, "Menu", data.Menu);
			data.MoveState = PerseKeycon(keyconElement, "MoveState");
			data.AttackState = PerseKeycon(keyconElement, "AttackState");
			data.HoldPositionState = PerseKeycon(keyconElement, "HoldPositionState");
			data.HoldFireState = PerseKeycon(keyconElement, "HoldFireState", data.HoldFireState);
			// The fallback is the Cancel value parsed just above, not Stop's own default, so this
			// line must stay after the Cancel line. For example, a file with Cancel set to X and
			// no Stop element loads Stop as X.
			data.Stop = PerseKeycon(keyconElement, "Stop", data.Cancel);
			data.Station = PerseKeycon(keyconElement, "Station", data.Station);
			data.Repair = PerseKeycon(keyconElement, "Repair", data.Repair);
			data.StopRepair = PerseKeycon(keyconElement, "StopRepair", data.StopRepair);
			data.UnStation = PerseKeycon(keyconElement, "UnStation", data.UnStation);
			data.Group_1 = PerseKeycon(keyconElement, "Group_1");
			data.Group_2 = PerseKeycon(keyconElement, "Group_2");
			data.Group_3 = PerseKeycon(keyconElement, "Group_3");
			data.Group_4 = PerseKeycon(keyconElement, "Group_4");
			data.Group_5 = PerseKeycon(keyconElement, "Group_5");
			data.Group_6 = PerseKeycon(keyconElement, "Group_6");
			data.Group_7 = PerseKeycon(keyconElement, "Group_7");
			data.Group_8 = PerseKeycon(keyconElement, "Group_8");
			data.Group_9 = PerseKeycon(keyconElement, "Group_9");

			// This check runs only after all parsing, with a fixed limit of 16 bytes, which is at
			// most 8 UTF-16 characters. An empty name (0 bytes) or a 9-character name (18 bytes)
			// throws a plain Exception carrying the name. It gives the same result as
			// CheckName(data, 16) but throws instead of returning false.
			if (System.Text.Encoding.Unicode.GetByteCount(data.PlayerName) > 16 || System.Text.Encoding.Unicode.GetByteCount(data.PlayerName) <= 0) {
				throw new Exception("Invalid value : " + data.PlayerName);
			}
			return data;
		}

		/// <summary>
		/// Counts an element as present only when it exists and XElement.IsEmpty is false. IsEmpty
		/// is true for a self-closing element such as &lt;Serial/&gt;, so that form is treated like
		/// a missing element and the caller's default is kept.
		/// </summary>
		static bool HasConfigElement(XElement parentElement, string elementName) {
			var element = parentElement.Element(elementName);
			return (element != null && !element.IsEmpty);
		}

		/// <summary>
		/// Parses the element text as a KeyCode member name with Enum.Parse, which is
		/// case-sensitive here and also accepts numeric text; an unknown name throws
		/// ArgumentException. When the element is absent or empty, it returns defaultKeyCode, and
		/// with no default it throws NullReferenceException, which is what makes a call without the
		/// third argument a required key.
		/// </summary>
		static KeyCode PerseKeycon(XElement keyconElement, string elementName, KeyCode? defaultKeyCode = null) {
			if (HasConfigElement(keyconElement, elementName)) {
				return (KeyCode)Enum.Parse(typeof(KeyCode), keyconElement.Element(elementName).Value);
			} else {
				if (!defaultKeyCode.HasValue)
					throw new NullReferenceException();
				return defaultKeyCode.Value;
			}
		}

		/// <summary>
		/// ログを吐き出す
		/// </summary>
		/// <param name="FileName">出力ファイル名</param>
		/// <param name="e">発生した例外</param>
		public static void WriteLog(string FileName, Exception e) {
			// Overwrites the file with the exception's ToString text, which includes its type,
			// message, inner exceptions and stack trace. A failure to write propagates to the
			// caller.
			File.WriteAllText(FileName, e.ToString());
		}

		/// <summary>
		/// コンフィグ情報を保存する
		/// </summary>
		/// <param name="data">コンフィグ情報</param>
		/// <param name="filename">保存先</param>
		public static void Save(ConfigData data, string filename) {
			// XmlTextWriter with Encoding.UTF8 creates or overwrites the file and writes a UTF-8
			// byte order mark, and Formatting.Indented puts each element on its own line.
			var xtw = new XmlTextWriter(filename, Encoding.UTF8);
			xtw.Formatting = Formatting.Indented;
			// Passing true adds standalone="yes" to the XML declaration.
			xtw.WriteStartDocument(true);
			// Load looks up each element by name, so the order of elements inside a section does
			// not matter to it, only the section nesting under this root.
			xtw.WriteStartElement("ConfigData");
			xtw.WriteStartElement("BaseConfig");
			// The name is written without the length check, so a name over 16 UTF-16 bytes saved
			// here makes the next Load throw.
			xtw.WriteElementString("PlayerName", data.PlayerName);
			xtw.WriteElementString("Serial", data.Serial);
			// Booleans and ints are written with ToString, which gives True/False and digits that
			// bool.Parse, Convert.ToBoolean and int.Parse read back.
			xtw.WriteElementString("IsFullScreen", data.IsFullScreen.ToString());
			xtw.WriteEndElement();
			xtw.WriteStartElement("SoundConfig");
			xtw.WriteStartElement("BGM");
			xtw.WriteElementString("DoPlay", data.PlayBGM.ToString());
			xtw.WriteElementString("Volume", data.BGMVolume.ToString());
			xtw.WriteEndElement();
			xtw.WriteStartElement("SE");
			xtw.WriteElementString("DoPlay", data.PlaySE.ToString());
			xtw.WriteElementString("Volume", data.SEVolume.ToString());
			xtw.WriteEndElement();
			xtw.WriteEndElement();
			// Every binding is written, including those set to None, so a saved file supplies each
			// key that Load requires; each value is the enum member name.
			xtw.WriteStartElement("KeyConfig");
			xtw.WriteElementString("ChooseHome", data.ChooseHome.ToString());
			xtw.WriteElementString("Home", data.Home.ToString());
			xtw.WriteElementString("House", data.House.ToString());
			xtw.WriteElementString("Border", data.Border.ToString());
			xtw.WriteElementString("Wall", data.Wall.ToString());
			xtw.WriteElementString("School", data.School.ToString());
			xtw.WriteElementString("Alcohol", data.Alcohol.ToString());
			// These names must match the strings in Load: Red, Green and Blue for the magic
			// circles, and below, Delete for Kill and SearchFarmer for SearchNeet.
			xtw.WriteElementString("Red", data.MagicCircleRed.ToString());
			xtw.WriteElementString("Green", data.MagicCircleGreen.ToString());
			xtw.WriteElementString("Blue", data.MagicCircleBlue.ToString());
			xtw.WriteElementString("Tower", data.Tower.ToString());
			xtw.WriteElementString("CreateFarmer", data.CreateFarmer.ToString());
			xtw.WriteElementString("CreateRedArmy", data.CreateRedArmy.ToString());
			xtw.WriteElementString("CreateGreenArmy", data.CreateGreenArmy.ToString());
			xtw.WriteElementString("CreateBlueArmy", data.CreateBlueArmy.ToString());
			xtw.WriteElementString("CreateRedCannon", data.CreateRedCannon.ToString());
			xtw.WriteElementString("CreateGreenCannon", data.CreateGreenCannon.ToString());
			xtw.WriteElementString("CreateBlueCannon", data.CreateBlueCannon.ToString());
			xtw.WriteElementString("CreateLastCannon", data.CreateLastCannon.ToString());
			xtw.WriteElementString("TechRedArmy", data.TechRedArmy.ToString());
			xtw.WriteElementString("TechGreenArmy", data.TechGreenArmy.ToString());
			xtw.WriteElementString("TechBlueArmy", data.TechBlueArmy.ToString());
			xtw.WriteElementString("TechRedCannon", data.TechRedCannon.ToString());
			xtw.WriteElementString("TechGreenCannon", data.TechGreenCannon.ToString());
			xtw.WriteElementString("TechBlueCannon", data.TechBlueCannon.ToString());
			xtw.WriteElementString("TechLastCannon", data.TechLastCannon.ToString());
			xtw.WriteElementString("CreateSmallSuika", data.CreateSmallSuika.ToString());
			xtw.WriteElementString("Unique_1", data.Unique_1.ToString());
			xtw.WriteElementString("Unique_2", data.Unique_2.ToString());
			xtw.WriteElementString("Unique_3", data.Unique_3.ToString());
			xtw.WriteElementString("TechUnique_1", data.TechUnique_1.ToString());
			xtw.WriteElementString("TechUnique_2", data.TechUnique_2.ToString());
			xtw.WriteElementString("TechUnique_3", data.TechUnique_3.ToString());
			xtw.WriteElementString("TechLvUp", data.TechLvUp.ToString());
			xtw.WriteElementString("TechBrewing", data.TechBrewing.ToString());
			xtw.WriteElementString("TechBrewery", data.TechBrewery.ToString());
			xtw.WriteElementString("TechWatchdog", data.TechWatchdog.ToString());
			xtw.WriteElementString("TechGraze", data.TechGraze.ToString());
			xtw.WriteElementString("TechCast", data.TechCast.ToString());
			xtw.WriteElementString("TechQuickFire", data.TechQuickFire.ToString());
			xtw.WriteElementString("TechFortification", data.TechFortification.ToString());
			xtw.WriteElementString("TechWarehouse", data.TechWarehouse.ToString());
			xtw.WriteElementString("TechDeadlyBomb", data.TechDeadlyBomb.ToString());
			xtw.WriteElementString("SpellAttack", data.SpellAttack.ToString());
			xtw.WriteElementString("Delete", data.Kill.ToString());
			xtw.WriteElementString("SearchFarmer", data.SearchNeet.ToString());
			xtw.WriteElementString("SearchArmy", data.SearchArmy.ToString());
			xtw.WriteElementString("Cancel", data.Cancel.ToString());
			xtw.WriteElementString("Menu", data.Menu.ToString());
			xtw.WriteElementString("MoveState", data.MoveState.ToString());
			xtw.WriteElementString("AttackState", data.AttackState.ToString());
			xtw.WriteElementString("HoldPositionState", data.HoldPositionState.ToString());
			xtw.WriteElementString("HoldFireState", data.HoldFireState.ToString());
			// Stop is written explicitly, so after a save, loading reads this value instead of
			// falling back to Cancel.
			xtw.WriteElementString("Stop", data.Stop.ToString());
			xtw.WriteElementString("Station", data.Station.ToString());
			xtw.WriteElementString("Repair", data.Repair.ToString());
			xtw.WriteElementString("StopRepair", data.StopRepair.ToString());
			xtw.WriteElementString("UnStation", data.UnStation.ToString());
			xtw.WriteElementString("Group_1", data.Group_1.ToString());
			xtw.WriteElementString("Group_2", data.Group_2.ToString());
			xtw.WriteElementString("Group_3", data.Group_3.ToString());
			xtw.WriteElementString("Group_4", data.Group_4.ToString());
			xtw.WriteElementString("Group_5", data.Group_5.ToString());
			xtw.WriteElementString("Group_6", data.Group_6.ToString());
			xtw.WriteElementString("Group_7", data.Group_7.ToString());
			xtw.WriteElementString("Group_8", data.Group_8.ToString());
			xtw.WriteElementString("Group_9", data.Group_9.ToString());
			// These two calls close KeyConfig and then the ConfigData root, which leaves no open
			// elements for WriteEndDocument to close.
			xtw.WriteEndElement();
			xtw.WriteEndElement();

			xtw.WriteEndDocument();

			// Close flushes the buffered output and releases the file; until it runs, the file on
			// disk may be incomplete.
			xtw.Close();
		}
	}
}
