// Run under stubs/smsgatewayapi.py, which receives the messages and sets SMS_OUTBOX.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using ACL.Net;
using GarreMex.SMS.SmsTools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarreMex.SMS.SmsTools.Tests;

/// <summary>
/// Drives SmsToolsGateway against a local receiver: each send writes the config into an environment
/// variable, clears the outbox file, sends, and parses the outbox's last JSON line to check the
/// recorded fields.
/// </summary>
public class SmsToolsGatewayTests
{
    private static JObject Send(string overrideRecipient, string recipient, string message, string clientId = "id")
    {
        // Set before the gateway is constructed, since the SmsProviderGateway constructor reads
        // its config from the environment only once, at construction.
        Environment.SetEnvironmentVariable("SMS_TOOLS_CONFIG", new JObject
        {
            ["ClientID"] = clientId, ["ClientSecret"] = "secret", ["Sender"] = "GarreMex",
            ["OverrideRecipient"] = overrideRecipient, ["IsActive"] = true
        }.ToString());
        var outbox = Environment.GetEnvironmentVariable("SMS_OUTBOX");
        // Deleting the outbox first means its last line can only come from this send.
        File.Delete(outbox);
        new SmsToolsGateway().SendMessage(new SmsInfo { Recipient = recipient, Message = message }, null);
        return JObject.Parse(File.ReadLines(outbox).Last());
    }

    [Fact]
    public void SendsTheMessageToTheProviderAndThrowsWhenRejected()
    {
        var sent = Send(null, "+5215512345678", "¡Hola, señor! ¿Cómo está?");
        Assert.Equal("id", (string)sent["clientId"]);
        Assert.Equal("+5215512345678", (string)sent["to"]);
        Assert.Equal("GarreMex", (string)sent["sender"]);
        Assert.Equal("¡Hola, señor! ¿Cómo está?", (string)sent["message"]);
        // An empty client ID is expected to be refused by the receiver and to surface as
        // HttpRequestException.
        Assert.Throws<HttpRequestException>(() => Send(null, "+5215512345678", "Hola", ""));
    }

    [Theory]
    [InlineData("+5210000000000", "+5210000000000")]
    [InlineData("", "+5215512345678")]
    public void OverrideRecipientReplacesTheRecipientWhenSet(string overrideRecipient, string expectedTo)
    {
        // In the second case, an empty override leaves the original recipient in place.
        Assert.Equal(expectedTo, (string)Send(overrideRecipient, "+5215512345678", "Hola")["to"]);
    }
}
