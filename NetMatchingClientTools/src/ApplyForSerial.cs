/*****************************************************************
 * シリアル番号発行
 *****************************************************************/
using System;
using System.Net;
using System.Text;

namespace NetMatchingClientTools
{
    /// <summary>
    /// Requests a serial number from the server and stores it in Core; Apply returns at once when
    /// Core already holds a 19-character serial.
    /// </summary>
    public class ApplyForSerial
    {
    	//-----------------------------------------------------------------
    	//デフォルトの設定
    	//-----------------------------------------------------------------
    	//Netmatching_AP用のURL
    	private const string url="http://netmatching.example/netmatching/boushuen/issue_serial_interface.php";
        //ユーザ名 --baseauthenで必要
    	public string username{get;set;}
    	//パスワード --baseauthen
        public string password{get;set;}
        private NetMatchingClient.Core core=NetMatchingClient.Core.Instance;
        public ApplyForSerial()
        {
        	username="anonymous";
        	password="";
        }
        //--成功したらCoreクラスにシリアルが設定される--
        public void Apply(string str)
        {
        	//既にシリアルがあれば何もしない
        	if(core.getSerial().Length==19)
        		return;
            // Plaintext is random Base64 text from Core, the fixed tag, Unix time as 16 lowercase
            // hex digits, "00", then the UTF-8 byte length of str and str itself.
            string str_=core.GetRand_b64(32);
            str_+="ApplyForSerial";
            long uinxtime=NetMatchingClient.Core.GetUinxTime(DateTime.UtcNow);
            str_+=uinxtime.ToString("x16");
            str_+="00";
            // The length counts UTF-8 bytes, not characters: "abc" gives "03abc".
            str_+=System.Text.Encoding.UTF8.GetBytes(str).Length.ToString("D2")+str;
            byte[] str_b=System.Text.Encoding.UTF8.GetBytes(str_);

            WebClient webClient = new WebClient();
            // Core RSA-encrypts the plaintext, and the request body is the UTF-8 bytes of that
            // Base64 text.
            string en_b64=core.RsaEncrypt_b64(str_b);
            try
            {
                //パスワードが必要な場合
                CredentialCache credCache = new CredentialCache();
                // These credentials are offered only for Basic challenges on this exact URL.
                credCache.Add(new Uri(url),"Basic",new NetworkCredential(username,password));
                webClient.Credentials = credCache;
                webClient.Headers.Add("user-agent", "BoushuenMyUseragent/applySerial");
                byte[] resultData = webClient.UploadData(url, System.Text.Encoding.UTF8.GetBytes(en_b64));
                string result=System.Text.Encoding.UTF8.GetString(resultData);
                byte[] result_b=core.RsaDecrypt_b64(result);
                // The reply is decrypted, and its first 19 characters become the serial; a shorter
                // reply throws and leaves the serial unset.
                core.setSerial(System.Text.Encoding.UTF8.GetString(result_b).Substring(0,19));
            }
            finally
            {
                // Runs even when the upload or decryption throws, and the exception still reaches
                // the caller.
                webClient.Dispose();
            }
        }
    }
}
