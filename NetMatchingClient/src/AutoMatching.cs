/*
 * Keeps a list of hosts that the server reports as submitted matches and hands them out one per
 * call, refreshing the list from the server when it runs out. setupAutoMatching arms a 30-call
 * countdown that waitSubmitDelay consumes, and fetchHost is meant to be polled after it reaches
 * zero. fetchHost serves hosts while try_host is below hosts_num; otherwise it counts down
 * fetchDelayCount and, at zero, calls fetchSubmitted, which replaces hosts, hosts_num and try_host
 * from the reply.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography;

namespace NetMatchingClient
{
  public class AutoMatching
  {
    /// <summary>
    /// singleton instance.
    /// </summary>
    static public readonly AutoMatching instance;

    static private Encoding utf8Encoding;


    private Core core = Core.Instance;

    /// <summary>
    /// player's name for basic auth.
    /// </summary>
    public string username { get; set; }

    /// <summary>
    /// player's password for basic auth.
    /// </summary>
    public string password { get; set; }


    // hosts :: ["aa.a.a.a", "bb.b.b.b", "cc.c.c.c"]
    public string[] hosts { get; set; }
    /// <summary>
    /// Number of hosts fetchHost may serve; it is -1 until the first fetch, so the first poll goes
    /// straight to the refresh branch.
    /// </summary>
    public int hosts_num { get; set; }

    public int try_host { get; set; }

    /// <summary>
    /// constructor
    /// </summary>
    private AutoMatching()
    {
      username = "anonymous";
      password = "";

      hosts = new string[32];
      hosts_num = -1;
      try_host = 0;
      
      fetchDelayCount = 0;

      isAutoMatching = false;
      isSubmitted = false;

      hosts[0] = "";
    }

    static AutoMatching()
    {
      instance = new AutoMatching();
      utf8Encoding = Encoding.UTF8;
    }
    public static AutoMatching Instance
    {
      get
      {
        return instance;
      }
    }

    /// <summary>
    /// Writes the byte count as two digits and the text cut at that many UTF-8 bytes; for example
    /// "abc" with 32 gives "03abc".
    /// </summary>
    private string packString_D2(string str, int bytes)
    {
      byte[] str_bytes = utf8Encoding.GetBytes(str);
      int length = str_bytes.Length > bytes ? bytes : str_bytes.Length;

      return length.ToString("D2") + utf8Encoding.GetString(str_bytes, 0, length);
    }

    public bool isAutoMatching { get; set; }
    public bool isSubmitted { get; set; }

    public int submitDelayCount { get; set; }

    //
    // public methods
    //--------------------------------------------
    public void setupAutoMatching()
    {
      isAutoMatching = true;
      isSubmitted = false;

      submitDelayCount = 30;
    }

    /// <summary>
    /// Decrements once per call and returns true from the call that reaches zero onward; if
    /// setupAutoMatching was never called the count is zero and it returns true at once.
    /// </summary>
    public bool waitSubmitDelay()
    {
      if (submitDelayCount > 0)
      {
        --submitDelayCount;
      }

      return (submitDelayCount == 0);
    }

    public int fetchDelayCount { get; set; }

    /// @brief fetch host (but, call after waitSubmitDelay)
    public string fetchHost()
    {
      // Each poll returns the next host or an empty string; the first empty poll refreshes at
      // once, and since each refresh sets fetchDelayCount to 30, the next refresh comes on the
      // 31st empty poll after that.
      if (try_host < hosts_num)
      {
        return hosts[try_host++];
      }

      if (fetchDelayCount > 0)
      {
        --fetchDelayCount;
      }
      else
      {
        fetchSubmitted();
        fetchDelayCount = 30;
      }

      return "";
    }

    /// @brief fetch submitted matching hosts.
    public string fetchSubmitted()
    {
      string url = "http://matching.example/netmatching/ixdeto/fetch_submitted_interface.php";

      // Payload is a 33-character random string, the packed nickname, the hash and the packed
      // version.
      string plain = core.GetRand_b64(33);
      plain += packString_D2(core.getNick(), 32);
      plain += core.getHash_b64();
      plain += packString_D2(core.version, 32);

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
        client.Headers.Add("user-agent", "IxdetoMyUseragent/fetchSubmitted");


        byte[] byte_resp = client.UploadData(
              url,
              System.Text.Encoding.UTF8.GetBytes(postText)
            );
        str_resp = System.Text.Encoding.UTF8.GetString(byte_resp);


        // parse result
        string[] lines = str_resp.Split(
          new char[]{'\n'},
          31
        );

        // Split keeps at most 31 pieces, the last holding any remainder; hosts_num excludes that
        // final piece, so "a\nb\n" splits into "a", "b" and "" and yields two hosts.
        hosts = lines;
        hosts_num = hosts.Length - 1;
        try_host = 0;

      }
      finally
      {
        client.Dispose();
      }

      return str_resp;
    }

  }
}
