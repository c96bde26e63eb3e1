using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// HTTP reads of text and bytes (GET, or POST when post data is given), file upload and e-mail.
    /// Failures give null (or a result of 0 or below), never an exception. Timeouts are in
    /// milliseconds; 0 keeps the default of 100 seconds.
    /// </summary>
    public static class DSWeb
    {
        /// <summary>
        /// Mail server used by EmailSendOut; with none set, no e-mail is sent.
        /// </summary>
        public static string SmtpHost = null;
        public static int SmtpPort = 25;

        private static readonly Dictionary<IWebProxy, HttpClient> clients = new Dictionary<IWebProxy, HttpClient>();
        private static HttpClient defaultClient;

        private static HttpClient GetClient(IWebProxy proxy)
        {
            lock (clients)
            {
                if (proxy == null)
                {
                    if (defaultClient == null) defaultClient = new HttpClient() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                    return defaultClient;
                }
                HttpClient c;
                if (!clients.TryGetValue(proxy, out c))
                {
                    c = new HttpClient(new HttpClientHandler() { Proxy = proxy, UseProxy = true }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                    clients[proxy] = c;
                }
                return c;
            }
        }

        private static TimeSpan GetTimeout(int timeout)
        {
            return timeout > 0 ? TimeSpan.FromMilliseconds(timeout) : TimeSpan.FromSeconds(100);
        }

        /// <summary>
        /// A string is sent as it is (already "k=v&amp;..." encoded); a table is sent as a form.
        /// </summary>
        private static HttpContent GetPostContent(object postData)
        {
            if (postData == null) return null;
            if (postData is IDSHashtable)
            {
                IDSHashtable ht = (IDSHashtable)postData;
                var pairs = new List<KeyValuePair<string, string>>();
                var keys = ht.GetKeyList();
                for (int i = 0; i < keys.Count; i++)
                {
                    pairs.Add(new KeyValuePair<string, string>(keys[i] + "", DSConvert.GetString(ht[keys[i]]) ?? ""));
                }
                return new FormUrlEncodedContent(pairs);
            }
            return new StringContent(postData.ToString(), Encoding.UTF8, "application/x-www-form-urlencoded");
        }

        private static HttpRequestMessage GetRequest(string url, object postData)
        {
            HttpContent content = GetPostContent(postData);
            if (content == null) return new HttpRequestMessage(HttpMethod.Get, url);
            return new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
        }

        #region Read

        /// <summary>
        /// GET of url as text, waiting for the answer; null on any failure or a non-success status.
        /// </summary>
        public static string ReadURL(string url, IWebProxy proxy, int timeout)
        {
            if (DSConvert.IsEmpty(url)) return null;
            try
            {
                using (var cts = new System.Threading.CancellationTokenSource(GetTimeout(timeout)))
                using (var request = GetRequest(url, null))
                using (var response = GetClient(proxy).Send(request, cts.Token))
                {
                    if (!response.IsSuccessStatusCode) return null;
                    using (var s = response.Content.ReadAsStream(cts.Token))
                    using (var sr = new StreamReader(s, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static async Task<string> ReadURLAsync(string url, object postData, IWebProxy proxy, int timeout)
        {
            byte[] d = await ReadURLDataAsync(url, proxy, postData, timeout);
            if (d == null) return null;
            return Encoding.UTF8.GetString(d);
        }

        public static async Task<byte[]> ReadURLDataAsync(string url)
        {
            return await ReadURLDataAsync(url, null, null, 0);
        }

        /// <summary>
        /// GET (or POST of postData) of url as bytes; null on any failure or a non-success status.
        /// </summary>
        public static async Task<byte[]> ReadURLDataAsync(string url, IWebProxy proxy, object postData, int timeout)
        {
            if (DSConvert.IsEmpty(url)) return null;
            try
            {
                using (var cts = new System.Threading.CancellationTokenSource(GetTimeout(timeout)))
                using (var request = GetRequest(url, postData))
                using (var response = await GetClient(proxy).SendAsync(request, cts.Token).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode) return null;
                    return await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The bytes of url in a memory stream, or null.
        /// </summary>
        public static async Task<Stream> ReadURLStreamAsync(string url)
        {
            byte[] d = await ReadURLDataAsync(url);
            if (d == null) return null;
            return new MemoryStream(d);
        }

        #endregion

        #region Upload

        /// <summary>
        /// POSTs the parameters and the file as multipart form data (the file under fieldName with
        /// the given content type) and gives the reply text, or null.
        /// </summary>
        public static async Task<string> UploadFileAsync(string url, IDSHashtable parameters, IDSStorageFile file, string fieldName, string contentType)
        {
            if (DSConvert.IsEmpty(url) || file == null) return null;
            try
            {
                byte[] data;
                using (Stream fs = await file.OpenFile(FileAccess.Read))
                {
                    if (fs == null) return null;
                    var ms = new MemoryStream();
                    await fs.CopyToAsync(ms);
                    data = ms.ToArray();
                }
                using (var form = new MultipartFormDataContent())
                {
                    if (parameters != null)
                    {
                        var keys = parameters.GetKeyList();
                        for (int i = 0; i < keys.Count; i++)
                        {
                            form.Add(new StringContent(DSConvert.GetString(parameters[keys[i]]) ?? ""), keys[i] + "");
                        }
                    }
                    var fc = new ByteArrayContent(data);
                    fc.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
                    form.Add(fc, fieldName, file.Name ?? fieldName);
                    using (var response = await GetClient(null).PostAsync(url, form).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode) return null;
                        return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region E-mail

        /// <summary>
        /// Sends an e-mail through SmtpHost. Gives 1 when sent; 0 with the reason in message when
        /// no mail server is set or sending fails.
        /// </summary>
        public static int EmailSendOut(string from, string to, string bcc, string subject, string body, IDSStorageFile attachmentFile, string additional_headers, bool isHtml, out string message)
        {
            message = "";
            if (DSConvert.IsEmpty(SmtpHost))
            {
                message = "No mail server is set";
                return 0;
            }
            try
            {
                using (var mail = new System.Net.Mail.MailMessage(from, to, subject ?? "", body ?? ""))
                {
                    mail.IsBodyHtml = isHtml;
                    if (!DSConvert.IsEmpty(bcc)) mail.Bcc.Add(bcc);
                    if (!DSConvert.IsEmpty(additional_headers))
                    {
                        // One "Name: value" header a line.
                        foreach (string line in additional_headers.Replace("\r", "").Split('\n'))
                        {
                            int idx = line.IndexOf(':');
                            if (idx > 0) mail.Headers.Add(line.Substring(0, idx).Trim(), line.Substring(idx + 1).Trim());
                        }
                    }
                    if (attachmentFile != null)
                    {
                        Stream s = attachmentFile.OpenFile(FileAccess.Read).GetAwaiter().GetResult();
                        if (s != null) mail.Attachments.Add(new System.Net.Mail.Attachment(s, attachmentFile.Name));
                    }
                    using (var smtp = new System.Net.Mail.SmtpClient(SmtpHost, SmtpPort))
                    {
                        smtp.Send(mail);
                    }
                }
                return 1;
            }
            catch (Exception e)
            {
                message = e.Message;
                return 0;
            }
        }

        #endregion
    }
}
