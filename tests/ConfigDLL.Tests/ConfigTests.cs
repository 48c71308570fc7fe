/*
 * Checks that ConfigFunctions saves a ConfigData to XML and loads it back, using a fresh file in
 * its own temp directory for every call. Changed builds a config whose every public field differs
 * from a new ConfigData. SaveWithout saves a config, strips the named elements from the XML and
 * loads the result, so each test can compare field by field through the shared reflected field
 * list. The tests cover the round trip, defaults for optional elements, exceptions for required
 * ones, name bounds and log writing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ConfigDLL;
using pelvodex;
using Xunit;

public class ConfigTests
{
	/// <summary>
	/// A GUID-named directory per call keeps tests from sharing or overwriting a file; only the
	/// directory varies, and the file name is ConfigData.FileName.
	/// </summary>
	static string NewPath()
	{
		string dir = Path.Combine(Path.GetTempPath(), "configdll-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return Path.Combine(dir, ConfigData.FileName);
	}

	/// <summary>
	/// Read once. Because tests compare through this list, a public field added to ConfigData is
	/// checked without any test being edited.
	/// </summary>
	static FieldInfo[] Fields = typeof(ConfigData).GetFields(BindingFlags.Public | BindingFlags.Instance);

	/// <summary>
	/// Every value differs from its default: names and serial, flipped flags, other volumes and a
	/// different key for each binding.
	/// </summary>
	static ConfigData Changed()
	{
		var data = new ConfigData { PlayerName = "テスト", Serial = "ABCD-EFGH-1234-5678", PlayBGM = false, PlaySE = false, IsFullScreen = true, BGMVolume = 3, SEVolume = 7 };
		// Reversed, so the first key handed out is the enum's last value.
		var keys = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Reverse().ToArray();
		int i = 0;
		foreach (var field in Fields.Where(f => f.FieldType == typeof(KeyCode)))
		{
			var key = keys[i++ % keys.Length];
			// Skips a key equal to the field's default, which the NotEqual check in the round-trip
			// test needs; i then advances twice.
			if (key.Equals(field.GetValue(data))) key = keys[i++ % keys.Length];
			field.SetValue(data, key);
		}
		return data;
	}

	static ConfigData SaveWithout(ConfigData data, params string[] removed)
	{
		string path = NewPath();
		ConfigFunctions.Save(data, path);
		var xml = XDocument.Load(path);
		// Descendants removes matching elements at any depth; with no names the file loads
		// unchanged.
		foreach (var name in removed) xml.Descendants(name).Remove();
		xml.Save(path);
		return ConfigFunctions.Load(path);
	}

	[Fact]
	public void SaveThenLoadGivesBackEveryValue()
	{
		var data = Changed();
		var loaded = SaveWithout(data);

		foreach (var field in Fields)
		{
			// Guards the check below: a field still at its default would pass the round trip even
			// if loading ignored it.
			Assert.NotEqual(field.GetValue(new ConfigData()), field.GetValue(data));
			// The static Equals compares the boxed values, and the field name becomes the failure
			// message.
			Assert.True(Equals(field.GetValue(data), field.GetValue(loaded)), field.Name);
		}
	}

	[Fact]
	public void MissingOptionalElementsTakeTheirDefaults()
	{
		var optional = new[] { "Serial", "IsFullScreen", "Border", "TechLastCannon", "TechLvUp", "TechRedArmy", "TechGreenArmy", "TechBlueArmy",
			"TechRedCannon", "TechGreenCannon", "TechBlueCannon", "TechUnique_1", "TechUnique_2", "TechUnique_3", "TechBrewing", "TechBrewery",
			"TechWatchdog", "TechGraze", "TechQuickFire", "TechCast", "TechFortification", "TechWarehouse", "TechDeadlyBomb", "Menu",
			"HoldFireState", "Station", "Repair", "StopRepair", "UnStation", "CreateSmallSuika" };
		var data = Changed();
		var loaded = SaveWithout(data, optional);

		var defaults = new ConfigData();
		foreach (var field in Fields)
		{
			// Example: Serial is in the list, so its default is expected; PlayerName is not, so
			// "テスト" is expected.
			var expected = field.GetValue(optional.Contains(field.Name) ? defaults : data);
			Assert.True(Equals(expected, field.GetValue(loaded)), field.Name);
		}

		// Without a Stop element, Stop is expected to take the Cancel key rather than its own
		// default.
		Assert.Equal(data.Cancel, SaveWithout(data, "Stop").Stop);
		// With TechQuickFire set to Q, a missing TechFortification is expected to load as
		// KeyCode.None.
		Assert.Equal(KeyCode.None, SaveWithout(new ConfigData { TechQuickFire = KeyCode.Q }, "TechFortification").TechFortification);
	}

	[Fact]
	public void MissingRequiredElementsThrow()
	{
		// Each name is removed from a default config on its own, and any exception type passes.
		foreach (var name in new[] { "PlayerName", "Home", "Group_9", "Volume" })
		{
			Assert.ThrowsAny<Exception>(() => SaveWithout(new ConfigData(), name));
		}
	}

	[Fact]
	public void LoadRejectsAnEmptyOrTooLongNameAndCheckNameKeepsItsBounds()
	{
		// Eight characters load, while nine and empty names throw exactly Exception, since
		// Assert.Throws rejects subclasses.
		Assert.Equal("12345678", SaveWithout(new ConfigData { PlayerName = "12345678" }).PlayerName);
		Assert.Throws<Exception>(() => SaveWithout(new ConfigData { PlayerName = "123456789" }));
		Assert.Throws<Exception>(() => SaveWithout(new ConfigData { PlayerName = "" }));

		// Three characters pass a limit of 6 and fail 5, so each counts as two units against the
		// limit.
		Assert.True(ConfigFunctions.CheckName(new ConfigData { PlayerName = "呑兵衛" }, 6));
		Assert.False(ConfigFunctions.CheckName(new ConfigData { PlayerName = "呑兵衛" }, 5));
		Assert.False(ConfigFunctions.CheckName(new ConfigData { PlayerName = "" }, 16));
	}

	[Fact]
	public void WriteLogWritesTheExceptionsText()
	{
		string path = NewPath();
		var error = new InvalidOperationException("broken config");
		// The whole file is expected to be exactly the exception's ToString text.
		ConfigFunctions.WriteLog(path, error);
		Assert.Equal(error.ToString(), File.ReadAllText(path));
	}
}
