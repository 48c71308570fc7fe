/*
 * Tests the matching client's singletons Core, Account, Match, AutoMatching and ApplyForSerial
 * through the MatchingTest base and StandIn helper. StandIn.RequestsDuring gives the names of the
 * requests an action sends, so tests can check both results and network traffic. Core holds the
 * serial and nick that the other classes use, so most tests first set or clear the serial. The
 * singletons keep state between tests, so some tests clean up what they change with removeMatch or
 * clearUids.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using NetMatchingClient;
using NetMatchingClientTools;
using Xunit;

public class CoreTests : MatchingTest
{
	[Fact]
	public void OnlyAWellFormedSerialIsTakenAndItsHashIsComputed()
	{
		var core = Core.Instance;
		StandIn.ClearSerial();
		// With no serial, the hash is 32 zero bytes, which is SHA-256's length, and the Base64
		// form encodes those zeros.
		Assert.False(core.hasSerial());
		Assert.Equal(new byte[32], core.getHash());
		Assert.Equal(Convert.ToBase64String(new byte[32]), core.getHash_b64());

		// Lowercase letters and a three-character last group are both rejected.
		Assert.False(core.setSerial("abcd-EFGH-1234-5678"));
		Assert.False(core.setSerial("ABCD-EFGH-1234-567"));
		Assert.True(core.setSerial("ABCD-EFGH-1234-5678"));
		Assert.True(core.hasSerial());
		// The dashes are dropped before hashing: "ABCD-EFGH-1234-5678" is hashed as the UTF-8
		// bytes of "ABCDEFGH12345678".
		var hash = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes("ABCDEFGH12345678"));
		Assert.Equal(hash, core.getHash());
		Assert.Equal(Convert.ToBase64String(hash), core.getHash_b64());
	}

	[Fact]
	public void AnEmptyNickFallsBackToTheDefaultNick()
	{
		var core = Core.Instance;
		// An empty nick is replaced by "dummy".
		core.setNick("");
		Assert.Equal("dummy", core.getNick());
		core.setNick("呑兵衛");
		Assert.Equal("呑兵衛", core.getNick());
	}
}

public class AccountTests : MatchingTest
{
	[Fact]
	public void WithoutASerialNothingIsSent()
	{
		StandIn.ClearSerial();
		string nick = null, info = null;
		// Without a serial, both calls return the error text and no request is sent.
		Assert.Empty(StandIn.RequestsDuring(() =>
		{
			nick = Account.Instance.setNick("someone");
			info = Account.Instance.getAccountInfo();
		}));
		Assert.Equal("ERROR: invalid serial.\n", nick);
		Assert.Equal("ERROR: invalid serial.\n", info);
	}

	[Fact]
	public void TypeAndRateAreParsedFromTheAnswer()
	{
		Core.Instance.setSerial("ACCO-UNT0-TEST-0001");
		string answer = null;
		// setNick sends regist_account and getAccountInfo sends get_account_info, in that order.
		Assert.Equal(new[] { "regist_account", "get_account_info" }, StandIn.RequestsDuring(() =>
		{
			Account.Instance.setNick("呑兵衛");
			answer = Account.Instance.getAccountInfo();
		}));
		// The answer's first line sets type and its second sets rate: "1\n1500\n" gives 1 and
		// 1500.
		Assert.Equal("1\n1500\n", answer);
		Assert.Equal(1, Account.Instance.type);
		Assert.Equal(1500, Account.Instance.rate);
	}

	[Fact]
	public void ALongNickIsCutBetweenCharacters()
	{
		// Eleven three-byte characters are 33 bytes: the nick sent is cut to the ten that fit in 32.
		var pack = typeof(Account).GetMethod("packString_D2", BindingFlags.NonPublic | BindingFlags.Instance);
		// The private method is reached by reflection. Its result starts with the kept text's byte
		// count in two digits: ten three-byte characters give "30".
		Assert.Equal("30" + new string('呑', 10), pack.Invoke(Account.Instance, new object[] { new string('呑', 11), 32 }));
	}
}

public class MatchTests : MatchingTest
{
	[Fact]
	public void SubmitMatchStoresTheReturnedId()
	{
		var match = Match.Instance;
		Core.Instance.setSerial("MATC-H000-TEST-0001");
		string first = match.submitMatch();
		// submitMatch returns the new id as text and stores it in match_id. A second submit gets
		// the next id, and startMatch returns the current one.
		Assert.Equal(int.Parse(first), match.match_id);
		Assert.Equal((int.Parse(first) + 1).ToString(), match.submitMatch());
		Assert.Equal(int.Parse(first) + 1, match.match_id);
		Assert.Equal(match.match_id.ToString(), match.startMatch());
		// Match.Instance is shared, so the submitted match is removed before other tests run.
		match.removeMatch();
	}

	[Fact]
	public void ReportMatchFillsAMissingUidAndSendsEveryScore()
	{
		var match = Match.Instance;
		// Uids exist only for slots 0 and 2 of three. Slot 5 is beyond playerNum, and the test
		// expects setScore there not to throw.
		match.playerNum = 3;
		match.addPlayer(0, match.computeUid("Red", 0));
		match.addPlayer(2, match.computeUid("Blue", 1));
		match.setScore(0, 10);
		match.setScore(2, 30);
		match.setScore(5, 99);
		Assert.Equal(2, match.getPlayerUidCount());

		// reportMatch returns the player count and fills slot 1's missing uid, which raises the
		// uid count from 2 to 3.
		Assert.Equal("3", match.reportMatch());
		Assert.Equal(3, match.getPlayerUidCount());
		match.playerNum = 4;
		Assert.Equal("4", match.reportMatch());
		// clearUids empties the list, giving a count of 0.
		match.clearUids();
		Assert.Equal(0, match.getPlayerUidCount());
	}

	[Fact]
	public void AUidIsComputedWithoutASerialAndWithoutARequest()
	{
		StandIn.ClearSerial();
		var match = Match.Instance;
		match.civName = "Red";
		string uid = null;
		// Both computeUid overloads decode to 256 bytes, and the civName-based one needs no serial
		// and sends no request.
		Assert.Empty(StandIn.RequestsDuring(() => uid = match.computeUid()));
		Assert.Equal(256, Convert.FromBase64String(uid).Length);
		Assert.Equal(256, Convert.FromBase64String(match.computeUid("nick", "hash", "civ", 2)).Length);
	}
}

public class AutoMatchingTests : MatchingTest
{
	[Fact]
	public void FetchHostHandsOutTheFetchedHostsAndFetchesAgainAfterItsDelay()
	{
		var auto = AutoMatching.Instance;
		Match.Instance.removeMatch();
		Match.Instance.submitMatch();
		Match.Instance.submitMatch();
		auto.setupAutoMatching();
		// After setupAutoMatching, the first 29 calls report the delay as still running and the
		// 30th reports it as over.
		Assert.Equal(29, Enumerable.Range(0, 29).Count(i => !auto.waitSubmitDelay()));
		Assert.True(auto.waitSubmitDelay());

		var hosts = new string[3];
		// Three calls share one fetch_submitted request. The first returns "" and the next two
		// each return a host, one per match submitted above.
		Assert.Equal(new[] { "fetch_submitted" }, StandIn.RequestsDuring(() =>
		{
			for (int i = 0; i < hosts.Length; i++) hosts[i] = auto.fetchHost();
		}));
		Assert.Equal(new[] { "", "127.0.0.1", "127.0.0.1" }, hosts);

		// Once the hosts are used up, the next 30 calls return "" without a request, and the 31st
		// fetches again.
		Assert.Empty(StandIn.RequestsDuring(() =>
		{
			for (int i = 0; i < 30; i++) Assert.Equal("", auto.fetchHost());
		}));
		Assert.Equal(new[] { "fetch_submitted" }, StandIn.RequestsDuring(() => auto.fetchHost()));
		Match.Instance.removeMatch();
	}
}

public class ApplyForSerialTests : MatchingTest
{
	[Fact]
	public void ApplyStoresTheIssuedSerial()
	{
		StandIn.ClearSerial();
		// With no serial, Apply sends issue_serial and Core then holds the issued serial.
		StandIn.UseTestPrivateKey();
		Assert.Equal(new[] { "issue_serial" }, StandIn.RequestsDuring(() => new ApplyForSerial().Apply("player")));
		Assert.True(Core.Instance.hasSerial());
	}

	[Fact]
	public void WithASerialApplySendsNothing()
	{
		// An existing serial makes Apply send nothing and leaves that serial unchanged.
		Core.Instance.setSerial("KEEP-THIS-SERI-AL00");
		Assert.Empty(StandIn.RequestsDuring(() => new ApplyForSerial().Apply("player")));
		Assert.Equal("KEEP-THIS-SERI-AL00", Core.Instance.getSerial());
	}
}
