/*
 * Holds one match's settings, player uids and scores as a single shared instance and reports them
 * to the matching server: submitMatch announces the waiting port and stores the match_id from the
 * reply, startMatch sends the chosen settings, removeMatch withdraws the match, and reportMatch
 * posts the winner, uids and scores. Every request encrypts a text payload through Core's RSA
 * helper, sends it with basic-auth credentials, returns the raw reply and lets network errors
 * propagate. playerUids and scores are parallel lists indexed by player slot. The computeUid
 * overloads build an encrypted uid per player.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Security.Cryptography;

namespace NetMatchingClient
{
  public class Match
  {
    /// <summary>
    /// singleton instance.
    /// </summary>
    static public readonly Match instance;

    static private Encoding utf8Encoding;


    private Core core = Core.Instance;

    /// <summary>
    /// Parallel to scores: slot i of each list belongs to the same player, and an empty string
    /// marks a slot with no uid yet.
    /// </summary>
    private List<string> playerUids = new List<string>(8);
    private List<int> scores = new List<int>(8);

    /// <summary>
    /// match ID.
    /// </summary>
    public int match_id { get; set; }

    /// <summary>
    /// match waiting port.
    /// </summary>
    public int wait_port { get; set; }

    /// <summary>
    /// player's name for basic auth.
    /// </summary>
    public string username { get; set; }

    /// <summary>
    /// player's password for basic auth.
    /// </summary>
    public string password { get; set; }

    /// <summary>
    /// internal name of selected civilization.
    /// </summary>
    public string civName { get; set; }

    /// <summary>
    /// player's team number.
    /// </summary>
    public int team_id { get; set; }

    /// <summary>
    /// match max player num
    /// </summary>
    public int playerNum { get; set; }

    /// <summary>
    /// game map type
    /// </summary>
    public int mapType { get; set; }

    /// <summary>
    /// game map size
    /// </summary>
    public int mapSize { get; set; }

    /// <summary>
    /// game speed
    /// </summary>
    public int gameSpeed { get; set; }

    /// <summary>
    /// game rule
    /// </summary>
    public int rule { get; set; }

    /// <summary>
    /// time limit
    /// </summary>
    public int timeLimit { get; set; }

    /// <summary>
    /// valid cheat command ?
    /// </summary>
    public bool useCheat { get; set; }


    /// <summary>
    /// winning team number
    /// </summary>
    public int winner_team { get; set; }



    /// <summary>
    /// constructor
    /// </summary>
    private Match()
    {
      match_id = 0;
      wait_port = 37564;

      username = "anonymous";
      password = "";
      
      // reportMatch pads the player lists up to playerNum, so two slots are reported when nothing
      // else is set.
      playerNum = 2;

      mapType = 0;
      mapSize = 0;
      gameSpeed = 0;
      rule = 0;
      timeLimit = 0;
      useCheat = false;
    }

    static Match()
    {
      // The instance is built before utf8Encoding is assigned, so the constructor must not call
      // packString_D2.
      instance = new Match();
      utf8Encoding = Encoding.UTF8;
    }

    public static Match Instance
    {
      get
      {
        return instance;
      }
    }

    /// <summary>
    /// Two-digit byte count then the text capped at that many bytes, stepping back so the cut lands
    /// at the start of a character.
    /// </summary>
    private string packString_D2(string str, int bytes)
    {
      byte[] str_bytes = utf8Encoding.GetBytes(str);
      int length = str_bytes.Length > bytes ? bytes : str_bytes.Length;
      // the cut steps back to the start of a character, so no UTF-8 sequence is split.
      while (length < str_bytes.Length && (str_bytes[length] & 0xC0) == 0x80) --length;

      return length.ToString("D2") + utf8Encoding.GetString(str_bytes, 0, length);
    }

    //--------------------------------------------
    /// <summary>
    /// find number of player Uids available.
    /// </summary>
    public int getPlayerUidCount()
    {
      // Counts only non-empty uids, so slots padded by addPlayer or emptied by clearUids are not
      // counted.
      int count = 0;

      for (int i = 0; i < playerUids.Count; ++i)
      {
        if (playerUids[i].Length != 0)
        {
          ++count;
        }
      }

      return count;
    }


    /// @brief submit the match, and get a match_id
    public string submitMatch()
    {
      string plain = core.GetRand_b64(33);
      plain += packString_D2(core.getNick(), 32);
      plain += core.getHash_b64();
      // Port as five digits, so 37564 stays "37564" and 80 becomes "00080"; the Unix time follows
      // as 16 lowercase hex digits.
      plain += wait_port.ToString("D5");
      plain += packString_D2(core.version, 32);

      long t = Core.GetUinxTime(System.DateTime.UtcNow);
      plain += t.ToString("x16");

      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(plain);

      string str_resp;

      // ready request
      WebClient client = new WebClient();
      try
      {
        string postText = core.RsaEncrypt_b64(bytes);


        CredentialCache credential = new CredentialCache();
        credential.Add(new Uri("http://matching.example/netmatching/ixdeto/submit_match_interface.php"), "Basic", new NetworkCredential(username, password));
        client.Credentials = credential;
        client.Headers.Add("user-agent", "IxdetoMyUseragent/submitMatch");


        byte[] byte_resp = client.UploadData(
          "http://matching.example/netmatching/ixdeto/submit_match_interface.php",
          System.Text.Encoding.UTF8.GetBytes(postText)
        );
        str_resp = System.Text.Encoding.UTF8.GetString(byte_resp);

        // get match id

        if (Regex.Match(str_resp, "^[0-9]+$").Length > 0)
        {
          // match_id changes only when the whole reply is a decimal number; any other reply leaves
          // the previous id.
          match_id = int.Parse(Regex.Replace(str_resp, "[0-9]+", "$&"));
        }

      }
      finally
      {
        client.Dispose();
      }

      return str_resp;
    }


    /// @brief notify the match is started, and get a match_id
    public string startMatch()
    {
      string plain = core.GetRand_b64(33);
      // match_id goes out as eight lowercase hex digits, for example 255 becomes "000000ff",
      // before the same nickname, hash, port and version fields as submitMatch.
      plain += match_id.ToString("x8");
      plain += packString_D2(core.getNick(), 32);
      plain += core.getHash_b64();
      plain += wait_port.ToString("D5");
      plain += packString_D2(core.version, 32);

      // Each setting is at least two decimal digits and the cheat flag is one character, so the
      // fields keep a fixed width while values stay below 100.
      plain += mapType.ToString("D2");
      plain += mapSize.ToString("D2");
      plain += gameSpeed.ToString("D2");
      plain += rule.ToString("D2");
      plain += timeLimit.ToString("D2");
      plain += useCheat ? "1" : "0";

      long t = Core.GetUinxTime(System.DateTime.UtcNow);
      plain += t.ToString("x16");

      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(plain);

      string str_resp;

      // ready request
      WebClient client = new WebClient();
      try
      {
        string postText = core.RsaEncrypt_b64(bytes);


        CredentialCache credential = new CredentialCache();
        credential.Add(new Uri("http://matching.example/netmatching/ixdeto/notify_start_match_interface.php"), "Basic", new NetworkCredential(username, password));
        client.Credentials = credential;
        client.Headers.Add("user-agent", "IxdetoMyUseragent/notifyStartMatch");


        byte[] byte_resp = client.UploadData(
          "http://matching.example/netmatching/ixdeto/notify_start_match_interface.php",
          System.Text.Encoding.UTF8.GetBytes(postText)
        );
        str_resp = System.Text.Encoding.UTF8.GetString(byte_resp);

        // get match id

        if (Regex.Match(str_resp, "^[0-9]+$").Length > 0)
        {
          match_id = int.Parse(Regex.Replace(str_resp, "[0-9]+", "$&"));
        }

      }
      finally
      {
        client.Dispose();
      }

      return str_resp;
    }


    /// @brief remove match
    public string removeMatch()
    {
      string plain = core.GetRand_b64(33);
      // Same header as startMatch, without the settings or timestamp.
      plain += match_id.ToString("x8");
      plain += packString_D2(core.getNick(), 32);
      plain += core.getHash_b64();
      plain += wait_port.ToString("D5");
      plain += packString_D2(core.version, 32);

      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(plain);

      string str_resp;

      // ready request
      WebClient client = new WebClient();
      try
      {
        string postText = core.RsaEncrypt_b64(bytes);

        CredentialCache credential = new CredentialCache();
        credential.Add(new Uri("http://matching.example/netmatching/ixdeto/remove_match_interface.php"), "Basic", new NetworkCredential(username, password));
        client.Credentials = credential;
        client.Headers.Add("user-agent", "IxdetoMyUseragent/removeMatch");


        byte[] byte_resp = client.UploadData(
          "http://matching.example/netmatching/ixdeto/remove_match_interface.php",
          System.Text.Encoding.UTF8.GetBytes(postText)
        );
        str_resp = System.Text.Encoding.UTF8.GetString(byte_resp);
      }
      finally
      {
        client.Dispose();
      }

      return str_resp;
    }


    /// @brief report match result
    public string reportMatch()
    {
      // players not added yet get an empty uid, which the loop below fills in.
      for (int c = playerUids.Count; c < playerNum; c++) addPlayer("");

      // This header carries no nickname or hash; the player count sent is playerUids.Count, which
      // can exceed playerNum if more players were added.
      string plain = core.GetRand_b64(33);
      plain += match_id.ToString("x8");
      plain += wait_port.ToString("D5");
      plain += packString_D2(core.version, 32);
      plain += winner_team.ToString("D1");
      plain += playerUids.Count.ToString("D1");

      string enc = core.RsaEncrypt_b64(System.Text.Encoding.UTF8.GetBytes(plain));

      string Uids = "";
      // Only the first playerNum slots are sent; empty ones get a default uid that is written back
      // into the list, so a later report reuses it.
      for (int c = 0; c < playerNum; c++)
      {
        if (playerUids[c] == null || playerUids[c].Length < 1)
        {
          // not inputed
          playerUids[c] = computeUid("Shujinkou", 0);
        }

        // Each uid is preceded by "|"; base64 output never contains that character, so the
        // separators cannot clash with the encrypted parts.
        Uids += "|" + playerUids[c];
      }

      // score
      string scoreStr = "";
      for (int c = 0; c < playerNum; c++)
      {
        // Each score is 16 lowercase hex digits, for example 10 becomes "000000000000000a", and
        // the joined string is encrypted separately from the header.
        scoreStr += scores[c].ToString("x16");
      }
      scoreStr = "|" + core.RsaEncrypt_b64(System.Text.Encoding.UTF8.GetBytes(scoreStr));


      // Body layout: encrypted header, then "|uid" per player, then "|" and the encrypted scores.
      string posting = enc + Uids + scoreStr;

      string str_resp;

      // ready request
      WebClient client = new WebClient();
      try
      {
        CredentialCache credential = new CredentialCache();
        credential.Add(new Uri("http://matching.example/netmatching/ixdeto/report_match_interface.php"), "Basic", new NetworkCredential(username, password));
        client.Credentials = credential;
        client.Headers.Add("user-agent", "IxdetoMyUseragent/reportMatch");

        byte[] byte_resp = client.UploadData(
          "http://matching.example/netmatching/ixdeto/report_match_interface.php",
          System.Text.Encoding.UTF8.GetBytes(posting)
        );
        str_resp = System.Text.Encoding.UTF8.GetString(byte_resp);
      }
      finally
      {
        client.Dispose();
      }

      return str_resp;
    }


    /// @brief initialize all player's uids
    public bool clearUids()
    {
      // Empties every uid but keeps the slot count and leaves scores untouched.
      for (int c = 0; c < playerUids.Count; c++)
      {
        playerUids[c] = "";
      }

      return true;
    }



    /// @brief compute uid.
    public string computeUid()
    {
      // Without a 19-character serial the uid falls back to the default nickname and hash, keeping
      // civName and team_id.
      if (core.getSerial().Length != 19)
      {
        return computeUid(civName, team_id);
      }

      string plain = core.GetRand_b64(33);
      plain += packString_D2(core.getNick(), 32);
      plain += core.getHash_b64();
      // D1 is only a minimum width, so a team of 10 or more takes two characters.
      plain += team_id.ToString("D1");
      plain += packString_D2(civName, 32);

      string enc = core.RsaEncrypt_b64(System.Text.Encoding.UTF8.GetBytes(plain));

      return enc;
    }


    /// @brief compute uid.
    public string computeUid(string nick, string hash, string civ, int team)
    {
      string plain = core.GetRand_b64(33);
      // The length prefix here is the full byte count with no cap, unlike packString_D2, so the
      // text is never cut.
      plain += System.Text.Encoding.UTF8.GetBytes(nick).Length.ToString("D2") + nick;
      plain += hash;
      plain += team.ToString("D1");
      plain += System.Text.Encoding.UTF8.GetBytes(civ).Length.ToString("D2") + civ;

      string enc = core.RsaEncrypt_b64(System.Text.Encoding.UTF8.GetBytes(plain));

      return enc;
    }

    /// @brief compute uid for player who don't specify account name and hash.
    public string computeUid(string civ, int team)
    {
      // Fixed nickname and hash for players without an account; reportMatch calls this with
      // "Shujinkou" and team 0 for empty slots.
      string dNick = "名無しの飲兵衛";
      string dHash = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";
      string plain = core.GetRand_b64(33);
      plain += System.Text.Encoding.UTF8.GetBytes(dNick).Length.ToString("D2") + dNick;
      plain += dHash;
      plain += team.ToString("D1");
      plain += System.Text.Encoding.UTF8.GetBytes(civ).Length.ToString("D2") + civ;

      string enc = core.RsaEncrypt_b64(System.Text.Encoding.UTF8.GetBytes(plain));

      return enc;
    }



    public void addPlayer(string uid)
    {
      playerUids.Add(uid);
      scores.Add(0);
    }

    public void addPlayer(int id, string uid)
    {
      // Grows both lists with empty slots through index id, then sets that slot and resets its
      // score; for example, with one player, id 3 adds slots 1 to 3.
      for (int c = playerUids.Count; c <= id; c++)
      {
        addPlayer("");
      }

      playerUids[id] = uid;
      scores[id] = 0;
    }

    public void setScore(int pnum, int score)
    {
      // An index at or beyond the current count is ignored instead of growing the lists, so
      // addPlayer must run first.
      if (pnum < scores.Count)
      {
        scores[pnum] = score;
      }
    }
  }
}
