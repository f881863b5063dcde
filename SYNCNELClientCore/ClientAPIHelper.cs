using System;
using System.Text;
using System.Security.Cryptography;

namespace SYNCNELClientCore {
    /// <summary>
    /// コンテンツ・ローカルファイル一覧取得APIのクライアント部分処理を提供します。
    /// </summary>
    internal class ClientAPIHelper {
        /// <summary>
        /// 指定文字列に接続トークンを鍵としてHMAC-SHA1演算を行います。
        /// </summary>
        /// <param name="timestamp">指定文字列</param>
        /// <param name="secretToken">接続トークン</param>
        /// <returns>供開始トークン</returns>
        public static string GenerateChallengeToken(string timestamp, string secretToken) {
            // The HMAC message: UTF-8 bytes of the timestamp string.
            byte[] message = Encoding.UTF8.GetBytes(timestamp);
            byte[] key = Encoding.UTF8.GetBytes(secretToken);
            // HMACSHA1 accepts keys of any length; the key is the UTF-8 bytes of the secret, so
            // both sides must agree on that encoding.
            byte[] result;
            using (HMACSHA1 hmac = new HMACSHA1(key)) {
                result = hmac.ComputeHash(message);
            }
            // Lowercase hex with no separators: 20 digest bytes become 40 characters, e.g. "0A-1B"
            // becomes "0a1b".
            return BitConverter.ToString(result).ToLower().Replace("-", "");
        }

        /// <summary>
        /// 個人トークンを生成します。
        /// </summary>
        /// <param name="accessToken">アクセストークン</param>
        /// <param name="secretToken">接続トークン</param>
        /// <returns>個人トークン</returns>
        public static string GenerateAuthToken(string accessToken, string secretToken) {
            // Seconds since the epoch in UTC; the server presumably compares it with its clock, so
            // local clock skew affects acceptance.
            string timestamp = ToUNIXTime(DateTime.Now).ToString();
            string challengeToken = GenerateChallengeToken(timestamp, secretToken);
            // Token is "timestamp&accessToken&hmac" in Base64; the timestamp is sent in clear so
            // the server can recompute the HMAC.
            return ToBase64(timestamp + "&" + accessToken + "&" + challengeToken);
        }

        /// <summary>
        /// UNIX時刻表記に変換します。1秒未満は切り捨てます。
        /// </summary>
        /// <param name="targetTime">変換するDateTime型の時刻</param>
        /// <returns>UNIX時刻表記</returns>
        public static long ToUNIXTime(DateTime targetTime) {
            // Casting truncates toward zero, dropping sub-second parts: 1.9 s after the epoch
            // gives 1.
            return (long)(targetTime.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
        }

        /// <summary>
        /// UNIX時刻表記をDateTime型の時刻にに変換します。
        /// </summary>
        /// <param name="unixTime">UNIX時刻表記</param>
        /// <returns>変換後のDateTime型の時刻</returns>
        private static DateTime FromUNIXTime(long unixTime) {
            return UNIX_EPOCH.AddSeconds(unixTime);
        }

        /// <summary>
        /// Kind is Unspecified; subtracting a UTC time from it compares raw ticks, so the epoch is
        /// treated as UTC midnight 1970-01-01.
        /// </summary>
        private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// RFC 3986でエスケープが必要な文字
        /// </summary>
        private static readonly string[] UriRfc3986CharsToEscape = { "!", "*", "'", "(", ")" };

        // 文字列をBase64エンコードする
        // 引数　rawText：生の文字列
        // 戻り値　エンコードした文字列
        private static string ToBase64(string rawText) {
            // ASCII is enough because the input is digits, '&', and the tokens; any non-ASCII
            // character would become '?'.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(rawText));
        }

        public static string EscapeUriDataStringRfc3986(string value) {
            // Uri.EscapeDataString may leave these five characters unescaped depending on
            // framework settings, so they are escaped here.
            var escaped = new StringBuilder(Uri.EscapeDataString(value));

            // Upgrade the escaping to RFC 3986, if necessary.
            for (var i = 0; i < UriRfc3986CharsToEscape.Length; i++) {
                // Each character becomes percent plus two hex digits, e.g. "(" becomes "%28";
                // percent signs already produced are not touched.
                escaped.Replace(UriRfc3986CharsToEscape[i], Uri.HexEscape(UriRfc3986CharsToEscape[i][0]));
            }

            // Return the fully-RFC3986-escaped string.
            return escaped.ToString();
        }
    }
}
