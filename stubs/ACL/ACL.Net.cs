// Stand-in for the maker's ACL.Net library, which no registry serves: only what the gateway calls.
using System;
using Newtonsoft.Json;

namespace ACL.Net;

public interface IGatewayConfig
{
    bool IsActive { get; }
}

public class SmsInfo
{
    public string Recipient { get; set; }
    public string Message { get; set; }
}

public static class Helper
{
    public static string OverridePhoneNumber(string recipient, string overrideRecipient) =>
        string.IsNullOrEmpty(overrideRecipient) ? recipient : overrideRecipient;
}

public abstract class SmsProviderGateway<TConfig> where TConfig : IGatewayConfig, new()
{
    public abstract string Name { get; }
    public abstract string EnvironmentVariableName { get; }
    public abstract void SendMessage(SmsInfo sms, string callbackUrl);

    /// <summary>The JSON in the variable named by EnvironmentVariableName, or a default config when it is unset.</summary>
    protected TConfig CurrentConfig { get; }

    protected SmsProviderGateway()
    {
        var json = Environment.GetEnvironmentVariable(EnvironmentVariableName);
        CurrentConfig = json == null ? new TConfig() : JsonConvert.DeserializeObject<TConfig>(json);
    }
}
