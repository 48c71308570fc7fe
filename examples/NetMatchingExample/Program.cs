/*
 * The matching client's calls, one after another, against the server named by http_proxy (the
 * stand-in in stubs/matching when run as the README says).
 */
using System;
using NetMatchingClient;
using NetMatchingClientTools;

namespace NetMatchingExample
{
  class Program
  {
    static void Main()
    {
      var core = Core.Instance;

      // Core's private key is the deployer's placeholder, so the issued serial can't be decrypted.
      try
      {
        new ApplyForSerial().Apply("example");
        Console.WriteLine("ApplyForSerial: serial {0}", core.getSerial());
      }
      catch (Exception e)
      {
        Console.WriteLine("ApplyForSerial: {0}: {1}", e.GetType().Name, e.Message);
      }

      core.setSerial("EXAM-PLE0-1234-ABCD");
      core.setNick("呑兵衛");
      Console.WriteLine("setNick: {0}", Account.Instance.setNick("呑兵衛").Replace("\n", " ").Trim());
      Account.Instance.getAccountInfo();
      Console.WriteLine("getAccountInfo: type {0}, rate {1}", Account.Instance.type, Account.Instance.rate);

      var match = Match.Instance;
      Console.WriteLine("submitMatch: {0} (match_id {1})", match.submitMatch(), match.match_id);

      var auto = AutoMatching.Instance;
      auto.setupAutoMatching();
      while (!auto.waitSubmitDelay()) { }
      string host = "";
      while (host == "") host = auto.fetchHost();
      Console.WriteLine("fetchHost: {0}", host);

      Console.WriteLine("startMatch: {0}", match.startMatch());
      match.civName = "Shujinkou";
      match.addPlayer(0, match.computeUid());
      match.addPlayer(1, match.computeUid("Rival", 1));
      match.setScore(0, 120);
      match.setScore(1, 80);
      match.winner_team = 0;
      Console.WriteLine("reportMatch: {0} players", match.reportMatch());
      Console.WriteLine("removeMatch: {0}", match.removeMatch());
    }
  }
}
