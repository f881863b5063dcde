/*
 * Wraps the server's REST calls behind one shared instance. It builds HTTPS requests, signs them
 * with header tokens, sends them and converts the replies into typed objects, byte arrays or
 * ApiResult values. SetConnectionInfo has to run before any call, since every URL is built from
 * the stored server name. Each request carries an application-level software token. Once
 * CreateUserSession has stored an access token and a secret token, GetAuthRequest also adds a
 * per-request user token. Public operations either confirm the session first through
 * GetUserSession or retry once after a 401 reply. They then pass the request to GetAllResponse or
 * GetAllBinaryResponse, which turn transport failures into status values or null.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NLog;

namespace SYNCNELClientCore {
    /// <summary>
    /// 各種RestAPIのラッパー
    /// </summary>
    public class RestApi {
        // server URL set with SetConnectionInfo
        private string _server;

        // user name set with SetConnectionInfo
        private string _user;

        // user password set with SetConnectionInfo
        private string _password;

        /// <summary>
        /// Sent as the middle field of the software token on every request. _secret, below, is used
        /// only as the HMAC key and is never placed in a header.
        /// </summary>
        private readonly string _accessCode = "YOUR_API_KEY";
        private readonly string _secret = "YOUR_API_SECRET";

        // neccesity proxy
        private bool _needProxy;

        /// <summary>
        /// Used only when _needProxy is true. If both are blank, the process's default credentials
        /// go to the proxy instead.
        /// </summary>
        private string _proxyUser;
        private string _proxyPassword;

        // access_token
        private string _accessToken;

        // secret_token which is set from CreateUserSession
        private string _secretToken;

        #region api url collection

        private const string GET_USER_SYNCPOINTS = "api/users/{0}/syncpoints";

        private const string POST_USER_SESSION = "api/users/{0}/session";

        private const string GET_SYNCPOINT_CONTENTS = "api/syncpoints/{0}/contents/{1}";
        private const string GET_SYNCPOINT_CONTENTS_CHILDREN = "api/syncpoints/{0}/contents/{1}/children";

        /// <summary>
        /// These three paths are identical and differ only in the HTTP method each caller sets on
        /// the request.
        /// </summary>
        private const string GET_CONTENTS_DESIGNTEMPLATE = "api/syncpoints/{0}/contents/{1}/design_template";
        private const string DELETE_CONTENTS_DESIGNTEMPLATE = "api/syncpoints/{0}/contents/{1}/design_template";
        private const string POST_CONTENTS_DESIGNTEMPLATE = "api/syncpoints/{0}/contents/{1}/design_template";

        /// <summary>
        /// Used both to read the login screen image and, in UploadUserLoginScreen, to post a new
        /// one.
        /// </summary>
        private const string GET_USER_LOGIN_SCREEN = "api/users/{0}/login_screen";
        private const string POST_USER_LOGIN_SCREEN = "api/users/{0}/login_screen";

        #endregion api url collection

        

        #region singleton instance management

        // lazy logger instance
        private static NLog.Logger logger = null;

        /// <summary>
        /// dummy constructor for singleton instance management
        /// </summary>
        private RestApi() {
        }

        /// <summary>
        /// new operator for singleton instance management
        /// </summary>
        static RestApi() {
            // The static constructor runs once, before the first use of any static member. So
            // Instance is never null, and the logger exists before any method logs.
            logger = LogManager.GetCurrentClassLogger();
            instance = new RestApi();
        }

        /// <summary>
        /// One object is shared by every caller, so the connection info and session tokens stored
        /// in its fields are seen by every user of Instance.
        /// </summary>
        private static readonly RestApi instance;

        /// <summary>
        /// instance getter
        /// このクラスのインスタンスを取得する
        /// </summary>
        public static RestApi Instance {
            get { return instance; }
        }

        #endregion singleton instance management

        /// <summary>
        /// SetConnectionInfo
        /// RestClientの接続情報をセットする
        /// </summary>
        public void SetConnectionInfo(string server, string user, string password,
            bool needProxy, string proxyUser, string proxyPassword) {
            // Every string argument is trimmed, so each must be non-null. A null argument throws
            // at its own line, leaving the fields assigned before it already updated.
            _server = server.Trim();
            _user = user.Trim();
            _password = password.Trim();
            _needProxy = needProxy;
            _proxyUser = proxyUser.Trim();
            _proxyPassword = proxyPassword.Trim();
        }

        /// <summary>
        /// Debug
        /// デバッグ用
        /// </summary>
        public void DebugDump(StringBuilder sb) {
            // Reports only whether the proxy credentials are blank, never their values. The user
            // name and password are not written.
            sb.AppendLine("Server : " + _server);
            sb.AppendLine("NeedProxy : " + _needProxy.ToString());
            sb.AppendLine("_proxyUser is null : " + String.IsNullOrWhiteSpace(_proxyUser).ToString());
            sb.AppendLine("_proxyPassword is null : " + String.IsNullOrWhiteSpace(_proxyPassword).ToString());
        }

        #region building web request

        /// <summary>
        /// AddCurrentSessionToken
        /// 個人トークンをヘッダーに追加する
        /// </summary>
        private void AddCurrentSessionToken(HttpWebRequest req) {
            // Before a session exists, no user token is sent and the request carries only the
            // software token.
            if (_accessToken == null || _secretToken == null) {
                return;
            }
            // A new token is built for each request, because GenerateAuthToken stamps it with the
            // current time.
            string privateToken = ClientAPIHelper.GenerateAuthToken(_accessToken, _secretToken);
            req.Headers.Add("X-Syncboard-Auth-Token", privateToken);
        }

        /// <summary>
        /// 認証トークンを付加した状態でRequest作成
        /// </summary>
        private HttpWebRequest GetAuthRequest(string url, string api) {
            // GetRequest first sets the proxy and adds the software token, and then the user token
            // header is added on top.
            HttpWebRequest res = GetRequest(url, api);
            AddCurrentSessionToken(res);
            return res;
        }

        ///---------------------------------------------------------------------
        /// <summary>
        /// Request作成
        /// 
        /// api       : リクエストURI
        /// </summary>
        private HttpWebRequest GetRequest(string url, string api) {
            var req = (HttpWebRequest)WebRequest.Create(url + api);
            req.UseDefaultCredentials = false;
    
            // neccesity of proxy
            if (_needProxy == false) {
                // noproxy
                req.Proxy = null;
            } else {
                // req.Proxy here is the default proxy that WebRequest.Create assigned. Only its
                // credentials are chosen: the process's default credentials if both fields are
                // blank, otherwise the configured pair.
                if (String.IsNullOrWhiteSpace(_proxyUser)
                    && String.IsNullOrWhiteSpace(_proxyPassword)) {
                    // current login user
                    req.Proxy.Credentials = CredentialCache.DefaultCredentials;
                } else {
                    // proxy user
                    var cred = new NetworkCredential(_proxyUser, _proxyPassword);
                    req.Proxy.Credentials = cred;
                }
            }

            //---------------------------
            // X-SYNCNEL-SOFTWARE-TOKEN値　作成
            //   任意の文字列に対し、ソフトウェアトークンを秘密鍵としHMAC-SHA1演算を行い、
            //   他の通信回線を経由した際に改変又は攻撃がないと認めるチャレンジトークンを生成致します。
            string unixTimeString = ClientAPIHelper.ToUNIXTime(DateTime.Now).ToString();
            // The value encoded is "T&<access code>&H", where T is the current Unix-seconds string
            // and H is the 40 lowercase hex digits of the 20-byte HMAC-SHA1 of T keyed with
            // _secret. It is Base64 of the ASCII bytes, the same layout GenerateAuthToken uses for
            // the user token.
            string challengeToken = ClientAPIHelper.GenerateChallengeToken(unixTimeString, _secret); // API の secret
            string syncnelSoftwareToken = unixTimeString + "&" + _accessCode + "&" + challengeToken;
            string headerValue = Convert.ToBase64String(Encoding.ASCII.GetBytes(syncnelSoftwareToken));
            req.Headers.Add("X-SYNCNEL-SOFTWARE-TOKEN", headerValue);
            
            return req;
        }

        #endregion building web request

        #region inplementation of API

        /// <summary>
        /// セッション確認
        /// 
        /// セッションが保持されているか確認し、されていないならセッションを作成する
        /// </summary>
        public bool GetUserSession() {
            var targetUrl = string.Format(@"https://{0}/", _server);
            var api = string.Format(POST_USER_SESSION, _user);
            // No Method is set, so this sends an HttpWebRequest GET carrying the current user
            // token, if there is one.
            var request = GetAuthRequest(targetUrl, api);
            var result = GetAllResponse(request);
            // A 200 reply with Success means the stored tokens still work. Any other outcome,
            // including a null result, falls through to a new login with the stored password. So
            // true can come without any login, and false means the login itself failed.
            return result != null && result.ApiStatusCode == HttpStatusCode.OK
                && result.WebStatusCode == WebExceptionStatus.Success
                ? true : CreateUserSession(_password);
        }

        /// <summary>
        /// セッション作成
        /// 
        /// </summary>
        public bool CreateUserSession(string password) {
            var targetUrl = string.Format(@"https://{0}/", _server);
            var api = string.Format(POST_USER_SESSION, _user);
            // GetRequest rather than GetAuthRequest: the login sends only the software token, with
            // the password in the JSON body.
            var request = GetRequest(targetUrl, api);
            
            request.ContentType = @"text/json";
            request.Method = "POST";

            // リクエストボディ作成
            string postData = JsonConvert.SerializeObject(new {
                password = password
            });

            try {
                using (var writer = new StreamWriter(request.GetRequestStream())) {
                    writer.Write(postData);
                    writer.Close();
                }

                // GetAllResponseRaw throws a WebException for an HTTP error status, which is
                // handled in the catch below.
                var parsedResponceJObj = JObject.Parse(GetAllResponseRaw(request));

                // The cast throws if "success" is missing or not a boolean. That exception, like
                // one from a missing body.tokens path, is swallowed by the last catch and gives
                // false.
                if ((bool)parsedResponceJObj["success"] == false) {
                    return false;
                }

                // The tokens are replaced only after a successful reply. On any failure the
                // previous tokens stay in the fields.
                _accessToken = parsedResponceJObj["body"]["tokens"]["access_token"].ToString();
                _secretToken = parsedResponceJObj["body"]["tokens"]["secret_token"].ToString();

                return true;
            } catch (WebException exception) {
                logger.Debug("".PadLeft(80, '-'));
                logger.Debug(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "ログインエラー　山田ログ");

                // A null Response means no HTTP reply arrived, for example after a connection
                // failure, so only the exception is logged.
                var response = (HttpWebResponse)exception.Response;
                if (response == null) {
                    logger.Debug(() => exception.ToString());
                    return false;
                }
                logger.Debug(response.Headers.ToString());
                logger.Debug((int)response.StatusCode + ":" + response.StatusDescription);
                logger.Debug(() => exception.ToString());

                // The server's error body is logged, and false is returned either way.
                using (var o = response.GetResponseStream()) {
                    if (o == null) return false;
                    using (var se = new StreamReader(o)) {
                        var str = se.ReadToEnd();
                        logger.Debug(str);
                        return false;
                    }
                }
            } catch {
                // その他のエラー処理　（すべてログ対象外）
            }

            return false;
        }

        /// <summary>
        /// ログインスクリーン取得
        /// ログインスクリーンの画像を取得する
        /// </summary>
        private byte[] GetUserLoginScreen(string userName) {
            // A private GET that returns the raw image bytes, or null, through
            // GetAllBinaryResponse.
            var targetUrl = string.Format(@"https://{0}/", _server);
            var api = string.Format(GET_USER_LOGIN_SCREEN, userName);

            var request = GetAuthRequest(targetUrl, api);
            request.Method = "GET";
            return GetAllBinaryResponse(request);
        }

        /// <summary>
        /// ログインスクリーンのアップロード
        /// </summary>
        public string UploadUserLoginScreen(string userName, string filePath) {
            // The session is checked first so that the auth header below carries current tokens.
            // Without a session, nothing is sent and null is returned.
            if (GetUserSession() == false) {
                return null;
            }

            var encoding = Encoding.UTF8;
            var targetUrl = string.Format(@"https://{0}/", _server);
            var api = string.Format(GET_USER_LOGIN_SCREEN, userName);
            var req = GetAuthRequest(targetUrl, api);

            req.Method = "POST"; // Post method

            // Setting file name separately from file path
            var fileName = Path.GetFileName(filePath);
            // The boundary is the decimal text of the tick count. The same value goes into the
            // Content-Type header and both delimiter lines, and these must match.
            var boundary = Environment.TickCount.ToString();

            // Set header content-type to multipart/form-data and boundary
            req.ContentType = "multipart/form-data; boundary=" + boundary;

            // The opening delimiter and part headers are the bytes written before the file. The
            // part is named "file" and labelled as a zip whatever the file holds.
            var postData = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName
                + "\"\r\nContent-Type: application/x-zip-compressed\r\nContent-Transfer-Encoding: binary\r\n\r\n";

            // Generate post objects
            var precontent = encoding.GetBytes(postData);
            // The closing delimiter. With boundary "123456" it is "\r\n--123456--\r\n", which is
            // 14 bytes.
            postData = "\r\n--" + boundary + "--\r\n";
            // ContentLength is set to the header bytes plus the file length plus this tail, and
            // the bytes written must match it exactly. For example, a 150-byte header, a 1000-byte
            // file and a 14-byte tail give 1164.
            var postcontent = encoding.GetBytes(postData);

            // Get Request Stream
            var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            // Setting length of the amount of data to send
            req.ContentLength = precontent.Length + postcontent.Length + stream.Length;

            // Open request stream
            var reqStream = req.GetRequestStream();

            // Add boundary
            reqStream.Write(precontent, 0, precontent.Length);

            // Read of the specified amount little by little and write to request stream
            var bytesRead = 0;     // Actual data read
            // The file is sent in 4 KB pieces, so memory use does not grow with file size. A
            // 10,000-byte file goes out as 4096, 4096 and 1808.
            var buffer = new byte[1024 * 4]; // Buffer size is 4KB
            long fileLength = 0;   // Actual length

            // Stream.Read returns 0 only at the end of the file, and that ends the loop.
            while (true) {
                //  読み取り
                bytesRead = stream.Read(buffer, 0, buffer.Length);

                // When data can not be read
                if (bytesRead == 0) {
                    break;
                }

                // Write data
                reqStream.Write(buffer, 0, bytesRead);
                fileLength += bytesRead; // Record the actual length read
            }

            // close file
            stream.Close();

            // Add the end of post data
            reqStream.Write(postcontent, 0, postcontent.Length);

            // Close request stream
            reqStream.Close();

            // Returns the reply body text, or null when GetAllResponse gives null. An HTTP error
            // status still returns its body.
            return GetAllResponse(req)?.ResultBody;
        }

        /// <summary>
        /// Returns the template bytes, or null when the session check or the download fails.
        /// </summary>
        public byte[] GetContentsDesignTemplate(long syncpoint, long contents) {
            if (GetUserSession() == false) {
                return null;
            }
            var targetUrl = string.Format(@"https://{0}/", _server);
            var api = string.Format(GET_CONTENTS_DESIGNTEMPLATE, syncpoint, contents);
            var request = GetAuthRequest(targetUrl, api);

            request.Method = "GET";
            return GetAllBinaryResponse(request);
        }

        /// <summary>
        /// コンテンツデザインテンプレート削除
        ///
        /// </summary>
        public bool DeleteContentsDesignTemplate(long syncpoint, long contents) {
            if (GetUserSession() == false) {
                return false;
            }
            var targetUrl = string.Format(@"https://{0}/", _server);
            var api = string.Format(DELETE_CONTENTS_DESIGNTEMPLATE, syncpoint, contents);
            var request = GetAuthRequest(targetUrl, api);
            request.Method = "DELETE";

            // True only for a 200 reply. A null result compares as not equal and gives false.
            return GetAllResponse(request)?.ApiStatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// ファイルアップロード
        ///
        /// </summary>
        public bool UploadFile(long syncpointId, long contentId, string filePath) {
            // UploadFile sends the same multipart layout as UploadUserLoginScreen, but to the
            // content's design_template path.
            if (GetUserSession() == false) {
                return false;
            }

            // Declared outside the try so that finally can close the file if a later step throws.
            FileStream stream = null;
            try {
                var encoding = Encoding.UTF8;
                var targetUrl = string.Format(@"https://{0}/", _server);
                var api = string.Format(POST_CONTENTS_DESIGNTEMPLATE, syncpointId, contentId);
                var req = GetAuthRequest(targetUrl, api);

                req.Method = "POST"; // Post method
                 
                // Setting file name separately from file path
                var fileName = Path.GetFileName(filePath);
                var boundary = Environment.TickCount.ToString();

                // Set header content-type to multipart/form-data and boundary
                req.ContentType = "multipart/form-data; boundary=" + boundary;

                var postData = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName
                             + "\"\r\nContent-Type: application/x-zip-compressed\r\nContent-Transfer-Encoding: binary\r\n\r\n";

                // Generate post objects
                var precontent = encoding.GetBytes(postData);
                postData = "\r\n--" + boundary + "--\r\n";
                var postcontent = encoding.GetBytes(postData);

                // Get Request Stream
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

                // Setting length of the amount of data to send
                req.ContentLength = precontent.Length + postcontent.Length + stream.Length;

                // Open request stream
                var reqStream = req.GetRequestStream();

                // Add boundary
                reqStream.Write(precontent, 0, precontent.Length);

                // Read of the specified amount little by little and write to request stream
                var bytesRead = 0;     // Actual data read
                var buffer = new byte[1024 * 4]; // Buffer size is 4KB
                long fileLength = 0;   // Actual length

                while (true) {
                    //  Read
                    bytesRead = stream.Read(buffer, 0, buffer.Length);

                    // When data can not be read
                    if (bytesRead == 0) {
                        break;
                    }

                    // Write data
                    reqStream.Write(buffer, 0, bytesRead);
                    fileLength += bytesRead; // Record the actual length read
                }

                // close file
                stream.Close();

                // Add the end of post data
                reqStream.Write(postcontent, 0, postcontent.Length);

                // Close request stream
                reqStream.Close();
                // Only a 200 reply counts as success. Other statuses give false, and an exception
                // raised along the way is logged and turned into false.
                return GetAllResponse(req).ApiStatusCode == HttpStatusCode.OK;
            } catch (Exception exception) {
                logger.Debug("Exception caused UploadFile");
                logger.Debug(() => exception.ToString());

                return false;
            } finally {
                // Closes the file after an early exception. On the normal path it is already
                // closed, and closing a FileStream a second time has no effect.
                stream?.Close();
            }
        }

        /// <summary>
        /// GetSyncpointContents
        /// 指定syncpointもしくは指定フォルダ内のコンテンツ情報を取得する
        ///
        /// 認証エラー時１回だけリトライする
        /// </summary>
        public Content GetSyncpointContents(long syncpoint_id, long parent_content_id) {

            // There is at most one retry. A 401 triggers GetUserSession, which first tests the
            // current tokens and otherwise logs in again, and then the request is sent once more.
            // A second 401 reaches the status check below and gives null.
            var result = GetSyncpointContentsInternal(syncpoint_id, parent_content_id);

            if (result == null) {
                logger.Debug("Critical error @ GetSyncpointContents (calling GetSyncpointContentsInternal)");
                return null;
            }
            if (result.ApiStatusCode == HttpStatusCode.Unauthorized) {
                if (GetUserSession() == false) {
		            logger.Debug("Failed to create user session");
                    return null;
                }
                result = GetSyncpointContentsInternal(syncpoint_id, parent_content_id);

                if (result == null) {
                    logger.Debug("Critical error @ GetSyncpointContents (calling GetSyncpointContentsInternal)");
                    return null;
                }
            }

            // Both fields are checked, because GetAllResponse reports a failure with no reply as
            // ApiStatusCode OK with a non-Success WebStatusCode.
            if (result.ApiStatusCode != HttpStatusCode.OK
                || result.WebStatusCode != WebExceptionStatus.Success) {
                logger.Debug("Network error caused @ GetSyncpointContents");
                return null;
            }

            try {
                var responseObj = JObject.Parse(result.ResultBody);
                // A missing body or content node leads to an exception here, which is caught below
                // and gives null.
                return (responseObj["body"]["content"].ToObject<Content>());
            } catch (Exception exception) {
                logger.Debug("Failed to parse json response");
                logger.Debug(()=> exception.ToString());
            }
            return null;
        }

        /// <summary>
        /// GetSyncpointContentsInternal
        /// 指定syncpointもしくは指定フォルダ内のコンテンツ情報を取得する
        /// 認証のリトライとパーサはGetSyncpointContentsで
        /// </summary>
        private ApiResult GetSyncpointContentsInternal(long syncpoint_id, long parent_content_id) {
            var targetUrl = string.Format(@"https://{0}/", _server);
            var api = string.Format(GET_SYNCPOINT_CONTENTS, syncpoint_id, parent_content_id);
            // No retry or parsing happens here; GetSyncpointContents does both.
            HttpWebRequest w = GetAuthRequest(targetUrl, api);
            return GetAllResponse(w);
        }

        /// <summary>
        /// GetUserSyncpoints
        /// <para>指定ユーザが所属するsyncpointの一覧を取得する</para>
        /// <para>認証エラー時１回だけリトライする</para>
        /// <para>パースも行う</para>
        /// </summary>
        public Syncpoint[] GetUserSyncpoints() {
            // Uses the user name stored by SetConnectionInfo.
            return GetUserSyncpoints(_user);
        }

        /// <summary>
        /// GetUserSyncpoints
        /// <para>指定ユーザが所属するsyncpointの一覧を取得する</para>
        /// <para>認証エラー時１回だけリトライする</para>
        /// <para>パースも行う</para>
        /// </summary>
        public Syncpoint[] GetUserSyncpoints(string userName) {
            var result = GetUserSyncpointsInternal(userName);

            if (result == null) {
                logger.Debug("Critical error @ GetUserSyncpoints (calling GetUserSyncpointsInternal)");
                return null;
            }
            if (result.ApiStatusCode == HttpStatusCode.Unauthorized) {
                // Unlike GetSyncpointContents, a 401 here goes straight to a new login instead of
                // first testing the current session.
                if (CreateUserSession(_password) == false) {
                    logger.Debug("failed to CreateUserSession");
                    return null;
                }
                result = GetUserSyncpointsInternal(userName);

                if (result == null) {
                    logger.Debug("Critical error @ GetUserSyncpoints (calling GetUserSyncpointsInternal)");
                    return null;
                }
            }
            if (result.ApiStatusCode != HttpStatusCode.OK
                || result.WebStatusCode != WebExceptionStatus.Success) {
                // GetUserSyncpointsInternal case : network errors
                logger.Debug("Network error@GetUserSyncpoints");
                logger.Debug("result.ApiStatusCode : " + result.ApiStatusCode);
                logger.Debug("result.WebStatusCode : " + result.WebStatusCode);
                return null;
            }
            // This parse is not guarded. Malformed JSON or a missing body.syncpoints path throws
            // to the caller instead of returning null.
            var responseObj = JObject.Parse(result.ResultBody);
            return (responseObj["body"]["syncpoints"].ToObject<Syncpoint[]>());
        }

        /// <summary>
        /// GetUserSyncpointsInternal
        /// <para>指定ユーザが所属するsyncpointの一覧を取得する</para>
        /// </summary>
        private ApiResult GetUserSyncpointsInternal(string userName) {
            var targetUrl = string.Format(@"https://{0}/", _server);
            var api = string.Format(GET_USER_SYNCPOINTS, userName);
            var w = GetAuthRequest(targetUrl, api);
            return GetAllResponse(w);
        }

        #endregion inplementation of API

        #region Utility

        /// <summary>
        /// Turns a JSON request into an ApiResult. An HTTP error status arrives as a WebException
        /// with ProtocolError, and its reply is read so the caller sees the real status, such as
        /// 401, which the retry logic depends on. Other unexpected exceptions give null.
        /// </summary>
        private ApiResult GetAllResponse(HttpWebRequest request) {
            try {
                return ReadResponse(request, Encoding.UTF8);
            } catch (WebException wex) {
                logger.Debug("WebException caused @ GetAllResponse");
                logger.Debug(() => string.Join(", ", request.Headers.AllKeys));
                logger.Debug(() => wex.ToString());

                if (wex.Status == WebExceptionStatus.ProtocolError) {
                    logger.Debug("Protocol error");
                    try {
                        return ReadResponseStream((HttpWebResponse)wex.Response, Encoding.UTF8);
                    } catch (Exception exception) {
                        logger.Debug("Protocol error@Exception");
                        logger.Debug(() => exception.ToString());
                        return null;
                    }
                }
                // With no reply, the status code is set to OK and the failure is carried only in
                // WebStatusCode, such as Timeout or NameResolutionFailure. So callers must test
                // both fields.
                var wexStatus = wex.Status;
                if (wex.Response == null) {
                    logger.Debug("wex.Response is null");
                    return new ApiResult {
                        ApiStatusCode = HttpStatusCode.OK,
                        WebStatusCode = wexStatus
                    };
                }
                // A non-protocol failure that still has a reply is read like a normal one, and its
                // WebStatusCode is reported as Success.
                var result = ReadResponseStream((HttpWebResponse)wex.Response, Encoding.UTF8);
                logger.Debug(result.ResultBody);
                return result;
            } catch (Exception exception) {
                logger.Debug("Exception caused @ GetAllResponse");
                logger.Debug(() => exception.ToString());
                return null;
            }
        }

        private static ApiResult ReadResponse(HttpWebRequest req, Encoding encoding) {
            // Disposing the response after the body is read releases the connection. The returned
            // ApiResult holds only the copied text.
            using (var response = (HttpWebResponse)req.GetResponse()) {
                return ReadResponseStream(response, encoding);

            }
        }

        /// <summary>
        /// ReadResponseStream
        /// 
        /// </summary>
        private static ApiResult ReadResponseStream(HttpWebResponse response, Encoding encoding) {
            // WebStatusCode is set to Success here whatever the HTTP status, so the HTTP outcome
            // is carried only in ApiStatusCode.
            using (var stream = response.GetResponseStream()) {
                using (var sr = new StreamReader(stream, encoding)) {
                    var str = sr.ReadToEnd();
                    return new ApiResult {
                        ResultBody = str,
                        ApiStatusCode = response.StatusCode,
                        WebStatusCode = WebExceptionStatus.Success
                    };
                }
            }
        }

        /// <summary>
        /// GetAllResponseRaw
        /// Webサイトの内容をテキスト形式で取得する
        /// </summary>
        private string GetAllResponseRaw(HttpWebRequest request) {
            // Webリクエスト実施
            using (var response = request.GetResponse()) {
                // Exceptions, including a WebException for an HTTP error status, are not caught
                // here and reach the caller. Null is returned only when there is no response
                // stream.
                using (var stream = response.GetResponseStream()) {
                    if (stream == null) return null;
                    using (var sr = new StreamReader(stream)) {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        #region ログインスクリーン用レスポンス

        /// <summary>
        /// Copies the whole stream into memory in 256-byte reads; for example, 600 bytes arrive as
        /// 256, 256 and 88 before a read returns 0. The position is reset to 0 so the caller reads
        /// from the start, and the source stream is closed here.
        /// </summary>
        private static Stream CopyAndClose(Stream inputStream) {
            const int readSize = 256;
            var buffer = new byte[256];
            var ms = new MemoryStream();

            var count = inputStream.Read(buffer, 0, readSize);
            while (count > 0) {
                ms.Write(buffer, 0, count);
                count = inputStream.Read(buffer, 0, readSize);
            }
            ms.Position = 0;
            inputStream.Close();
            return ms;
        }

        /// <summary>
        /// 取得要求及びファイルレスポンス取得
        /// サムネイル等ファイル取得要求
        /// </summary>
        /// <param name="request">HttpWebRequest</param>
        /// <returns>リクエストで情報を取得できなかった場合、{null}を返す</returns>
        private byte[] GetAllBinaryResponse(HttpWebRequest request) {
            try {
                // Webリクエスト実施
                using (var response = request.GetResponse()) {
                    using (var st = response.GetResponseStream()) {
                        if (st == null) return null;
                        var ms = CopyAndClose(st);
                        // The memory stream's length sizes the array, and one Read fills it, since
                        // a MemoryStream returns all the remaining bytes up to the count
                        // requested.
                        var binaryImg = new byte[ms.Length];
                        ms.Read(binaryImg, 0, binaryImg.Length);
                        return binaryImg;
                    }
                }
            } catch (WebException we) {
                logger.Debug("WebException caused @ GetAllBinaryResponse");
                logger.Debug(() => we.ToString());
                // With no reply, null is returned. With a reply, the error body is parsed as JSON,
                // the result discarded and null returned. A body that is not JSON makes the parse
                // throw out of this method, because the next catch clause does not cover code
                // inside this one.
                var resp = we.Response;
                if (resp == null) return null;

                using (var o = resp.GetResponseStream()) {
                    if (o == null) return null;
                    using (var se = new StreamReader(o)) {
                        JObject.Parse(se.ReadToEnd());
                        return null;
                    }
                }
            } catch (Exception exception) {
                // Any other failure is logged and gives null.
                logger.Debug("Exception caused @ GetAllBinaryResponse");
                logger.Debug(() => exception.ToString());
                return null;
            }
        }

        #endregion ログインスクリーン用レスポンス

        #endregion Utility
    }
}
