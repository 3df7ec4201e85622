// Does the SMS host's part and no more: creates the gateway and hands it one message.
using ACL.Net;
using GarreMex.SMS.SmsTools;

new SmsToolsGateway().SendMessage(new SmsInfo { Recipient = args[0], Message = args[1] }, null);
