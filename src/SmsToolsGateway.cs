/*
 * Sends one SMS per call as a JSON POST to an HTTP gateway. The constructor loads a Config under
 * the gateway's Name once. SendMessage then reads that Config's sender, client credentials and
 * override recipient on every send. It builds a SmsRequestContent, serializes it with camel-case
 * names and posts it synchronously on the shared HttpClient.
 */
using ACL.Data.Json;
using ACL.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace GarreMex.SMS.SmsTools
{
    public class SmsToolsGateway : SmsProviderGateway
    {
        private readonly Config CurrentConfig;

        public override string Name => "SmsTools";

        /// <summary>
        /// One client per gateway instance, reused for every send rather than created per message.
        /// </summary>
        private readonly HttpClient Client = new();

        public SmsToolsGateway()
        {
            CurrentConfig = EtcHandler<Config>.LoadOrCreate(Name, new Config());
        }

        public override void SendMessage(SmsInfo sms, string callbackUrl)
        {
            // The recipient first passes through Helper.OverridePhoneNumber with the configured
            // OverrideRecipient before it goes into the body.
            SmsRequestContent Content = new(
                Message: sms.Message,
                To: Helper.OverridePhoneNumber(sms.Recipient, CurrentConfig.OverrideRecipient),
                Sender: CurrentConfig.Sender
                );

            // Camel casing turns the record's Message, To and Sender into the JSON keys message,
            // to and sender.
            String JsonContent = JsonConvert.SerializeObject(Content, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

            HttpRequestMessage request = new(HttpMethod.Post, "https://api.smsgatewayapi.com/v1/message/send");
            request.Content = new StringContent(JsonContent, Encoding.UTF8);
            request.Headers.Add("X-Client-Id", CurrentConfig.ClientID);
            request.Headers.Add("X-Client-Secret", CurrentConfig.ClientSecret);
            // StringContent would otherwise label the body text/plain, so the type is replaced
            // with JSON in UTF-8.
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };

            // This blocks until the reply arrives. The body is logged whatever the status code,
            // and an error status then throws HttpRequestException.
            var response = Client.Send(request);
            using (Stream stream = response.Content.ReadAsStream())
            using (StreamReader reader = new(stream))
            {
                string res = reader.ReadToEnd();
                Debug.WriteLine($"{Name} response from sending request: {res}");
            }
            response.EnsureSuccessStatusCode();
        }

        private record struct Config(string ClientID, string ClientSecret, string Sender, string OverrideRecipient);
        private record SmsRequestContent(string Message, string To, string Sender);
    }
}
