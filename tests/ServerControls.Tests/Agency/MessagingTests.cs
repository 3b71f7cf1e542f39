/*
 * Checks that one sent message is exported as a browser script and reaches every configured
 * listener. Inside the site it writes a messaging config that names the same listener type twice,
 * loads record 1 as a clerk and puts a tricky name on it. It then builds an outbound publish
 * message with three variables and sends it. RecordingListener collects each export's data in a
 * shared static list. The count and first entry come back as one string, and the test checks the
 * escaping and the variables that survive.
 */
using System.Collections.Generic;
using System.IO;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Interfaces.CoreInterfaces.Messaging;
using Welririx.Core.Messaging;
using Welririx.Core.Messaging.Configuration;
using Welririx.Core.Messaging.Listeners;
using Xunit;

namespace ServerControls.Tests.Agency
{
    /// <summary>A listener that keeps what it hears (in the site's domain).</summary>
    public class RecordingListener : AbstractMessagingListener
    {
        /// <summary>
        /// Static, so both listener instances built from the config add to one list. That is why a
        /// single send is expected to give a count of 2.
        /// </summary>
        public static readonly List<string> Heard = new List<string>();

        public override void AfterMessageExported(IMessagingContext context)
        {
            Heard.Add(context.Message.Data);
        }
    }

    public class MessagingTests : IClassFixture<AgencySite>
    {
        private readonly AgencySite m_Site;

        public MessagingTests(AgencySite site)
        {
            m_Site = site;
        }

        [Fact]
        public void A_sent_message_is_exported_as_a_script_that_each_listener_hears()
        {
            string seen = m_Site.Run(() =>
            {
                // The two identical LISTENER entries give the expected count of 2. logicalid L1 is
                // the value GetFromLogicalId is expected to return for the lid variable.
                File.WriteAllText(Path.Combine(ServerApplication.Path, "Config", "Messaging.config"),
                    "<MESSAGING accountingentity='A1' logicalid='L1' locationid='Loc'>" +
                    "<LISTENER type='ServerControls.Tests.Agency.RecordingListener' /><LISTENER type='ServerControls.Tests.Agency.RecordingListener' /></MESSAGING>");
                IAccessUser user = AgencySite.Clerk();
                IComponent record = ServerApplication.NewComponent("Welririx.Start.Record", user);
                record.PrimaryKey = 1;
                record.LoadByKey().Assert();
                // The double quotes and the closing script tag let the assertion check that the
                // exported script writes them as \" and <\/script>.
                record.SetProperty("Name", "A \"fence\" </script>").Assert();
                OutboundMessage message = MessageFactory.CreateOutboundMessage(record, MessageTrigger.ContextPublish, "Start.Record", MessageVerb.Publish);
                // The assertion expects the variables object to hold only lid and bodId, so this
                // plain object entry does not appear in the script.
                message.Variables.Add("page", new object());
                message.Variables.Add("lid", MessagingConfigurationFactory.Instance.GetFromLogicalId());
                message.Variables.Add(new KeyValuePair<string, object>("bodId", "1"));
                MessagingService.Send(message);
                // Count and first entry are joined by a newline so one string crosses back from
                // Run; the split below takes them apart.
                return RecordingListener.Heard.Count + "\n" + RecordingListener.Heard[0];
            });

            string[] heard = seen.Split('\n');
            Assert.Equal("2", heard[0]);
            Assert.StartsWith("window.parent.postMessage({\"trigger\":\"ContextPublish\",\"verb\":\"Publish\",\"noun\":\"Start.Record\"," +
                "\"variables\":{\"lid\":\"L1\",\"bodId\":\"1\"},\"data\":{\"recordkey\":1,\"name\":\"A \\\"fence\\\" <\\/script>\",\"status\":\"Open\",", heard[1]);
            Assert.Contains("\"recordtype\":1,\"amount\":150.00,\"opendate\":\"2024-03-01T00:00:00\"", heard[1]);
            Assert.EndsWith("}}, '*');", heard[1]);
        }
    }
}
