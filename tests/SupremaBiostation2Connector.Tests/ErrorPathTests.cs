/*
 * Covers the connector's failure answers: a bad address, jobs after Disconnect, unknown users, no
 * card or finger present, and missing templates. It also covers log records that must not become
 * punches, a log longer than one read, and the overrides the terminal does not offer. Failures are
 * checked both by the return value (false, null, empty string or -1) and by the ordered messages
 * in Errors. Each failed call adds one message, except the finger scans, which add none.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using SupremaServer;
using Xunit;

namespace SupremaBiostation2Connector.Tests
{
    public class ErrorPathTests : TerminalTest
    {
        [Fact]
        public void ConnectingToWhatIsNotAnAddressFails()
        {
            // The address cannot be parsed, so ConnectEthernet returns false and reports the
            // connection error.
            Assert.False(New(ip: "not-an-address").ConnectEthernet());
            Assert.Equal(new[] { "Error connecting to the device" }, Errors);
        }

        [Fact]
        public void CallsAfterDisconnectFail()
        {
            var connector = Connect();
            connector.Disconnect();

            Assert.False(connector.SetDeviceTime(0));
            Assert.Null(connector.GetAllUserInfo());
            Assert.Null(connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now));
            Assert.Equal("", connector.FirmwareVersion());
            Assert.False(connector.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.False(connector.UnlockDoor(300, 0));
            // One message per call, in call order, each naming its own job.
            Assert.Equal(new[] { "Error setting the time", "Error reading the users", "Error reading the log",
                                 "Error reading the firmware version", "Error clearing the logs", "Error opening the door" }, Errors);
        }

        [Fact]
        public void ReadingOrDeletingAUserWhoIsNotThereFails()
        {
            var connector = Connect();

            // Each failure reports its own message: the delete message carries the user number 99,
            // and SetUserGroup reports ERROR_OPERATION.
            Assert.Null(connector.GetUserInfo(99));
            Assert.False(connector.DeleteEnrollData(99, 0));
            Assert.False(connector.SetUserGroup(99, "1", 0));
            Assert.Equal(new[] { "Error reading the user", "Nao foi possivel apagar o utilizador 99", ERROR_OPERATION }, Errors);
        }

        [Fact]
        public void ReadingACardWhenNoneIsShownFails()
        {
            var connector = Connect();

            // With no card shown, both read calls report the same card error.
            Assert.False(connector.ReadCard());
            Assert.Equal("", connector.ReadCardWithReturn());
            Assert.Equal(new[] { "Error reading the card", "Error reading the card" }, Errors);
        }

        [Fact]
        public void ScanningWithNoFingerPlacedFailsWithoutAnEvent()
        {
            var connector = Connect();

            // With no finger placed, both calls fail, and unlike the card reads they raise no
            // error message.
            Assert.False(connector.StartEnroll(5, 0));
            Assert.Null(connector.StartEnrollWithReturn(5, 0));
            Assert.Empty(Errors);
        }

        [Fact]
        public void EnrollingWithNoTemplatesFails()
        {
            var connector = Connect();

            // Null templates fail the call, and nothing reaches the terminal.
            Assert.False(connector.SetCompleteUserInfo(5, "Ana", 1, true, 0, 900005, 2, null, 0, null));
            Assert.Empty(Terminal.Users);
            Assert.Equal(new[] { "Error setting the user information" }, Errors);
        }

        [Fact]
        public void IdentifyFailAndUserZeroReachNeitherPunchesNorUserVerify()
        {
            var connector = Connect();
            connector.SetCompleteUserInfo(5, "Ana", 1, true, 0, 900005, 1, Fingers(1, 3), 0, null);
            var verified = new BlockingCollection<int>();
            connector.OnUserVerify += (sender, e) => verified.Add(e.EnrollNumber);

            // Three records are logged: an identification for 77, who is not enrolled; a
            // hand-added VERIFY_SUCCESS record for user 5; and an identification for 5. Only the
            // last becomes a punch and a verify event.
            Terminal.Identify(77, 0);
            Terminal.Log.Add(new BSSDK.BSLogRecordEx { eventType = (byte)LogsEnum.BS_EVENT_VERIFY_SUCCESS, eventTime = Terminal.Time, userID = 5 });
            Terminal.Identify(5, 0);

            Assert.Equal(new[] { "5" }, connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows.Cast<DataRow>().Select(r => r["EnrollNumber"]));
            Assert.True(verified.TryTake(out int first, 5000));
            Assert.Equal(5, first);
            // This is checked right after the first event is taken, with no further wait.
            Assert.Empty(verified);
        }

        [Fact]
        public void ALogLongerThanOneReadIsReadWhole()
        {
            var connector = Connect();
            var punch = new BSSDK.BSLogRecordEx { eventType = (byte)LogsEnum.BS_EVENT_IDENTIFY_SUCCESS, eventTime = Terminal.Time, userID = 5 };
            // MAX_LOG_READ + 3 records need more than one read, and all of them must come back as
            // rows.
            Terminal.Log.AddRange(Enumerable.Repeat(punch, BSSDK.MAX_LOG_READ + 3));

            Assert.Equal(BSSDK.MAX_LOG_READ + 3, connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows.Count);
        }

        [Fact]
        public void TheOverridesTheTerminalDoesNotOfferRaiseErrorOperation()
        {
            var connector = Connect();

            Assert.False(connector.SetAccessPeriodOfTime(DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now));
            Assert.False(connector.Beep(100));
            Assert.Null(connector.ProductCode());
            Assert.Equal(-1, connector.GetDeviceStatus(0));
            Assert.Null(connector.GetEnrollDataStr(5, 0, 0));
            Assert.False(connector.StartIdentifyMode());
            Assert.False(connector.SetFace(0, 5, 0, "", 0));
            connector.SetCardNumber(0, 3001);
            Assert.False(connector.ReleaseMovimentsOnBuffer());
            Assert.False(connector.RemoveIDFromHashTable("5"));
            Assert.False(connector.ClearAdministrators());
            Assert.Equal(-1, connector.GetDeviceInfo(0));
            Assert.True(connector.SetUserTZ(5, new ArrayList()));
            Assert.True(connector.EnableUser(5, true));
            Assert.True(connector.UnlockDoor("7", 300, 0, false));
            Assert.True(connector.SetUserAuthorize("5", "1", 0));
            Assert.Equal("", connector.ReadTag());
            Assert.False(connector.WriteTag("1"));
            Assert.True(connector.setInbioMultiCard("1", "1", "", "", "", "", ""));
            Assert.True(connector.deleteInbioMultiCard("1", ""));
            Assert.False(connector.SetPalm(0, 5, 0, ""));
            Assert.False(connector.InbioData(0, "", "", "", "", out _));
            // Each of the 22 calls reports ERROR_OPERATION once. This includes those that return
            // true or an empty string, and SetCardNumber, which returns nothing.
            Assert.Equal(Enumerable.Repeat(ERROR_OPERATION, 22), Errors);
        }
    }
}
