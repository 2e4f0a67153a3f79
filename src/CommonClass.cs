/*
 * Wraps HttpWebRequest for GET and form-POST calls, and returns page text or cookies; it also
 * reads the browser launch command from the registry and keeps two process-wide static values. A
 * CookieContainer filled by the POST in GetCooKie can be passed to GetHtml, so that later GETs
 * send the cookies the POST received. The helpers fail in different ways: GetHtmlContent returns
 * null, GetHtml returns an empty string, and GetCooKie and GetCookieContainer let exceptions
 * propagate to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace MumiMusic
{
    public static class CommonClass
    {
        /// <summary>
        /// 获取某url的内容
        /// </summary>
        public static string GetHtmlContent(string url)
        {
            // The Uri is built before the try block, so a malformed url throws to the caller
            // instead of returning null.
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(new Uri(url));
            http.Method = "GET";
            http.Timeout = 25000;
            http.Accept = "text/html,application/xhtml+xml,application/xml;*/*";
            http.UserAgent =
                "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; Trident/6.0)";
            try
            {
                HttpWebResponse response = (HttpWebResponse) http.GetResponse();
                // Error statuses already make GetResponse throw and end in the catch, so this
                // check only turns other success codes into null; the body is always decoded as
                // UTF-8, whatever charset the server declares.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    string str = sr.ReadToEnd();
                    sr.Close();
                    response.Close();
                    return str;
                }
                response.Close();
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// 登陆某网址
        /// </summary>
        /// <param name="loginUrl">网址</param>
        /// <param name="postdata">POST的参数</param>
        public static CookieContainer GetCooKie(string loginUrl, string postdata)
        {
            var cookieContainer = new CookieContainer();
            var loginRequest = (HttpWebRequest) WebRequest.Create(loginUrl);
            loginRequest.Method = "POST";
            loginRequest.ContentType = "application/x-www-form-urlencoded";
            byte[] userlogindata = Encoding.UTF8.GetBytes(postdata);
            loginRequest.ContentLength = userlogindata.Length;
            // With redirects off, the login response itself is returned, and any cookies it sets
            // go into cookieContainer because the request is bound to it.
            loginRequest.AllowAutoRedirect = false;
            loginRequest.CookieContainer = cookieContainer;
            loginRequest.KeepAlive = true;
            Stream newStream = loginRequest.GetRequestStream();
            newStream.Write(userlogindata, 0, userlogindata.Length);
            newStream.Close();

            var httpWebResponse = (HttpWebResponse) loginRequest.GetResponse();
            // The method returns the container, not the response's Cookies collection set here, so
            // callers get every cookie stored for the session.
            httpWebResponse.Cookies = loginRequest.CookieContainer.GetCookies(loginRequest.RequestUri);
            httpWebResponse.Close();
            return cookieContainer;
        }


        /// <summary>
        /// 使用Cookies获取某url的内容
        /// </summary>
        /// <param name="getUrl">Uri</param>
        /// <param name="cookieContainer">Cookies容器</param>
        public static string GetHtml(string getUrl, CookieContainer cookieContainer)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                request = (HttpWebRequest) WebRequest.Create(getUrl);
                request.CookieContainer = cookieContainer;
                // The Referer is the requested URL itself, and cookies come from whatever
                // container the caller passes, such as the one from GetCooKie.
                request.Referer = getUrl;
                request.Accept = "text/html,application/xhtml+xml,application/xml;*/*";
                request.UserAgent =
                    "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; Trident/6.0)";
                request.Method = "GET";
                response = (HttpWebResponse) request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();
                if (myResponseStream != null)
                {
                    var myStreamReader = new StreamReader(myResponseStream, Encoding.UTF8);
                    string retString = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                    myResponseStream.Close();
                    request.Abort();
                    response.Close();
                    return retString;
                }
                // A null stream, any exception, or a truly empty body all give an empty string, so
                // callers cannot tell these cases apart.
                return "";
            }
            catch (Exception)
            {
                if (request != null)
                    request.Abort();
                if (response != null)
                    response.Close();
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取cookie
        /// </summary>
        public static string[] GetCookieContainer()
        {
            // The fresh container collects the cookies set along the redirect chain that
            // MyHttpInit allows; the header "a=1; b=2" splits into "a=1" and " b=2", so every
            // entry after the first keeps a leading space.
            var request = (HttpWebRequest) WebRequest.Create(new Uri("https://login.xiami.com/member/login"));
            MyHttpInit(request);
            request.CookieContainer = new CookieContainer();

            request.GetResponse().Close();
            string cookie = request.CookieContainer.GetCookieHeader(request.RequestUri);
            return cookie.Split(';');
        }

        /// <summary>
        /// Sets up a GET with a 5-second timeout, followed redirects and a fixed Referer; the
        /// caller sets any CookieContainer afterwards.
        /// </summary>
        public static void MyHttpInit(HttpWebRequest myHttpWebRequest)
        {
            myHttpWebRequest.Method = "GET";
            myHttpWebRequest.Timeout = 5000;
            myHttpWebRequest.AllowAutoRedirect = true;
            myHttpWebRequest.Accept = "text/html,application/xhtml+xml,application/xml;*/*";
            myHttpWebRequest.Referer = "http://www.xiami.com";
            myHttpWebRequest.UserAgent =
                "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; Trident/6.0)";
            myHttpWebRequest.Headers.Add(HttpRequestHeader.KeepAlive, "TRUE");
        }

        public static string GetDefaultWebBrowserFilePath()
        {
            // Reads the default value of the http open command under HKEY_CLASSES_ROOT, and falls
            // back to "iexplore.exe" when the key is absent.
            var commandKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command\");
            if (commandKey == null)
            {
                return "iexplore.exe";
            }
            else
            {
                string command = commandKey.GetValue("").ToString();
                commandKey.Close();
                // The value must begin with a quoted path: for "\"C:\B\b.exe\" \"%1\"" the closing
                // quote is at index 11, so Substring(1, 10) gives C:\B\b.exe.
                return command.Substring(1, command.IndexOf("\"", 1, StringComparison.Ordinal) - 1);
            }
        }
    }


    /// <summary>
    /// Holds static values with no locking; a value set here is seen by every later reader until
    /// someone overwrites it.
    /// </summary>
    public static class CommonData
    {
        private static string _fileName;
        private static SongResult _currentDownResult;


        /// <summary>
        /// 文件名
        /// </summary>
        public static string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Keeps the SongResult currently being downloaded, in the same static way as FileName.
        /// </summary>
        public static SongResult CurrentDownResult
        {
            get { return _currentDownResult; }
            set { _currentDownResult = value; }
        }
    }
}
