/*
 * Holds the player's account state as one shared instance and calls two server endpoints for it:
 * one registers the nickname, the other reads back the account type and rate. Both methods first
 * require a 19-character serial from Core, and otherwise return an error text without contacting
 * the server. Each builds a text payload from a random string, the hash and the length-prefixed
 * nickname taken from Core, encrypts it with Core's RSA helper, and posts the base64 result with
 * basic-auth credentials. getAccountInfo overwrites rate and type only when the reply parses, so
 * otherwise the constructor defaults stay.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Security.Cryptography;

namespace NetMatchingClient
{
  public class Account
  {
    /// <summary>
    /// singleton instance.
    /// </summary>
    static public readonly Account instance;

    static private Encoding utf8Encoding;


    private Core core = Core.Instance;

    /// <summary>
    /// player's name for basic auth.
    /// </summary>
    private string username { get; set; }

    /// <summary>
    /// player's password for basic auth.
    /// </summary>
    private string password { get; set; }

    /// <summary>
    /// player's rate
    /// </summary>
    public double rate { get; set; }

    /// <summary>
    /// account type
    /// </summary>
    public int type { get; set; }



    /// <summary>
    /// constructor
    /// </summary>
    private Account()
    {
      // Both credentials are assigned only here in this class, so every request sends them as they
      // are.
      username = "anonymous";
      password = "";
      rate = 1000;
      type = 0;
    }


    static Account()
    {
      // The instance is built before utf8Encoding is assigned, so the constructor must not call
      // packString_D2.
      instance = new Account();
      utf8Encoding = Encoding.UTF8;
    }

    public static Account Instance
    {
      get
      {
        return instance;
      }
    }

    /// <summary>
    /// Returns the kept byte count as two decimal digits followed by the text, capped at the given
    /// number of UTF-8 bytes; for example "abc" becomes "03abc", and eleven three-byte characters
    /// (33 bytes) capped at 32 step back from byte 32 to 30 and give "30" plus ten characters.
    /// </summary>
    private string packString_D2(string str, int bytes)
    {
      byte[] str_bytes = utf8Encoding.GetBytes(str);
      int length = str_bytes.Length > bytes ? bytes : str_bytes.Length;
      // the cut steps back to the start of a character, so no UTF-8 sequence is split.
      while (length < str_bytes.Length && (str_bytes[length] & 0xC0) == 0x80) --length;

      return length.ToString("D2") + utf8Encoding.GetString(str_bytes, 0, length);
    }

    /// @brief register the nick name for the current serial.
    public string setNick(string str)
    {
      string url = "http://matching.example/netmatching/ixdeto/regist_account_interface.php";

      if (core.getSerial().Length != 19)
      {
        return "ERROR: invalid serial.\n";
      }

      // The nickname is stored in Core first, and the payload packs what Core returns rather than
      // the argument.
      core.setNick(str);

      // Field order here is hash then nickname; getAccountInfo uses nickname then hash, so each
      // endpoint has its own layout.
      string plain = core.GetRand_b64(32);
      plain += core.getHash_b64();
      plain += packString_D2(core.getNick(), 32);

      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(plain);

      string str_resp;

      // ready request
      WebClient client = new WebClient();
      try
      {
        string postText = core.RsaEncrypt_b64(bytes);


        CredentialCache credential = new CredentialCache();
        credential.Add(new Uri(url), "Basic", new NetworkCredential(username, password));
        client.Credentials = credential;
        client.Headers.Add("user-agent", "IxdetoMyUseragent/registAccount");


        // Network or HTTP errors propagate out of the method, and the finally block still disposes
        // the client.
        byte[] byte_resp = client.UploadData(
              url,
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


    /// @brief fetch account type and rate.
    public string getAccountInfo()
    {
      string url = "http://matching.example/netmatching/ixdeto/get_account_info_interface.php";

      if (core.getSerial().Length != 19)
      {
        return "ERROR: invalid serial.\n";
      }

      string plain = core.GetRand_b64(32);
      plain += packString_D2(core.getNick(), 32);
      plain += core.getHash_b64();

      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(plain);

      string str_resp;

      // ready request
      WebClient client = new WebClient();
      try
      {
        string postText = core.RsaEncrypt_b64(bytes);


        CredentialCache credential = new CredentialCache();
        credential.Add(new Uri(url), "Basic", new NetworkCredential(username, password));
        client.Credentials = credential;
        client.Headers.Add("user-agent", "IxdetoMyUseragent/getAccountInfo");


        byte[] byte_resp = client.UploadData(
              url,
              System.Text.Encoding.UTF8.GetBytes(postText)
            );
        str_resp = System.Text.Encoding.UTF8.GetString(byte_resp);


        // parse result
        string[] lines = str_resp.Split('\n');
        // The reply needs at least two newlines; the first line must be all digits to set type and
        // the second digits and dots to set rate, and a line that fails its check leaves the old
        // value.
        if (lines.Length > 2)
        {
          if (Regex.Match(lines[0], "^[0-9]+$").Success)
          {
            type = int.Parse(Regex.Replace(lines[0], "[0-9]+", "$&"));
          }

          if (Regex.Match(lines[1], "^[0-9\\.]+$").Success)
          {
            rate = double.Parse(Regex.Replace(lines[1], "[0-9\\.]+", "$&"));
          }
        }

      }
      finally
      {
        client.Dispose();
      }

      return str_resp;
    }
  }
}
