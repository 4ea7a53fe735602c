/*
 * Runs the same jobs with the connector in server mode, passing through the SupremaServer instance
 * handed to it in New. It checks that they land on the same terminal at the test's address as in
 * direct mode. The long test walks enrollment, reading, grouping, log, clock, firmware, relay,
 * scanning, settings, restart and clearing in one connection. Later steps therefore see the user
 * stored by earlier ones.
 */
using System;
using System.Data;
using System.Linq;
using DeviceConnections;
using SupremaServer;
using Xunit;

namespace SupremaBiostation2Connector.Tests
{
    public class ServerModeTests : TerminalTest
    {
        [Fact]
        public void TheJobsReachTheTerminalThroughSupremaServer()
        {
            // The terminal is looked up once and kept for the whole test.
            Device terminal = Terminal;
            var connector = Connect(SupremaModeEnum.SUPREMA_MODE_SERVER);
            Assert.True(connector.CheckConnection());

            Assert.True(connector.SetCompleteUserInfo(5, "Ana", 1234, true, 1, 900005, 2, Fingers(2, 3), 3, null));
            Assert.Equal(Fingers(2, 3), terminal.Users[5].Templates);
            DataRow user = connector.GetUserInfo(5).Rows.Cast<DataRow>().Single();
            Assert.Equal(("900005", 3), ((string)user["CardNumber"], (int)user["DoorsGrantAccess"]));
            Assert.Equal(Fingers(2, 3), FingerBytes(user));
            Assert.Equal("Ana", connector.GetAllUserInfo().Rows.Cast<DataRow>().Single()["Name"]);

            Assert.True(connector.SetUserGroup(5, "1", 0));
            // Starting from 0xffffffff, group 1 in slot 0 gives 0xffffff01.
            Assert.Equal(0xffffff01u, terminal.Users[5].Header.accessGroupMask);

            terminal.Identify(5, 2);
            Assert.Equal("5", connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows.Cast<DataRow>().Single()["EnrollNumber"]);

            // A negative offset is accepted: the clock becomes UTC minus 3 hours, within 2
            // seconds.
            Assert.True(connector.SetDeviceTime(-3));
            Assert.InRange(terminal.Time - (DateTime.UtcNow.AddHours(-3) - new DateTime(1970, 1, 1)).TotalSeconds, -2, 2);

            terminal.Firmware = "V2.4.7";
            Assert.Equal("V2.4.7", connector.FirmwareVersion());

            Assert.True(connector.UnlockDoor(300, 0));
            Assert.False(terminal.RelayClosed);
            Assert.True(Eventually(() => terminal.RelayClosed));

            byte[] template = Enumerable.Range(0, 384).Select(i => (byte)(i * 7)).ToArray();
            terminal.PlaceFinger(template);
            Assert.Equal(template.Concat(template), connector.StartEnrollWithReturn(5, 0));

            // After the settings are written with port "1470", ReadConfig reports that port, and
            // ReadSystemInfo counts the one user enrolled above.
            Assert.True(connector.SetConfigurations(false, true, true, "127.0.0.9", "127.0.0.1", "255.0.0.0", "127.0.0.1", "1470"));
            Assert.Contains("Port: 1470", connector.ReadConfig());
            Assert.Contains("Users: 1", connector.ReadSystemInfo());
            Assert.True(connector.Restart());

            Assert.True(connector.DeleteEnrollData(5, 0));
            Assert.Empty(terminal.Users);
            Assert.True(connector.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.Empty(terminal.Log);
            Assert.True(connector.ClearAllData());
            // No step of the whole sequence may have reported an error.
            Assert.Empty(Errors);
        }

        [Fact]
        public void ReadCardParsesCardAndCustomIdAndFailsOnMinusOne()
        {
            var connector = Connect(SupremaModeEnum.SUPREMA_MODE_SERVER);
            RFIDCardVerifyEventArgs card = null;
            connector.OnRFIDCardVerify += (sender, e) => card = e;

            Terminal.ShowCard(3001, 9);
            Assert.True(connector.ReadCard());
            Assert.Equal((3001u, 9u), (card.CardNumber, card.CustomId));

            // The captured card is cleared, so the second ReadCard, with no new card shown, must
            // fail without raising the event.
            card = null;
            Assert.False(connector.ReadCard());
            Assert.Null(card);

            Terminal.ShowCard(3002, 4);
            Assert.Equal("3002;4", connector.ReadCardWithReturn());
        }

        [Fact]
        public void SetTZInfoConvertsTheScheduleBlocks()
        {
            var connector = Connect(SupremaModeEnum.SUPREMA_MODE_SERVER);
            // Server mode must leave the same schedule and group as direct mode, checked by the
            // shared helpers.
            Assert.True(connector.SetTZInfo(3, DirectModeJobTests.Week()));
            DirectModeJobTests.AssertWeekStored(Terminal);
        }
    }
}
