using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Win32;
using MumiMusic;
using Stubs;
using Xunit;

namespace Tests
{
    public class CommonClassTests
    {
        private static readonly XiamiSite Site = Start();

        private static XiamiSite Start()
        {
            var site = new XiamiSite(new Dictionary<string, string> { { "测试", "secret" } });
            WebRequest.RegisterPrefix("https://login.xiami.com/", site);
            return site;
        }

        private static CookieContainer LogIn(string password)
        {
            return CommonClass.GetCooKie(Site.Address + "member/login",
                "account=" + Uri.EscapeDataString("测试") + "&password=" + password);
        }

        [Fact]
        public void GetHtmlContentReturnsThePageOrNull()
        {
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal("<form method=\"post\">登录</form>", CommonClass.GetHtmlContent(Site.Address + "member/login"));
            }
            Assert.Null(CommonClass.GetHtmlContent(Site.Address + "missing"));
        }

        [Fact]
        public void GetCooKieKeepsTheMemberCookieOnlyForTheRightPassword()
        {
            var site = new Uri(Site.Address);
            Assert.Null(LogIn("wrong").GetCookies(site)["member"]);
            for (int i = 0; i < 3; i++)
            {
                Assert.NotNull(LogIn("secret").GetCookies(site)["member"]);
            }
        }

        [Fact]
        public void GetHtmlSendsTheLoginCookies()
        {
            Assert.Equal("欢迎 测试", CommonClass.GetHtml(Site.Address + "member/home", LogIn("secret")));
            Assert.Equal("未登录", CommonClass.GetHtml(Site.Address + "member/home", new CookieContainer()));
            Assert.Equal("", CommonClass.GetHtml("http://127.0.0.1:1/", new CookieContainer()));
        }

        [Fact]
        public void GetCookieContainerReturnsAFreshSessionCookie()
        {
            string[] first = CommonClass.GetCookieContainer();
            string[] second = CommonClass.GetCookieContainer();
            Assert.Single(first);
            Assert.StartsWith("session=", first[0]);
            Assert.NotEqual(first[0], second[0]);
        }

        [Fact]
        public void GetDefaultWebBrowserFilePathReadsTheHttpOpenCommand()
        {
            Assert.Null(Registry.ClassesRoot.OpenSubKey("http"));
            Assert.Equal("iexplore.exe", CommonClass.GetDefaultWebBrowserFilePath());
            try
            {
                using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(@"http\shell\open\command"))
                {
                    command.SetValue("", "\"/usr/bin/firefox\" -osint -url \"%1\"");
                }
                Assert.Equal("/usr/bin/firefox", CommonClass.GetDefaultWebBrowserFilePath());
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree("http");
            }
        }
    }
}
