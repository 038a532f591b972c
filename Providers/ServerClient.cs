using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using Leap.Timesheet.Common;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// The call the three server providers share: XML over HTTP.
    /// Request: POST {address}/{service}/{method} with the body
    ///   &lt;Call Method="..."&gt;&lt;Arg Name="..."&gt;value or serialized wire object&lt;/Arg&gt;...&lt;/Call&gt;
    /// (an int[] is sent as its numbers separated by spaces; wire objects are serialized by XmlHelper).
    /// Answer: the serialized result (a wire class), &lt;Result&gt;text&lt;/Result&gt; for a plain value, or
    ///   &lt;Refused Reason="Licence|Connection|..."&gt;message&lt;/Refused&gt; when the server refuses the call.
    /// An unreachable server surfaces as WebException; an answer that does not parse as XmlDeserializationException.
    /// </summary>
    internal class ServerClient
    {
        private const int TimeoutMs = 30000;

        private readonly string _service;

        public ServerClient(string service)
        {
            _service = service;
        }

        private static string _errorMessage = string.Empty;

        /// <summary>
        /// The server's message for the last refused call of any service (the object model reads the accounting
        /// provider's ErrorMessage after a licence refusal from either server); empty after a call that was answered.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set { _errorMessage = value; }
        }

        public static XElement Arg(string name, object value)
        {
            object content;
            if (value == null)
                content = string.Empty;
            else if (value is int[])
                content = string.Join(" ", (int[])value);
            else if (value is string || value.GetType().IsPrimitive)
                content = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            else
                content = XElement.Parse((string)typeof(XmlHelper).GetMethod("Serialize").MakeGenericMethod(value.GetType()).Invoke(null, new[] { value }));
            return new XElement("Arg", new XAttribute("Name", name), content);
        }

        /// <summary>
        /// Calls the method and reads the answer as T; a refused call gives default(T) with ErrorMessage set,
        /// or LicenseException / InvalidConnectionIdException for those refusals.
        /// </summary>
        public T Call<T>(string address, string method, params XElement[] args)
        {
            string body = Post(address, method, args);
            XElement root;
            try
            {
                root = XElement.Parse(body);
            }
            catch (XmlException ex)
            {
                throw new XmlDeserializationException("Unable to read the answer to " + method, body, ex);
            }

            if (root.Name == "Refused")
            {
                ErrorMessage = root.Value;
                LogHelper.LogError("The server refused " + method + ": " + root.Value);
                string reason = (string)root.Attribute("Reason");
                if (reason == "Licence")
                    throw new LicenseException();
                if (reason == "Connection")
                    throw new InvalidConnectionIdException();
                return default(T);
            }

            ErrorMessage = string.Empty;
            if (typeof(T) == typeof(bool) || typeof(T) == typeof(int) || typeof(T) == typeof(string))
            {
                if (root.Name != "Result")
                    throw new XmlDeserializationException("Unable to read the answer to " + method, body, null);
                return (T)Convert.ChangeType(root.Value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            return XmlHelper.Deserialize<T>(body);
        }

        private string Post(string address, string method, XElement[] args)
        {
            string url = address.TrimEnd('/') + "/" + _service + "/" + method;
            byte[] bytes = Encoding.UTF8.GetBytes(new XElement("Call", new XAttribute("Method", method), args).ToString());

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Timeout = TimeoutMs;
            request.Proxy = null;
            request.KeepAlive = false;
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
