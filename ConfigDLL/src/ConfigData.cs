/*
 * Holds one player's settings as public mutable fields with default values: the player name, a
 * serial, display and sound options, and a KeyCode binding for each game command.
 * ConfigFunctions.Load starts from a new instance, so these initializers are the values kept when
 * the file leaves out an optional key element. Save writes every field back out.
 */
namespace ConfigDLL {
	using pelvodex;

	public class ConfigData {
		/// <summary>
		/// Load and Save take their path as an argument rather than reading this constant.
		/// </summary>
		public const string FileName = "GameConfig.dat";

		/// <summary>
		/// Load rejects a name whose UTF-16 form is over 16 bytes; this default is 7 characters,
		/// which is 14 bytes, so it passes.
		/// </summary>
		public string PlayerName = "名無しの呑兵衛";
		public string Serial = "";
		public bool PlayBGM = true;
		public bool PlaySE = true;
		public bool IsFullScreen = false;
		/// <summary>
		/// Load stores whatever int.Parse returns for the volumes, so these fields can hold any int
		/// the file contains.
		/// </summary>
		public int BGMVolume = 10;
		public int SEVolume = 10;

		/// <summary>
		/// Bindings that Load parses without a fallback, such as this one, must appear in the file,
		/// so their defaults here only matter for a new instance that has not been loaded.
		/// </summary>
		public KeyCode ChooseHome = KeyCode.H;
		public KeyCode Home = KeyCode.J;
		public KeyCode House = KeyCode.O;
		public KeyCode Wall = KeyCode.U;
		public KeyCode Border = KeyCode.Y;
		public KeyCode School = KeyCode.Z;
		public KeyCode Alcohol = KeyCode.A;
		public KeyCode MagicCircleRed = KeyCode.R;
		public KeyCode MagicCircleGreen = KeyCode.G;
		public KeyCode MagicCircleBlue = KeyCode.B;
		public KeyCode Tower = KeyCode.T;

		public KeyCode CreateFarmer = KeyCode.C;

		public KeyCode Unique_1 = KeyCode.Q;
		public KeyCode Unique_2 = KeyCode.W;
		public KeyCode Unique_3 = KeyCode.E;

		public KeyCode CreateLastCannon = KeyCode.D;
		/// <summary>
		/// Fields that default to KeyCode.None are read by Load with this value as their fallback,
		/// so a file that omits them keeps None. Kill is the exception.
		/// </summary>
		public KeyCode TechLastCannon = KeyCode.None;

		public KeyCode TechLvUp = KeyCode.None;

		/// <summary>
		/// Several defaults repeat: A for Alcohol, for each Create*Army and for CreateSmallSuika, C
		/// for CreateFarmer and the three colored Create*Cannon, and Space for Cancel and Stop.
		/// Nothing here requires bindings to be distinct.
		/// </summary>
		public KeyCode CreateRedArmy = KeyCode.A;
		public KeyCode TechRedArmy = KeyCode.None;

		public KeyCode CreateRedCannon = KeyCode.C;
		public KeyCode TechRedCannon = KeyCode.None;

		public KeyCode CreateGreenArmy = KeyCode.A;
		public KeyCode TechGreenArmy = KeyCode.None;

		public KeyCode CreateGreenCannon = KeyCode.C;
		public KeyCode TechGreenCannon = KeyCode.None;

		public KeyCode CreateBlueArmy = KeyCode.A;
		public KeyCode TechBlueArmy = KeyCode.None;

		public KeyCode CreateBlueCannon = KeyCode.C;
		public KeyCode TechBlueCannon = KeyCode.None;

		public KeyCode CreateSmallSuika = KeyCode.A;
		public KeyCode TechUnique_1 = KeyCode.None;
		public KeyCode TechUnique_2 = KeyCode.None;
		public KeyCode TechUnique_3 = KeyCode.None;

		public KeyCode TechBrewing = KeyCode.None;
		public KeyCode TechBrewery = KeyCode.None;
		public KeyCode TechWatchdog = KeyCode.None;
		public KeyCode TechGraze = KeyCode.None;
		public KeyCode TechQuickFire = KeyCode.None;
		public KeyCode TechCast = KeyCode.None;
		public KeyCode TechFortification = KeyCode.None;
		public KeyCode TechWarehouse = KeyCode.None;
		public KeyCode TechDeadlyBomb = KeyCode.None;

		public KeyCode SearchNeet = KeyCode.N;
		public KeyCode SearchArmy = KeyCode.M;

		public KeyCode Cancel = KeyCode.Space;
		/// <summary>
		/// Loaded from the Delete element with no fallback, so unlike the other None defaults it
		/// must be present in the file.
		/// </summary>
		public KeyCode Kill = KeyCode.None;

		public KeyCode Menu = KeyCode.Escape;

		public KeyCode Repair = KeyCode.None;
		public KeyCode StopRepair = KeyCode.None;

		public KeyCode UnStation = KeyCode.None;

		public KeyCode MoveState = KeyCode.K;
		public KeyCode AttackState = KeyCode.L;
		public KeyCode HoldPositionState = KeyCode.Semicolon;
		public KeyCode HoldFireState = KeyCode.Colon;

		/// <summary>
		/// When the file has no Stop element, Load copies the Cancel binding it already loaded into
		/// this field instead of using this default.
		/// </summary>
		public KeyCode Stop = KeyCode.Space;

		public KeyCode Station = KeyCode.None;

		public KeyCode SpellAttack = KeyCode.S;

		/// <summary>
		/// Stored as the enum member name, so Group_1 is written as _1 and read back by Enum.Parse.
		/// </summary>
		public KeyCode Group_1 = KeyCode._1;
		public KeyCode Group_2 = KeyCode._2;
		public KeyCode Group_3 = KeyCode._3;
		public KeyCode Group_4 = KeyCode._4;
		public KeyCode Group_5 = KeyCode._5;
		public KeyCode Group_6 = KeyCode._6;
		public KeyCode Group_7 = KeyCode._7;
		public KeyCode Group_8 = KeyCode._8;
		public KeyCode Group_9 = KeyCode._9;
	}
}
