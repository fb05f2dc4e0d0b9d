/*
 * Uploads one error log file in two HTTP steps. SendData first hashes the file and draws a random
 * 16-character salt. GetUploadURL then asks the base URL chosen by server type for an upload
 * address, using Digest credentials from the native library and sending fields parsed from the
 * file name plus the hash and salt as a query string. If an address comes back, UploadFile sends
 * the file with PUT, adding a check value derived from the hash and salt. The result is true only
 * for status 200.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace CameraSurveyProgram
{
    public class TransferErrLog
    {
        //返却値
        [DllImport("CSPExtLibrary.dll")]
        static extern void GetBaseUrl(StringBuilder str, int bufferSize, int serverType);
        [DllImport("CSPExtLibrary.dll")]
        static extern void GetKey(StringBuilder str, int bufferSize, int serverType);
        [DllImport("CSPExtLibrary.dll")]
        static extern void GetId(StringBuilder str, int bufferSize, int serverType);

        //BASE URL
        private enum ServerType
        {
            SERVER_ENV_PRODUCT = 0,
            SERVER_ENV_DEVELOP = 1,
            SERVER_ENV_PRETEST = 2
        }

        /// <summary>
        /// The same salt and file hash are passed to both steps, and the upload's check value is
        /// derived from exactly these two.
        /// </summary>
        public async Task<bool> SendData(string filePath, string serverName){
            bool ret = false;
            string randomStr = createRondomString(16);
            string fileHash = calcBase64HashValue(filePath);

            //Server指定文字列を数値に変換
            int serverType = transServerType(serverName);

            //送信先URL取得
            string uploadURL = await GetUploadURL(filePath, randomStr, fileHash, serverType);

            //送信
            if (uploadURL != ""){
                ret = await UploadFile(filePath, uploadURL, randomStr, fileHash);
            }
            return ret;
        }

        private async Task<string> GetUploadURL(string filePath, string randomStr, string fileHash, int serverType){
            string uploadURL = "";

            //URL、認証情報取得
            StringBuilder baseUrl = new StringBuilder("", 256);
            // Each native getter fills a StringBuilder of capacity 256 and is told that size; the
            // server type selects which base URL, id and key are returned.
            GetBaseUrl(baseUrl, 256, serverType);
            StringBuilder id = new StringBuilder("", 256);
            GetId(id, 256, serverType);
            StringBuilder key = new StringBuilder("", 256);
            GetKey(key, 256, serverType);
            string strBaseUrl = baseUrl.ToString();
            string strId = id.ToString();
            string strKey = key.ToString();

            //CredentialCache作成
            Uri uri = new Uri(strBaseUrl);
            NetworkCredential cred = new NetworkCredential(strId, strKey);
            CredentialCache c_cred = new CredentialCache();
            c_cred.Add(uri, "Digest", cred);

            //HttpClient作成
            var handler = new HttpClientHandler();
            handler.Credentials = c_cred;
            HttpClient httpclient = new HttpClient(handler);

            //送信するデータの準備
            string trimFilePath = Path.ChangeExtension(Path.GetFileName(filePath), null);
            string setModelID = "";
            string setSerialNumber = "";
            string setFirmVer = "";
            string setErrorNo = "";
            // find "12498134_1015071000004_2_80000531_W.log"
            string[] errLogArray = trimFilePath.Split('_');
            int index = 0;
            foreach (string fileParam in errLogArray)
            {
                // 先頭の番号は切る
                if (index == 1)
                {
                    setModelID = fileParam;
                }
                if (index == 2)
                {
                    setSerialNumber = fileParam;
                }
                if (index == 3)
                {
                    setFirmVer = fileParam;
                }
                if (index == 4)
                {
                    setErrorNo = fileParam;
                }
                index++;
            }

            var sendData = new Dictionary<string, string>
            {
                { "model_id", setModelID },
                { "serial_no" , setSerialNumber },
                { "firm_ver" , setFirmVer},
                { "error_no" , setErrorNo},
                { "base64_code" , fileHash },
                { "hash_salt", randomStr }
            };

            if (httpclient != null){
                // GetでUpload用URL取得
                var content = new FormUrlEncodedContent(sendData);
                // Form encoding turns the six pairs into a query string in insertion order; the
                // '-' and '_' in the hash need no escaping.
                var requestBody = await content.ReadAsStringAsync();
                var requestURL = strBaseUrl + "?" + requestBody;
                Logging.WriteLog("    requestURL = " + requestURL);
                HttpResponseMessage response = await httpclient.GetAsync(requestURL);

                //レスポンス
                string responseBody = await response.Content.ReadAsStringAsync();
                Logging.WriteLog("    responseBody = " + responseBody);
                // Any status other than 200 leaves the address empty without parsing the body as
                // JSON.
                if (response.StatusCode == HttpStatusCode.OK){
                    // JSONパースしてuploadURL取得
                    try
                    {
                        JsonDocument j = JsonDocument.Parse(responseBody);
                        JsonElement root = j.RootElement;
                        if(root.ValueKind == JsonValueKind.Object){
                            foreach (var element in root.EnumerateObject()){
                                // Only a top-level url property is used, and if it appears more
                                // than once the last one wins. A non-string value makes GetString
                                // throw, which the catch turns into an empty address.
                                if(element.Name == "url"){
                                    uploadURL = element.Value.GetString();
                                }
                            }
                        }
                    }
                    catch(Exception)
                    {
                        Console.WriteLine("Error: Json Parse Err");
                        return "";
                    }
                }
            }
            Logging.WriteLog("    UploadURL " + uploadURL);
            return uploadURL;
        }

        protected async Task<bool> UploadFile(string filePath, string uploadURL, string randomStr, string fileHash){
            bool ret = false;

            //送信するデータの準備
            FileStream fs = new FileStream(filePath, FileMode.Open);
            var content = new StreamContent(fs);
            // Needs only the file hash and salt from SendData, not the file contents.
            string checkHashValue = calcCheckHashValue(fileHash, randomStr);

            //HttpClient作成
            var httpclient = new HttpClient();
            if (httpclient != null){
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, uploadURL);
                request.Headers.Add("x-amz-meta-hash-value", checkHashValue);
                request.Headers.Add("x-amz-meta-20210720", fileHash);
                request.Content = content;

                HttpResponseMessage response = await httpclient.SendAsync(request);

                // Only 200 counts as success; any other status, including other 2xx codes, returns
                // false.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Logging.WriteLog("    UploadFile : Success");
                    ret = true;
                }else{
                    Logging.WriteLog("    UploadFile : Error");
                    Logging.WriteLog("        StatusCode: " + response.StatusCode.ToString());
                }
            }
            fs.Close();
            return ret;
        }

        private string calcBase64HashValue(string filePath){
            // システムの SHA256 情報
            var sha256 = SHA256.Create();

            // データ移し替えよう FileStream
            FileStream fileStream = new FileStream(filePath, FileMode.Open);
            fileStream.Position = 0L;

            // ハッシュ値
            string hashValueBase64StrSafe = Convert.ToBase64String(sha256.ComputeHash(fileStream)).Replace("+", "-");
            hashValueBase64StrSafe = hashValueBase64StrSafe.Replace("/", "_");
            fileStream.Close();

            Logging.WriteLog("    hashValueBase64StrSafe = " + hashValueBase64StrSafe);
            return hashValueBase64StrSafe;
        }

        private string calcCheckHashValue(string fileBase64Hash, string randomStr){
            // システムの SHA256 情報
            var sha256 = SHA256.Create();

            // The salted input is the 44-character hash followed by the 16-character salt, 60
            // characters in all, each within the ASCII range, so nothing is lost in encoding.
            string salt = fileBase64Hash + randomStr;
            var bytes = Encoding.ASCII.GetBytes(salt);

            //チェックHASH値を算出
            for (var i = 0; i < 20; i++) //20回ループ
            {
                // Each round hashes the previous 32-byte digest, so only the first round sees the
                // salted text.
                bytes = sha256.ComputeHash(bytes);
            }
            var checkHashValue = Convert.ToBase64String(bytes).Replace("+", "-");
            checkHashValue = checkHashValue.Replace("/", "_");

            Logging.WriteLog("    checkHashValue = " + checkHashValue);
            return checkHashValue;
        }

        // ------------ ランダムな文字列取得
        private string createRondomString(int strLength){

            // 62 characters; Next(62) returns 0 to 61, so every index is valid.
            const string chars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

            //Random
            StringBuilder randstr = new StringBuilder(strLength);
            Random rnd = new Random();

            for(int i=0; i<strLength; i++){
                //文字列からランダムに文字を取得して追加
                int position = rnd.Next(chars.Length);
                char setChar = chars[position];

                randstr.Append(setChar);
            }

            Logging.WriteLog("    RandomStr = " + randstr.ToString());
            return randstr.ToString();
        }
    
        //------------- Server指定文字列を数値に変換
        private int transServerType(string serverName){
            // "prd" selects 0; "dev", any other string and null all select 1.
            int serverType = (int)ServerType.SERVER_ENV_DEVELOP;
            switch(serverName){
                case "prd":
                    serverType = (int)ServerType.SERVER_ENV_PRODUCT;
                    break;
                case "dev":
                    serverType = (int)ServerType.SERVER_ENV_DEVELOP;
                    break;
                default:
                    serverType = (int)ServerType.SERVER_ENV_DEVELOP;
                    break;
            }
            Logging.WriteLog("    transServerType : serverType = " + serverType.ToString());
            return serverType;
        }
    }  //TransferErrLogクラスの終わり
}  //namespaceの終わり
