/*
 * xUnit tests that drive the RD06 protocol class over a DeviceLink and check what it sends, how it
 * turns device replies into Command contents, and what reaches the listener. Replies are written
 * as the device would write them, as ComdType sections ended by CMD OK. The asserts read the lists
 * that DeviceLink records.
 */
using System.Linq;
using RD06.Configure.Config;
using RD06.Configure.Model;
using Xunit;

namespace RD06.Configure.Tests
{
    public class RD06Tests
    {
        /// <summary>
        /// The full reply is sent in two parts so the test can check that nothing is reported
        /// before CMD OK arrives.
        /// </summary>
        private const string FullReplyHead =
            "ComdType:004\r\nVoltage:360\r\n" +
            "ComdType:005\r\nType:WIFI\r\n" +
            "ComdType:008\r\na:1\r\nb:0\r\nc:0\r\nd:1\r\ne:0\r\nf:0\r\ng:1\r\n" +
            "ComdType:015\r\nMode:1\r\nIP/Domain Name:example.org\r\nPort:8080\r\n" +
            "ComdType:018\r\ntimeinterval:60\r\n" +
            "ComdType:019\r\nTCP:1\r\n";
        private const string FullReplyTail =
            "ComdType:050\r\nName:My WiFi\r\nPassword:pass word\r\n" +
            "ComdType:127\r\ntimeinterval:30\r\n" +
            "ComdType:136\r\nMode:1\r\n" +
            "ComdType:147\r\ncount:2\r\nChannel:1 Tag ID:AAAAAAAA\r\nChannel:3 Tag ID:CCCCCCCC\r\n" +
            "ComdType:148\r\ntime:120\r\n" +
            "ComdType:600\r\nstate:1\r\ntimeinterval:300\r\n" +
            "CMD OK\r\n";

        [Fact]
        public void ReadAllParsesEverySectionOnceCmdOkComes()
        {
            using var link = new DeviceLink();
            link.Config.ReadConfig();
            // #DE is the request to read all settings.
            Assert.Equal("#DE", link.Expect("#DE"));

            link.Answer(FullReplyHead);
            Assert.Empty(link.Reads);
            link.Answer(FullReplyTail);

            // Besides each answered section, 001, 500, 990 and 991 are reported too, although the
            // reply never names them; the order is asserted as it stands.
            Assert.Equal(new[] { "001", "004", "005", "008", "015", "018", "019", "050", "127", "136", "147", "148", "600", "500", "990", "991" }, link.Reads);
            Assert.Equal("*$$$$$$,005,0#", link.ReadContents[2]);
            // The seven flags a to g (1,0,0,1,0,0,1) are joined in order into 1001001.
            Assert.Equal("*$$$$$$,008,1001001#", link.ReadContents[3]);
            Assert.Equal("*$$$$$$,015,1,example.org,8080#", link.ReadContents[4]);
            Assert.Equal("*$$$$$$,050,My WiFi,pass word#", link.ReadContents[7]);
            Assert.Equal("*$$$$$$,600,1,300#", link.ReadContents[12]);
            string tags = link.ReadContents[10];
            // Channel 1 fills the first slot and channel 3 the third, with a space for channel 2;
            // the part after the bar must split into 100 fields.
            Assert.StartsWith("*$$$$$$,147,1#|AAAAAAAA, ,CCCCCCCC, ,", tags);
            Assert.Equal(100, tags.Split('|')[1].Split(',').Length);
        }

        [Fact]
        public void ReadOneHearsOnlyThatSetting()
        {
            using var link = new DeviceLink();
            link.Config.ReadConfig("018");
            // #D5 followed by the ID asks for one setting only.
            Assert.Equal("#D5018", link.Expect("#D5018"));

            link.Answer("ComdType:018\r\ntimeinterval:60\r\nCMD OK\r\n");

            Assert.Equal(new[] { "018" }, link.Reads);
            Assert.Equal("*$$$$$$,018,60#", link.ReadContents.Single());
        }

        [Fact]
        public void RawCommandIsSentAsTypedAndReportedAtOnce()
        {
            using var link = new DeviceLink();
            // With IsResponse false the listener hears success as soon as the text is written,
            // before any reply, and the content goes out unchanged.
            var command = new Command { CommandID = "", IsResponse = false };
            command.ModifyCommandContent("*123456,801#");
            link.Config.WriteConfig(command);

            Assert.Equal(new[] { ("", true) }, link.Writes);
            Assert.Equal("*123456,801#", link.Expect("#"));
        }

        [Fact]
        public void FactoryKnowsOnlyRD06()
        {
            IConfigBase config = ConfigFactory.GetConfigInstantiation("RD06", null, null);
            Assert.IsType<RD06.Configure.Config.Protocol.RD06>(config);
            // Lookup is case-sensitive, and null gives null.
            Assert.Equal(20, config.CommandList.Count);
            Assert.Null(ConfigFactory.GetConfigInstantiation("rd06", null, null));
            Assert.Null(ConfigFactory.GetConfigInstantiation(null, null, null));
        }

        // Write one (018), the tag list (144 answered under 147), and the rules of the reply.
        [Theory]
        [InlineData("018", "*$$$$$$,018,60#", "*123456,018,60#", "ComdType:018\r\nCMD OK\r\n", true)]
        [InlineData("147", "*$$$$$$,144,0,3,CCCCCCCC#", "*123456,144,0,3,CCCCCCCC#", "ComdType:147\r\nCMD OK\r\n", true)]
        [InlineData("990", "*$$$$$$,990,099#", "*123456,990,099#", "CMD OK\r\n", true)]
        [InlineData("018", "*$$$$$$,018,60#", "*123456,018,60#", "ComdType:018\r\nThe command formart is error!\r\nCMD OK\r\n", false)]
        [InlineData("018", "*$$$$$$,018,60#", "*123456,018,60#", "The password is error!\r\nCMD OK\r\n", false)]
        public void WritePutsThePasswordInPlaceAndHearsTheResult(string id, string content, string sent, string reply, bool status)
        {
            using var link = new DeviceLink();
            // The sent column shows Password written over the $$$$$$ field of the content on the
            // way out.
            link.Config.Password = "123456";
            var command = new Command { CommandID = id };
            command.ModifyCommandContent(content);
            link.Config.WriteConfig(command);
            Assert.Equal(sent, link.Expect("#"));

            link.Answer(reply);

            // In these rows an error line before CMD OK turns the result false, and the ID
            // reported is the command's own, even where the content is 144.
            Assert.Equal(new[] { (id, status) }, link.Writes);
        }

        [Fact]
        public void ClosedPortReportsReadAndWriteFailure()
        {
            using var link = new DeviceLink();
            // Closing raises OnClosed with the empty message; the read and write that follow fail
            // at once, so no Answer is needed.
            link.Port.Dispose("");
            Assert.Equal(new[] { "" }, link.Closed);

            link.Config.ReadConfig();
            link.Config.WriteConfig(link.Config.GetCommand("018"));

            // A failed read of all settings is reported under the ID DE with a null command, and
            // the failed write keeps its own ID.
            Assert.Equal(new[] { "DE" }, link.Reads);
            Assert.Null(link.ReadContents.Single());
            Assert.Equal(new[] { ("018", false) }, link.Writes);
        }

        [Theory]
        [InlineData("019", "ComdType:018\r\ntimeinterval:60\r\nCMD OK\r\n")]
        [InlineData("147", "ComdType:147\r\ncount:two\r\nCMD OK\r\n")]
        public void ReadReplyWithoutUsableSectionReportsNothing(string id, string reply)
        {
            using var link = new DeviceLink();
            link.Config.ReadConfig(id);
            link.Expect("#D5" + id);

            link.Answer(reply);

            // A reply naming another setting, or with a count that isn't a number, yields no read
            // report at all.
            Assert.Empty(link.Reads);
        }

        [Fact]
        public void ReadClearsTextLeftFromAnEarlierExchange()
        {
            using var link = new DeviceLink();
            link.Config.ReadConfig("018");
            link.Expect("#D5018");
            // Without CMD OK this text is left unparsed, and no Expect follows the next
            // ReadConfig.
            link.Answer("ComdType:018\r\ntimeinterval:99\r\n");

            link.Config.ReadConfig("018");
            link.Answer("ComdType:018\r\ntimeinterval:60\r\nCMD OK\r\n");

            // The single result proves the second request dropped the stale text instead of
            // parsing 99.
            Assert.Equal("*$$$$$$,018,60#", link.ReadContents.Single());
        }
    }
}
