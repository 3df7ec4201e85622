/*
 * Sends an SMS through an HTTP gateway. The Config record supplies the credentials, sender and
 * override recipient. SendMessage serializes the message, the recipient after override handling
 * and the sender as camel-case JSON. It posts that JSON with the client id and secret as headers
 * and blocks until the reply arrives.
 */
using System.IO;
using System.Net.Http;
using ACL.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GarreMex.SMS.SmsTools;

public record Config(string ClientID, string ClientSecret, string Sender, string OverrideRecipient, bool IsActive)
    : IGatewayConfig
{
    /// <summary>
    /// Leaves all four strings null and IsActive false.
    /// </summary>
    public Config() : this(null, null, null, null, default)
    {
    }
}

public class SmsToolsGateway : SmsProviderGateway<Config>
{
    public override string EnvironmentVariableName => "SMS_TOOLS_CONFIG";

    /// <summary>
    /// A single client per gateway instance is reused for every send.
    /// </summary>
    private readonly HttpClient Client = new HttpClient();

    public override string Name => "SmsTools";

    public override void SendMessage(SmsInfo sms, string callbackUrl)
    {
        // The camel-case resolver turns the record's Message, To and Sender into the keys message,
        // to and sender.
        var settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        var content = JsonConvert.SerializeObject(new SmsRequestContent
        (
            sms.Message,
            Helper.OverridePhoneNumber(sms.Recipient, this.CurrentConfig.OverrideRecipient),
            this.CurrentConfig.Sender
        ), settings);

        var request = new HttpRequestMessage(HttpMethod.Post, "https://api.smsgatewayapi.com/v1/message/send");
        request.Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json");
        request.Headers.Add("X-Client-Id", this.CurrentConfig.ClientID);
        request.Headers.Add("X-Client-Secret", this.CurrentConfig.ClientSecret);

        // The send is synchronous; an error status throws HttpRequestException.
        using var responseStream = Client.Send(request).EnsureSuccessStatusCode().Content.ReadAsStream();
        using var reader = new StreamReader(responseStream);
        // The response body is read fully and discarded, so only the status check affects the
        // outcome.
        _ = reader.ReadToEnd();
    }

    private record SmsRequestContent(string Message, string To, string Sender);
}
