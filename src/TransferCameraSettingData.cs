/*
 * Uploads a file in two requests that share one random salt and one URL-safe Base64 SHA-256 hash
 * of the file. SendData computes the salt and hash once, then GetUploadURL sends them to a
 * Digest-authenticated endpoint, together with fields taken from the file name, and reads an
 * upload URL from the JSON reply. The endpoint's base URL and credentials come from native calls
 * selected by server type. UploadFile then PUTs the file to that URL with headers carrying the
 * plain hash and a check hash derived from the hash and salt. If the upload URL comes back empty,
 * the upload is skipped and SendData returns false.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Text.Json;

namespace CameraSurveyProgram
{
    public class TransferCameraSettingData
    {
		public async Task<bool> SendData(string filePath, string serverName)
        {
            // Stays false unless an upload URL is obtained and the PUT returns 200.
            bool bResult = false;
            // ソルトの設定
            string randomStr = createRondomString(16);

            // 送付ファイルのハッシュ値を求める
            string fileHash = calcBase64HashValue(filePath);

            // Only "prd" selects the product server; "dev", null-free unknown names and everything
            // else fall back to the develop server.
            int serverType = transServerType(serverName);

            // An empty string here means a non-200 reply or a JSON parse error.
            string uploadURL = await GetUploadURL(filePath, randomStr, fileHash, serverType);
            if (uploadURL != "")
            {
                bResult = await UploadFile(filePath, uploadURL, randomStr, fileHash);
            }

            return bResult;
        }

        private async Task<string> GetUploadURL(string filePath, string randomStr, string fileHash, int serverType)
        {
            // ネイティブ呼び出しでBaseURL/access-key/secretkeyを取得しておく
            string uploadURL = "";
            // Each native call fills a 256-character buffer; the same capacity is passed as its
            // size argument.
            StringBuilder baseURLSb = new StringBuilder("", 256);
            GetBaseUrlForCIAO(baseURLSb, 256, serverType);
            StringBuilder accessKeySb = new StringBuilder("", 256);
            GetId(accessKeySb, 256, serverType);
            StringBuilder secretKeySb = new StringBuilder("", 256);
            GetKey(secretKeySb, 256, serverType);
            string baseURL = baseURLSb.ToString();
            string accessKey = accessKeySb.ToString();
            string secretKey = secretKeySb.ToString();

            // Digest認証ハンドラを作る
            HttpClientHandler handler = new HttpClientHandler();
            var credential = new NetworkCredential(accessKey, secretKey);
            var credentialCacheUrl = new CredentialCache();
            // The credentials are registered only for the base URL and only for the Digest scheme.
            credentialCacheUrl.Add(new Uri(baseURL), "Digest", credential);
            handler.Credentials = credentialCacheUrl;

            // クライアント
            var client = new HttpClient(handler);

            // Drops the directory and the last extension only, e.g. "X_M100_S123_V1.0.bin" becomes
            // "X_M100_S123_V1.0".
            string filename = Path.ChangeExtension(Path.GetFileName(filePath), null);
            string model_id = "";
            string serial_no = "";
            string firm_ver = "";
           


            // Fields are positional after splitting on '_': part 1 is model_id, part 2 serial_no,
            // part 3 firm_ver; part 0 and anything past 3 are ignored, and missing parts stay
            // empty. "X_M100_S123_V1.0" gives M100, S123 and V1.0.
            string[] words = filename.Split('_');


            int cnt = 0;
            foreach (string s in words)
            {
                if (cnt == 1)
                {
                    model_id = s;

                }
                if (cnt == 2)
                {
                    serial_no = s;
                }
                if (cnt == 3)
                {
                    firm_ver = s;

                }
                cnt++;

            }

            // base64_code carries the file hash and hash_salt the random salt, the same pair
            // UploadFile uses to build its check hash.
            var dic = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "model_id", model_id },
                    { "serial_no", serial_no },
                    { "firm_ver", firm_ver },
                    { "base64_code", fileHash },
                    { "hash_salt", randomStr }
                };


            if (client != null)
            {
                // The form content is used only to URL-encode the pairs into a query string; the
                // request itself is a GET with no body.
                var content = new FormUrlEncodedContent(dic);
                string contentStr = await content.ReadAsStringAsync();
                string requestURL = baseURL + "?" + contentStr;
                Logging.WriteLog("    requestURL = " + requestURL);

                var response = await client.GetAsync(requestURL);
                var responseBody = await response.Content.ReadAsStringAsync();
                Logging.WriteLog("    responseBody = " + responseBody);

                // Any status other than 200 leaves uploadURL empty without raising an error.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    try
                    {
                        var doc = JsonDocument.Parse(responseBody);
                        var root = doc.RootElement;
                        
                        // Only a top-level "url" member is read; if it appears more than once, the
                        // last value wins.
                        if (root.ValueKind == JsonValueKind.Object)
                        {
                            foreach (var obj in root.EnumerateObject())
                            {
                                if (obj.Name == "url")
                                {
                                    uploadURL = obj.Value.GetString();
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // A parse failure returns an empty URL, so SendData skips the upload.
                        Console.WriteLine("Error: Json Parse Err");
                        return "";
                    }
                }
            }
            Logging.WriteLog("    UploadURL " + uploadURL);

            return uploadURL;
        }

        /// <summary>
        /// ファイルをアップロードする処理
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="randomStr"></param>
        /// <param name="fileHash"></param>
        /// <returns></returns>
        protected async Task<bool> UploadFile(string filePath, string uploadURL, string randomStr, string fileHash)
        {
            // Only a 200 reply to the PUT counts as success; the response body is not read.
            bool bResult = false;
            // ファイルストリームのオープン
            FileStream fs = new FileStream(filePath, FileMode.Open);
            // The file stream is the request body and stays open until after the response arrives;
            // it is closed at the end.
            var fileContent = new StreamContent(fs);

            //送るハッシュ値を作る(SHA256を20回実施)
            string checkHash = calcCheckHashValue(fileHash, randomStr);

            // クライアント
            HttpClient client = new HttpClient();
            if (client != null)
            {
                var request = new HttpRequestMessage(HttpMethod.Put, uploadURL);
                // The check hash and the plain file hash travel as two separate custom headers.
                request.Headers.Add("x-amz-meta-hash-value", checkHash);
                request.Headers.Add("x-amz-meta-20210720", fileHash);
                request.Content = fileContent;
                var response = await client.SendAsync(request);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    Logging.WriteLog("    UploadFile : Success");
                    bResult = true;
                }
                else
                {
                    Logging.WriteLog("    UploadFile : Error");
                    Logging.WriteLog("        StatusCode: " + response.StatusCode.ToString());
                }
            }

            // ストリームを閉じる
            fs.Close();
            return bResult;
        }

        /// <summary>
        /// 単発ハッシュ求める処理
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string calcBase64HashValue(string filePath)
        {
            // Hashes the whole file, then converts the Base64 digest by replacing '+' with '-' and
            // '/' with '_' while keeping '=' padding, so a 32-byte digest becomes 44 characters
            // ending in '='.
            HashAlgorithm sha256 = SHA256.Create();

            //ハッシュ値を求めるファイルを開く
            FileStream fileStream = new FileStream(filePath, FileMode.Open);

            // ハッシュ値を算出with byte
            fileStream.Position = 0;

            // BASE64にする 
            // - でデータ終端にするのはそのままだとハネルので払う必要がある 逆しかりw
            var hashValueBase64StrSafe = Convert.ToBase64String(sha256.ComputeHash(fileStream)).Replace("+", "-");  // '+'入れ替え
            hashValueBase64StrSafe = hashValueBase64StrSafe.Replace("/", "_");      // '/'入れ替え

            fileStream.Close();
            Logging.WriteLog("    hashValueBase64StrSafe = " + hashValueBase64StrSafe);

            return hashValueBase64StrSafe;
        }
        /// <summary>
        /// Base64ハッシュとランダム文字列を結びあわせた文字列に対してSHA256+を実施する２０回実施する
        /// </summary>
        /// <param name="fileBase64Hash"></param>
        /// <param name="randomStr"></param>
        /// <returns></returns>
        private string calcCheckHashValue(string fileBase64Hash, string randomStr)
        {
            // Hashes the ASCII bytes of hash plus salt, then re-hashes each 32-byte digest, for 20
            // rounds in all, and encodes the final digest the same URL-safe way as the file hash.
            HashAlgorithm sha256 = SHA256.Create();
            //ハッシュ値を求める文字列
            string hashTargetStr = fileBase64Hash + randomStr;
            // ASCII is enough because both inputs use only Base64url and alphanumeric characters.
            byte[] hashTargetStrb = System.Text.Encoding.ASCII.GetBytes(hashTargetStr);
            //ハッシュ値を２０回求める
            for(int i=0; i<20; i++)
            {
                hashTargetStrb = sha256.ComputeHash(hashTargetStrb);
            }
            
            // chk_hash値を求める
            string checkHash = Convert.ToBase64String(hashTargetStrb).Replace("+", "-");
            checkHash = checkHash.Replace("/", "_");
            Logging.WriteLog("    checkHashValue = " + checkHash);
            return checkHash;
        }
        /// <summary>
        /// ソルト計算用
        /// </summary>
        /// <param name="strLength"></param>
        /// <returns></returns>
        private string createRondomString(int strLength)
        {
            // 62 characters: digits at indexes 0–9, lowercase at 10–35 and uppercase at 36–61.
            string strBase = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

            StringBuilder sb = new StringBuilder(strLength);
            using (RandomNumberGenerator rd = RandomNumberGenerator.Create())
            {
                byte[] buf = new byte[4];
                for (int i = 0; i < strLength; i += 1)
                {
                    // strBase内の何番目を取るか
                    rd.GetBytes(buf);
                    // Four random bytes are read as a uint and reduced modulo 62, e.g. 100 % 62 =
                    // 38 selects 'C'.
                    int n = (int)(BitConverter.ToUInt32(buf, 0) % (uint)strBase.Length);
                    // cStrBaseの対象の文字を追加
                    char c = strBase[n];
                    sb.Append(c);
                }
            }
            Logging.WriteLog("    RandomStr = " + sb.ToString());
            return sb.ToString();
        }
        private int transServerType(string serverName)
        {
            // The develop server is the starting value, so only an explicit "prd" changes it.
            int serverType = (int)ServerType.SERVER_ENV_DEVELOP;

            switch (serverName)
            {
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

        /// <summary>
        /// The enum values are passed as plain ints to the native functions.
        /// </summary>
        enum ServerType
        {
            SERVER_ENV_PRODUCT = 0,
            SERVER_ENV_DEVELOP = 1,
        }
        /// <summary>
        /// Each native function writes its result into the caller's StringBuilder, limited to
        /// bufferSize.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CSPExtLibrary.dll")]
        static extern void GetBaseUrlForCIAO(System.Text.StringBuilder str, int bufferSize, int serverType);

        [System.Runtime.InteropServices.DllImport("CSPExtLibrary.dll")]
        static extern void GetKey(System.Text.StringBuilder str, int bufferSize, int serverType);

        [System.Runtime.InteropServices.DllImport("CSPExtLibrary.dll")]
        static extern void GetId(System.Text.StringBuilder str, int bufferSize, int serverType);
    }
}
