/*
 * Holds the matching client's shared crypto and identity state in one instance that the static
 * constructor creates. Hashing reuses one SHA-256 object and random bytes come from one shared
 * generator. Each RSA call disposes the previous provider and builds a new one from embedded key
 * XML: the public key for encryption and the private key for decryption. A serial enters only
 * through setSerial, and getHash and getHash_b64 hash it without hyphens or return a fixed
 * fallback. Several byte-returning methods have a _b64 variant that wraps the result in base 64.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace NetMatchingClient
{
  public class Core
  {
    /// <summary>
    /// singleton instance.
    /// </summary>
    static public readonly Core instance;

    string keyStr;
    /// <summary>
    /// Public-key XML, built in the constructor and read only by RsaEncrypt.
    /// </summary>
    string keyStr_xml;
    /// <summary>
    /// Key XML including the private parameters, read only by RsaDecrypt.
    /// </summary>
    string keyStr_priv_xml;

    //---------------------------------------------------
    RSACryptoServiceProvider rsa;
    RNGCryptoServiceProvider rng;
    /// <summary>
    /// Reused by every hash call, so each hash is 32 bytes.
    /// </summary>
    SHA256 shaM;

    //---------------------------------------------------
    string serial;

    string nick;


    public string version { get; set; }

    /// <summary>
    /// constructor
    /// </summary>
    private Core()
    {
      //------------------------------------
      //RSA Key
      //------------------------------------
      keyStr_xml = "<RSAKeyValue>";
      keyStr_xml += "<Modulus>wc3xUA0SnvTNueNmNU0EA08YDp+LfL2VLu5k5HOBW40f46Ah9BEkfK5cVkzCHY2ERVb3JZioQ/1BPo2WtKxQj211ywcT5bo62jnj9RhjhBwrItP2oOEB5cKOCFtk5csFHxc55tKsrkzl6/2vsz1Qb/HPzkcj+44u5pLCQGVCKZmnSCdwa/14e8chKqmRCNBTGdDGmxpWbT7WnRV9qCjVkR/QMWXwFyyIQdBrmz39nAgzD8f9B4uQa5ME9UPMwlu7vhWfN3MaT/52WWdHI+CXN9ENG/TFeh/fJS+9Q6xSfG51DFesipXHLD5pAaMaFWrnaSwL5nUMGGQ5EQJdA4ronw==</Modulus>";
      keyStr_xml += "<Exponent>AQAB</Exponent>";
      keyStr_xml += "</RSAKeyValue>";
      keyStr_priv_xml = "<RSAKeyValue>";
      keyStr_priv_xml += "<Modulus>xcKnQaMwhT+7Fc3uF5zGSqygYv31LE/e9KCCQAe2tSfVZS/APqIKRhqD9vlqcprV+NtBzs50IYwDmDg7Fv9NpWgA1O9cOO+BgFPeYCyMwcFK2YcnRbB5BEVuO/saVyttvK0vHi+Ax4eINnFJ7ZA56/mS6URZXOdy8wNe58IsZ/wOuFvtCPdOEbulmIPE6aP+SXzwybZml7vB7kMwQdbMa91KzMlYz773UyGzTWzYxz/2nsXsM0DNZa2eTKuhHrIEqQ0nRKLCGYhF0fBGW30iUfya/mcwMcHTFieBG5YbFtKRdR9BFKBOPSqJvwd8dTC72DSIEM/80i2mz/hIrfzICw==</Modulus>";
      keyStr_priv_xml += "<Exponent>AQAB</Exponent>";
      keyStr_priv_xml += "<P>YOUR_PRIVATE_KEY_P</P>";
      keyStr_priv_xml += "<Q>YOUR_PRIVATE_KEY_Q</Q>";
      keyStr_priv_xml += "<DP>YOUR_PRIVATE_KEY_DP</DP>";
      keyStr_priv_xml += "<DQ>YOUR_PRIVATE_KEY_DQ</DQ>";
      keyStr_priv_xml += "<InverseQ>YOUR_PRIVATE_KEY_INVERSEQ</InverseQ>";
      keyStr_priv_xml += "<D>YOUR_PRIVATE_KEY_D</D>";
      keyStr_priv_xml += "</RSAKeyValue>";

      rng = new RNGCryptoServiceProvider();
      shaM = new SHA256Managed();
      
      // Stays empty until setSerial accepts a value; until then hasSerial is false and both hash
      // getters take their fallback.
      serial = "";
      nick = "名無しの呑兵衛";
      version = "1.1";
    }


    static Core()
    {
      // Runs once, before Core is first used, so every caller shares this one object.
      instance = new Core();
    }

    public static Core Instance
    {
      get
      {
        return instance;
      }
    }


    /// <summary>
    /// Same pattern as setSerial: four groups of four digits or capital letters joined by hyphens,
    /// as in "AB12-CD34-EF56-GH78"; lowercase letters fail.
    /// </summary>
    public bool hasSerial()
    {
      return Regex.Match(serial, "^[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}$"
        ).Success;
    }
	

    // 32 bytes
    /// @brief compute 32 bytes hash
    public byte[] ComputeHash(byte[] data)
    {
      return shaM.ComputeHash(data);
    }



    /// @brief compute 32 bytes hash, and translate with base 64
    public string ComputeHash_b64(byte[] data)
    {
      // 32 bytes always encode to 44 base-64 characters.
      return Convert.ToBase64String(
          ComputeHash(data)
        );
    }

    /// @brief encrypt data by RSA with public key.
    public byte[] RsaEncrypt(byte[] data)
    {
      // Each call replaces the provider, so the rsa field never carries a key over from the other
      // direction.
      if (rsa != null) rsa.Dispose();
      rsa = new RSACryptoServiceProvider(2048);
      rsa.FromXmlString(keyStr_xml);
      // Passing false selects PKCS#1 v1.5 padding, which limits input to the key's byte length
      // minus 11.
      return rsa.Encrypt(data, false);
    }


    /// @brief encrypt data by RSA with public key, and translate with base 64
    public string RsaEncrypt_b64(byte[] data)
    {
      return Convert.ToBase64String(
        RsaEncrypt(data)
      );
    }

    /// @brief decrypt data by RSA with private key.
    public byte[] RsaDecrypt(byte[] data)
    {
      if (rsa != null) rsa.Dispose();
      rsa = new RSACryptoServiceProvider(2048);
      // The data must have been encrypted for this key pair; otherwise Decrypt throws a
      // CryptographicException.
      rsa.FromXmlString(keyStr_priv_xml);
      return rsa.Decrypt(data, false);
    }

    public byte[] RsaDecrypt_b64(string str)
    {
      // Malformed base 64 throws a FormatException before any RSA work starts.
      return RsaDecrypt(
          Convert.FromBase64String(str)
        );
    }

    /// @brief fill the buffer with random bytes.
    public void GetRand(ref byte[] buf)
    {
      rng.GetBytes(buf);
    }


    /// @brief generate random bytes, and translate with base 64
    public string GetRand_b64(int len)
    {
      // len bytes give 4 * ceil(len / 3) characters; for example, 16 bytes give 24.
      byte[] rnd = new byte[len];
      GetRand(ref rnd);
      return Convert.ToBase64String(rnd);
    }


    /// @brief set serial if it is valid.
    public bool setSerial(string str)
    {
      if (
          Regex.Match(str, "^[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}$").Success
      )
      {
        // A rejected string leaves the previous serial in place.
        serial = str;
        return true;
      }

      return false;
    }


    /// @brief return serial.
    public string getSerial()
    {
      return serial;
    }

    /// @brief return hash.
    public byte[] getHash()
    {
      // A stored serial is either empty or a validated 19 characters (16 plus three hyphens), so
      // this branch is taken only before setSerial succeeds.
      if (getSerial().Length != 19)
      {
        return new byte[32];
      }

      // For example, "AB12-CD34-EF56-GH78" is hashed as the 16 UTF-8 bytes of "AB12CD34EF56GH78".
      return ComputeHash(
          System.Text.Encoding.UTF8.GetBytes(
            serial.Replace("-", "")
          )
        );
    }


    /// @brief return hash encoded by base 64.
    public string getHash_b64()
    {
      if (getSerial().Length != 19)
      {
        // Fixed text for the same case in which getHash returns a new 32-byte array.
        return "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";
      }

      return ComputeHash_b64(
          System.Text.Encoding.UTF8.GetBytes(
            serial.Replace("-", "")
          )
        );
    }


    public void setNick(string str)
    {
      nick = str;
    }

    /// @brief return nick.
    public string getNick()
    {
      // A nick set to an empty string reads back as "dummy".
      if (nick.Length < 1)
      {
        return "dummy";
      }

      return nick;
    }

    public static long GetUinxTime(System.DateTime dateTime)
    {
      System.DateTime DateTimeUnixPoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
      // ToUniversalTime converts Local and Unspecified values as local time and leaves Utc values
      // unchanged.
      dateTime = dateTime.ToUniversalTime();
      // The cast truncates toward zero, so an instant 90.9 seconds after the epoch gives 90.
      return (long)(dateTime - DateTimeUnixPoch).TotalSeconds;
    }

  }///public class Core
}
