using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.FileManager.Tests.Site
{
    /// <summary>
    /// Drives the site as a browser does: keeps the sign-in cookie, and posts a page's form back
    /// with its hidden fields, the fields that the page's scripts would fill, and the event target.
    /// </summary>
    public sealed class Browser
    {
        private readonly Site site;
        private readonly HttpClient client;

        public Browser(Site site)
        {
            this.site = site;
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            client.Timeout = TimeSpan.FromMinutes(2);
        }

        public string Html { get; private set; }

        public Uri Url { get; private set; }

        public HttpStatusCode Status { get; private set; }

        public Browser Get(string path)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:" + site.Port + path));
        }

        /// <summary>
        /// Posts the form with the event target and argument; pairs are field names, or their
        /// endings, each followed by its value. A value of type byte[] is sent as a file.
        /// </summary>
        public Browser Post(string eventTarget, string eventArgument, params object[] pairs)
        {
            Dictionary<string, string> fields = Fields();
            fields["__EVENTTARGET"] = eventTarget ?? string.Empty;
            fields["__EVENTARGUMENT"] = eventArgument ?? string.Empty;
            MultipartFormDataContent content = new MultipartFormDataContent();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                string name = Name((string)pairs[i]);
                if (pairs[i + 1] is byte[])
                {
                    fields.Remove(name);
                    content.Add(new ByteArrayContent((byte[])pairs[i + 1]), name, (string)pairs[i + 2]);
                    i++;
                }
                else
                    fields[name] = (string)pairs[i + 1];
            }
            foreach (KeyValuePair<string, string> field in fields)
                content.Add(new StringContent(field.Value), field.Key);
            return Send(new HttpRequestMessage(HttpMethod.Post, Url) { Content = content });
        }

        /// <summary>The full name of the page's input whose name is or ends with the given text.</summary>
        public string Name(string ending)
        {
            List<string> names = Inputs().Select(i => i[0]).Where(n => n == ending || n.EndsWith("$" + ending)).Distinct().ToList();
            return names.Count == 1 ? names[0] : ending;
        }

        /// <summary>The event target of the link or button whose text the regex matches.</summary>
        public string Target(string textPattern)
        {
            Match match = Regex.Match(Html, @"__doPostBack\(&#39;([^&]+)&#39;,&#39;&#39;\)""[^>]*>(<[^>]+>)*\s*" + textPattern);
            if (!match.Success)
                match = Regex.Match(Html, @"__doPostBack\('([^']+)',''\)""[^>]*>(<[^>]+>)*\s*" + textPattern);
            Assert.True(match.Success, "no link " + textPattern);
            return match.Groups[1].Value;
        }

        private Dictionary<string, string> Fields()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string[] input in Inputs())
                if (input[1] != "submit" && input[1] != "file" && input[1] != "button")
                    fields[input[0]] = input[2];
            return fields;
        }

        private IEnumerable<string[]> Inputs()
        {
            foreach (Match tag in Regex.Matches(Html, @"<input\b[^>]*>", RegexOptions.IgnoreCase))
            {
                string name = Attribute(tag.Value, "name");
                if (name != null)
                    yield return new[] { name, (Attribute(tag.Value, "type") ?? "text").ToLowerInvariant(), Attribute(tag.Value, "value") ?? string.Empty };
            }
        }

        private static string Attribute(string tag, string name)
        {
            Match match = Regex.Match(tag, @"\s" + name + @"=""([^""]*)""", RegexOptions.IgnoreCase);
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        private Browser Send(HttpRequestMessage request)
        {
            HttpResponseMessage response = client.SendAsync(request).Result;
            Status = response.StatusCode;
            Url = response.RequestMessage.RequestUri;
            Html = response.Content.ReadAsStringAsync().Result;
            return this;
        }
    }
}
