using System;
using System.Collections.Generic;
using System.Net;
using MumiMusic;
using Stubs;

namespace Example
{
    /// <summary>
    /// Runs each job once against the stand-in site, logging in with the account and password given.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var site = new XiamiSite(new Dictionary<string, string> { { "demo", "secret" } }))
            {
                WebRequest.RegisterPrefix("https://login.xiami.com/", site);
                string home = site.Address + "member/home";
                Console.WriteLine("GetHtmlContent: " + CommonClass.GetHtmlContent(home));
                CookieContainer cookies = CommonClass.GetCooKie(site.Address + "member/login",
                    "account=" + Uri.EscapeDataString(args[0]) + "&password=" + Uri.EscapeDataString(args[1]));
                Console.WriteLine("GetCooKie: " + cookies.GetCookieHeader(new Uri(site.Address)));
                Console.WriteLine("GetHtml: " + CommonClass.GetHtml(home, cookies));
                Console.WriteLine("GetCookieContainer: " + string.Join(",", CommonClass.GetCookieContainer()));
                Console.WriteLine("GetDefaultWebBrowserFilePath: " + CommonClass.GetDefaultWebBrowserFilePath());
                CommonData.FileName = "song.mp3";
                CommonData.CurrentDownResult = new SongResult();
                Console.WriteLine("CommonData: " + CommonData.FileName + ", " + CommonData.CurrentDownResult);
            }
        }
    }
}
