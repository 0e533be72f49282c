using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// A browser-like client of the started portal: one cookie jar (the session), form posts,
    /// redirects followed.
    /// </summary>
    public class Portal
    {
        public const string AdminEmail = "admin@parking.local";
        public const string AdminPassword = "Admin@123";
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("PORTAL_URL") ?? "http://127.0.0.1:8080/";

        readonly HttpClient client;

        public Portal()
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
            {
                BaseAddress = new Uri(BaseUrl),
                Timeout = TimeSpan.FromSeconds(120)
            };
        }

        /// <summary>The path the last response came from, after redirects.</summary>
        public string LastPath { get; private set; }
        public HttpStatusCode LastStatus { get; private set; }

        public async Task<string> Get(string path)
        {
            return await Read(await client.GetAsync(path));
        }

        public async Task<string> Post(string path, params (string, string)[] fields)
        {
            var form = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));
            return await Read(await client.PostAsync(path, form));
        }

        /// <summary>The anti-forgery token in the page's forms.</summary>
        public static string Token(string html)
        {
            return Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>Posts as the page's script does: with the anti-forgery token the page carries.</summary>
        public async Task<string> PostFrom(string page, string path, params (string, string)[] fields)
        {
            var token = Token(await Get(page));
            Assert.NotEmpty(token);
            return await Post(path, fields.Append(("__RequestVerificationToken", token)).ToArray());
        }

        /// <summary>Clicks the page's button whose form posts to the path (a delete or de-allocation), token included.</summary>
        public async Task<string> Submit(string html, string path)
        {
            var form = Regex.Matches(html, "<form action=\"([^\"]*)\" method=\"post\"[^>]*><input name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"")
                .FirstOrDefault(m => WebUtility.HtmlDecode(m.Groups[1].Value) == "/" + path);
            Assert.True(form != null, "No form posts to " + path);
            return await Post(path, ("__RequestVerificationToken", form.Groups[2].Value));
        }

        /// <summary>A GET of the path (as a link), then a post to it without the page's token.</summary>
        public async Task WithoutToken(string path, params (string, string)[] fields)
        {
            await Get(fields.Length == 0 ? path : path + "?" + string.Join("&", fields.Select(f => f.Item1 + "=" + Uri.EscapeDataString(f.Item2))));
            await Post(path, fields);
        }

        async Task<string> Read(HttpResponseMessage response)
        {
            LastStatus = response.StatusCode;
            LastPath = response.RequestMessage.RequestUri.AbsolutePath;
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> LogIn(string email, string password)
        {
            return await Post("UserLogin/LogIn", ("Email", email), ("Password", password));
        }

        public static async Task<Portal> Admin()
        {
            var portal = new Portal();
            await portal.LogIn(AdminEmail, AdminPassword);
            return portal;
        }

        /// <summary>A name no earlier run has used, so that tests can run against a kept database.</summary>
        public static string Unique(string prefix)
        {
            return prefix + DateTime.UtcNow.ToString("MMddHHmmssfff") + Random.Shared.Next(100, 999);
        }

        public static string Text(string html)
        {
            return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " "));
        }

        /// <summary>The repository's root: REPO_ROOT, or the folder above the tests that holds db/schema.sql.</summary>
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var env = Environment.GetEnvironmentVariable("REPO_ROOT");
            if (!string.IsNullOrEmpty(env)) return env;
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "db", "schema.sql"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>All the mail the SMTP server has logged (.run/smtp.log).</summary>
        public static string MailLog()
        {
            return File.ReadAllText(Path.Combine(Root, ".run", "smtp.log"));
        }

        /// <summary>The whole of the last welcome mail (sent on allocation to sites) to the address.</summary>
        public static string WelcomeMail(string email)
        {
            var mails = Regex.Matches(MailLog(), @"Hello Mr/Miss\..*Your Login Id  is: " + Regex.Escape(email) + @"<br /><br />Your Password is: ([A-Z]{8}) .*");
            Assert.NotEmpty(mails);
            return mails[^1].Value;
        }

        /// <summary>The password in the last welcome mail to the address.</summary>
        public static string MailedPassword(string email)
        {
            return Regex.Match(WelcomeMail(email), "Your Password is: ([A-Z]{8})").Groups[1].Value;
        }
    }
}
