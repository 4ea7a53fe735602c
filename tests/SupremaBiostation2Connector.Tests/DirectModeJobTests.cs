/*
 * Drives each connector job in direct mode against the terminal found at the test's address. It
 * then checks what that terminal stored (users, log, schedules, access groups, clock, relay) or
 * the rows and events the connector hands back. Every test starts from Connect, so ConnectEthernet
 * has already succeeded. Week and AssertWeekStored are shared with the server-mode tests, so both
 * modes must leave the same schedule. Events that may arrive later are queued and awaited with a
 * timeout.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using DeviceConnections;
using SupremaServer;
using Xunit;
using DayScheduleBlock = DeviceConnections.DayScheduleBlock;
using DayScheduleBlockCollection = DeviceConnections.DayScheduleBlockCollection;

namespace SupremaBiostation2Connector.Tests
{
    public class DirectModeJobTests : TerminalTest
    {
        /// <summary>
        /// Seconds since the Unix epoch, taken from the DateTime as given without converting its
        /// Kind, so UtcNow and Now differ by the local offset; Terminal.Time is compared on this
        /// scale.
        /// </summary>
        private static int Seconds(DateTime date) => (int)(date - new DateTime(1970, 1, 1)).TotalSeconds;

        /// <summary>
        /// Plain byte sum of the finger-th 768-byte template, e.g. finger 1 covers bytes 768 to
        /// 1535; header.fingerChecksum must hold the same sum.
        /// </summary>
        private static uint Checksum(byte[] templates, int finger) => (uint)templates.Skip(finger * 768).Take(768).Sum(b => b);

        /// <summary>
        /// Builds the hash SetTZInfo takes: keys are DayOfWeek values and blocks start at today's
        /// midnight plus the given minutes, so (480, 750) is 08:00 to 12:30. Only Monday and
        /// Saturday are filled.
        /// </summary>
        internal static Hashtable Week()
        {
            DayScheduleBlockCollection Blocks(params (int start, int stop)[] periods)
            {
                var blocks = new DayScheduleBlockCollection();
                blocks.AddRange(periods.Select(p => new DayScheduleBlock
                {
                    StartHour = DateTime.Today.AddMinutes(p.start), StopHour = DateTime.Today.AddMinutes(p.stop)
                }));
                return blocks;
            }
            return new Hashtable { [DayOfWeek.Monday] = Blocks((480, 750), (840, 1080)), [DayOfWeek.Saturday] = Blocks((555, 780)) };
        }

        /// <summary>
        /// Checks what SetTZInfo(3, Week()) leaves: schedule 3 holds each block as minutes after
        /// midnight, indexed by DayOfWeek value, so Monday is timeCode[1] and Saturday timeCode[6].
        /// </summary>
        internal static void AssertWeekStored(Device terminal)
        {
            var schedule = terminal.Schedules[3];
            // The third Monday element must be zero, so only the two given blocks were written.
            Assert.Equal(new[] { 480, 750, 840, 1080, 0, 0 },
                         schedule.timeCode[1].codeElement.Take(3).SelectMany(e => new[] { (int)e.startTime, (int)e.endTime }));
            Assert.Equal((555, 780), (schedule.timeCode[6].codeElement[0].startTime, schedule.timeCode[6].codeElement[0].endTime));
            // SetTZInfo also creates access group 3, with the 4242 passed to the constructor in
            // New as its reader and schedule 3 first.
            Assert.Equal(4242u, terminal.AccessGroups[3].readerID[0]);
            Assert.Equal(3, terminal.AccessGroups[3].scheduleID[0]);
        }

        [Fact]
        public void ConnectEthernetRaisesConnectedDeviceAndConnectCOMIsUnsupported()
        {
            var connector = New();
            string connected = null;
            connector.OnConnectedDevice += (sender, idDevice) => connected = idDevice;

            // Connected reports "7", the ID given first to the constructor; ConnectCOM fails and
            // adds the only ERROR_OPERATION.
            Assert.True(connector.ConnectEthernet());
            Assert.Equal("7", connected);
            Assert.False(connector.ConnectCOM());
            Assert.Equal(new[] { ERROR_OPERATION }, Errors);
        }

        [Fact]
        public void DisconnectRaisesDisconnectedDevice()
        {
            var connector = Connect();
            string disconnected = null;
            connector.OnDisconnectedDevice += (sender, idDevice) => disconnected = idDevice;

            Assert.True(connector.Disconnect());
            Assert.Equal("7", disconnected);
        }

        [Fact]
        public void CheckConnectionHoldsWhileConnected()
        {
            var connector = Connect();
            Assert.True(connector.CheckConnection());
            connector.Disconnect();
            Assert.False(connector.CheckConnection());
        }

        [Fact]
        public void SetDeviceTimeSetsTheClockAtTheOffsetOrAtTheMachinesTimeOutsideTwelveHours()
        {
            var connector = Connect();
            // An offset of 3 hours sets the clock to UTC plus 3; 13 lies beyond twelve hours, so
            // the clock falls back to the machine's local time. Both checks allow 2 seconds of
            // drift.
            Assert.True(connector.SetDeviceTime(3));
            Assert.InRange(Terminal.Time - Seconds(DateTime.UtcNow.AddHours(3)), -2, 2);
            Assert.True(connector.SetDeviceTime(13));
            Assert.InRange(Terminal.Time - Seconds(DateTime.Now), -2, 2);
        }

        [Fact]
        public void SetCompleteUserInfoStoresTheUserWithEachFingersChecksum()
        {
            var connector = Connect();
            byte[] templates = Fingers(2, 3);
            // Arguments as the asserts below read them: user 5, name, password 1234, enabled,
            // admin level 1, card 900005, two fingers, their 1536 bytes, custom ID 3. User 6 uses
            // the overload with an extra 2 before the null.
            Assert.True(connector.SetCompleteUserInfo(5, "Ana", 1234, true, 1, 900005, 2, templates, 3, null));
            Assert.True(connector.SetCompleteUserInfo(6, "Rui", 99, false, 0, 900006, 1, Fingers(1, 5), 0, 2, null));

            var (header, stored) = Terminal.Users[5];
            Assert.Equal(templates, stored);
            // Name and password come back as zero-padded arrays; each element is cast to char and
            // the padding trimmed.
            Assert.Equal("Ana", new string(header.name.Select(c => (char)c).ToArray()).TrimEnd('\0'));
            Assert.Equal("1234", new string(header.password.Select(c => (char)c).ToArray()).TrimEnd('\0'));
            // Without the extra argument every group slot is 0xff; user 6's 2 lands in the lowest
            // byte, giving 0xffffff02.
            Assert.Equal((0xffffffffu, 0xffffff02u), (header.accessGroupMask, Terminal.Users[6].Header.accessGroupMask));
            Assert.Equal((900005u, 3, 1, 0), (header.cardID, (int)header.customID, (int)header.adminLevel, (int)header.disabled));
            Assert.Equal(new[] { Checksum(templates, 0), Checksum(templates, 1), 0u }, header.fingerChecksum.Take(3));
            Assert.Equal(1, Terminal.Users[6].Header.disabled);
            Assert.Equal(Fingers(1, 5), Terminal.Users[6].Templates);
        }

        [Fact]
        public void GetUserInfoReadsTheUserWithTemplates()
        {
            var connector = Connect();
            connector.SetCompleteUserInfo(5, "Ana", 1234, false, 1, 900005, 2, Fingers(2, 3), 3, null);

            DataRow user = connector.GetUserInfo(5).Rows.Cast<DataRow>().Single();
            // DoorsGrantAccess reads back the custom ID 3, and the card number comes back as a
            // string.
            Assert.Equal((5u, "900005", 3), ((uint)user["EnrollNumber"], (string)user["CardNumber"], (int)user["DoorsGrantAccess"]));
            Assert.Equal("Ana", (string)user["Name"]);
            Assert.Equal((1, false), ((int)user["Privilege"], (bool)user["Enabled"]));
            Assert.Equal(Fingers(2, 3), FingerBytes(user));
        }

        [Fact]
        public void GetAllUserInfoReadsEveryUserWithFingerprints()
        {
            var connector = Connect();
            connector.SetCompleteUserInfo(5, "Ana", 1, true, 1, 900005, 2, Fingers(2, 3), 0, null);
            connector.SetCompleteUserInfo(6, "Rui", 2, false, 0, 900006, 1, Fingers(1, 5), 0, null);

            // Both the parameterless call and the (true, false, false) overload must return the
            // same rows in enrollment order, fingerprints included.
            foreach (DataTable users in new[] { connector.GetAllUserInfo(), connector.GetAllUserInfo(true, false, false) })
            {
                var rows = users.Rows.Cast<DataRow>().ToArray();
                Assert.Equal(new[] { "Ana", "Rui" }, rows.Select(user => (string)user["Name"]), StringComparer.Ordinal);
                Assert.Equal(new[] { 1, 0 }, rows.Select(user => (int)user["Privilege"]));
                Assert.Equal(new[] { true, false }, rows.Select(user => (bool)user["Enabled"]));
                Assert.Equal(new[] { "900005", "900006" }, rows.Select(user => (string)user["CardNumber"]));
                Assert.Equal(Fingers(2, 3), FingerBytes(rows[0]));
                Assert.Equal(Fingers(1, 5), FingerBytes(rows[1]));
            }
        }

        [Fact]
        public void DeleteEnrollDataRemovesTheUser()
        {
            var connector = Connect();
            connector.SetCompleteUserInfo(5, "Ana", 1, true, 0, 900005, 1, Fingers(1, 3), 0, null);

            Assert.True(connector.DeleteEnrollData(5, 0));
            Assert.Empty(Terminal.Users);
        }

        [Fact]
        public void SetUserGroupPutsTheUserInTheAccessGroupKeepingTheTemplates()
        {
            var connector = Connect();
            connector.SetCompleteUserInfo(5, "Ana", 1, true, 0, 900005, 2, Fingers(2, 3), 0, null);

            // The third argument picks a byte slot of the mask and the string the group put there.
            // Group 1 in slot 0 and group 7 in slot 2 turn 0xffffffff into 0xff07ff01, leaving the
            // other slots at 0xff. The templates must survive the rewrite.
            Assert.True(connector.SetUserGroup(5, "1", 0));
            Assert.True(connector.SetUserGroup(5, "7", 2));
            Assert.Equal(0xff07ff01u, Terminal.Users[5].Header.accessGroupMask);
            Assert.Equal(Fingers(2, 3), Terminal.Users[5].Templates);
        }

        [Fact]
        public void GetGeneralLogDataDownloadsThePunchesAndGetNewRecordsReportsAndReturnsThem()
        {
            var connector = Connect();
            connector.SetCompleteUserInfo(5, "Ana", 1, true, 0, 900005, 1, Fingers(1, 3), 0, null);
            // Fixing the terminal clock makes the punch time known; Identify(5, 2) then logs user
            // 5 with TnaEvent 2.
            Terminal.Time = Seconds(new DateTime(2026, 3, 2, 8, 30, 0));
            Terminal.Identify(5, 2);

            DataRow punch = connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows.Cast<DataRow>().Single();
            Assert.Equal(("5", 2), ((string)punch["EnrollNumber"], (int)punch["TnaEvent"]));
            // The DateTime.Now bounds passed in do not filter out a punch stamped with the
            // terminal's earlier time; up to 2 seconds past it are allowed.
            Assert.InRange((DateTime)punch["Date"], new DateTime(2026, 3, 2, 8, 30, 0), new DateTime(2026, 3, 2, 8, 30, 2));

            // GetNewRecords returns the same punch again, and across both calls exactly one
            // ERROR_OPERATION is reported.
            Assert.Equal("5", connector.GetNewRecords().Rows.Cast<DataRow>().Single()["EnrollNumber"]);
            Assert.Equal(new[] { ERROR_OPERATION }, Errors);
        }

        [Fact]
        public void AnIdentificationReachesCallersAsUserVerify()
        {
            var connector = Connect();
            connector.SetCompleteUserInfo(5, "Ana", 1, true, 0, 900005, 1, Fingers(1, 3), 0, null);
            // The verify event may be raised off the test thread, so it is queued and awaited for
            // up to 5 seconds.
            var verified = new BlockingCollection<DeviceConnVerifyEventArgs>();
            connector.OnUserVerify += (sender, e) => verified.Add(e);

            Terminal.Identify(5, 3);

            Assert.True(verified.TryTake(out var verify, 5000));
            Assert.Equal((5, 3, (int)LogsEnum.BS_EVENT_IDENTIFY_SUCCESS), (verify.EnrollNumber, verify.TnaEvent, verify.EventType));
        }

        [Fact]
        public void ClearLogEmptiesTheLogAndClearAllDataTheUsersToo()
        {
            var connector = Connect();
            connector.SetCompleteUserInfo(5, "Ana", 1, true, 0, 900005, 1, Fingers(1, 3), 0, null);
            Terminal.Identify(5, 0);

            // ClearLog empties only the log. The log is refilled before ClearAllData so that its
            // clearing shows as well.
            Assert.True(connector.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.Empty(Terminal.Log);
            Assert.Single(Terminal.Users);

            Terminal.Identify(5, 0);
            Assert.True(connector.ClearAllData());
            Assert.Empty(Terminal.Log);
            Assert.Empty(Terminal.Users);
        }

        [Fact]
        public void SetTZInfoStoresTheScheduleWithItsGroupAndSetGroupTZStoresAGroup()
        {
            var connector = Connect();
            Assert.True(connector.SetTZInfo(3, Week()));
            AssertWeekStored(Terminal);

            // Schedule IDs fill scheduleID from the start; the fourth slot stays 0.
            Assert.True(connector.SetGroupTZ(12, new ArrayList { 1, 2, 3 }));
            Assert.Equal(new[] { 1, 2, 3, 0 }, Terminal.AccessGroups[12].scheduleID.Take(4));
        }

        [Fact]
        public void UnlockDoorOpensTheRelayForTheDelay()
        {
            var connector = Connect();
            // The relay is open right after the call and must close by itself, after the 300
            // delay, within Eventually's roughly 5 seconds.
            Assert.True(connector.UnlockDoor(300, 0));
            Assert.False(Terminal.RelayClosed);
            Assert.True(Eventually(() => Terminal.RelayClosed));
        }

        [Fact]
        public void ReadCardRaisesTheCardShownAndReadCardWithReturnAnswersIt()
        {
            var connector = Connect();
            RFIDCardVerifyEventArgs card = null;
            connector.OnRFIDCardVerify += (sender, e) => card = e;

            // ReadCard reports the shown card through OnRFIDCardVerify; ReadCardWithReturn formats
            // it as card;customId, so 3002 and 4 give "3002;4".
            Terminal.ShowCard(3001, 9);
            Assert.True(connector.ReadCard());
            Assert.Equal((3001u, 9u), (card.CardNumber, card.CustomId));

            Terminal.ShowCard(3002, 4);
            Assert.Equal("3002;4", connector.ReadCardWithReturn());
        }

        [Fact]
        public void StartEnrollScansThePlacedFingerTwice()
        {
            var connector = Connect();
            // Each scan yields this 384-byte template once, and an enrollment joins two scans into
            // 768 bytes, the size of one finger in Fingers. The placed finger serves both enroll
            // calls.
            byte[] template = Enumerable.Range(0, 384).Select(i => (byte)(i * 7)).ToArray();
            byte[] scanned = null;
            connector.OnEnrollFingerUSB += (sender, e) => scanned = e.Template;
            Terminal.PlaceFinger(template);

            Assert.True(connector.StartEnroll(5, 0));
            Assert.Equal(template.Concat(template), scanned);
            Assert.Equal(template.Concat(template), connector.StartEnrollWithReturn(5, 0));
        }

        [Fact]
        public void FirmwareVersionReadsTheTerminals()
        {
            var connector = Connect();
            Terminal.Firmware = "V2.4.7";
            Assert.Equal("V2.4.7", connector.FirmwareVersion());
        }

        [Fact]
        public void RestartResetsTheTerminal()
        {
            var connector = Connect();
            Assert.True(connector.Restart());
            Assert.True(connector.Restart("7"));
        }

        [Fact]
        public void ServerSettingsAnswerAsWrittenInDirectMode()
        {
            var connector = Connect();
            // In direct mode both readings are empty strings, and SetConfigurations succeeds
            // without reporting an error.
            Assert.Equal("", connector.ReadSystemInfo());
            Assert.Equal("", connector.ReadConfig());
            Assert.True(connector.SetConfigurations(true, false, false, "", "", "", "", "1470"));
            Assert.Empty(Errors);
        }
    }
}
