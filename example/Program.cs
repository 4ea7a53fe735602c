// Drives the SupremaBiostation2 connector as the program's device manager does, in direct mode, against the stand-in
// terminal of stubs/SupremaServer at 127.0.0.1, or at the address given as the first argument.
using System;
using System.Data;
using System.Linq;
using System.Threading;
using DeviceConnections;
using SupremaServer;

string ip = args.Length > 0 ? args[0] : "127.0.0.1";
var server = new SupremaServer.SupremaServer();
// The arguments follow the order of DeviceConnection's constructor: id, name, location, serial
// 1001, ip, port 1470, real-time interval 200, direct mode and the server, then the device flags
// and 0.
var connector = new SupremaBiostation2Connector.SupremaBiostation2Connector("1", "Entrance", "Lobby", 1001, ip, 1470, 200,
    (int)SupremaModeEnum.SUPREMA_MODE_DIRECT, server, true, true, false, false, false, false, 0);

// Set by the OnUserVerify handler; the wait after the punch gives the real-time event time to
// arrive before the program moves on.
var verified = new ManualResetEventSlim();
connector.OnConnectedDevice += (sender, idDevice) => Console.WriteLine("Event: device " + idDevice + " connected");
connector.OnDisconnectedDevice += (sender, idDevice) => Console.WriteLine("Event: device " + idDevice + " disconnected");
connector.OnErrorConnectingDevice += (sender, e) => Console.WriteLine("Event: error on " + e.Name + ": " + e.Error);
connector.OnUserVerify += (sender, e) =>
{
    Console.WriteLine("Event: user " + e.EnrollNumber + " identified at " + e.Date + ", T&A key " + e.TnaEvent);
    verified.Set();
};

Console.WriteLine("Connect to " + ip + ": " + connector.ConnectEthernet());
Console.WriteLine("Set the clock to GMT+0: " + connector.SetDeviceTime(0));

// Builds 1536 bytes, two fingers of 768 each, where byte i is i * seed cut to 8 bits; seed 3 at i
// = 100 gives 300, stored as 44.
byte[] TwoFingers(int seed) => Enumerable.Range(0, 2 * 768).Select(i => (byte)(i * seed)).ToArray();
Console.WriteLine("Enroll 1 Alice, card 100001: " + connector.SetCompleteUserInfo(1, "Alice", 1111, true, 0, 100001, 2, TwoFingers(3), 1, null));
Console.WriteLine("Enroll 2 Bob, card 100002: " + connector.SetCompleteUserInfo(2, "Bob", 2222, true, 0, 100002, 2, TwoFingers(7), 1, null));

foreach (DataRow user in connector.GetAllUserInfo().Rows)
{
    Console.WriteLine("User " + user["EnrollNumber"] + ": " + user["Name"] + ", card " + user["CardNumber"]
                      + ", " + ((DataTable)user["FingerPrints"]).Rows.Count + " fingerprints");
}

Device terminal = Device.At(ip);
Console.WriteLine("Bob identifies at the terminal with T&A key 1");
// Bob is user 2, enrolled above; Device.Identify logs a success only for an ID the terminal holds,
// and otherwise a fail with user 0.
terminal.Identify(2, 1);
foreach (DataRow punch in connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows)
{
    Console.WriteLine("Punch: user " + punch["EnrollNumber"] + " at " + punch["Date"] + ", T&A key " + punch["TnaEvent"]);
}
// Waits at most 5000 ms and ignores the result, so a missing event only delays the rest of the
// program.
verified.Wait(5000);

terminal.ShowCard(555123, 7);
Console.WriteLine("Card 555123 with custom ID 7 shown, read as: " + connector.ReadCardWithReturn());
Console.WriteLine("Unlock the door for 3 s: " + connector.UnlockDoor(3000, 0) + ", relay closed: " + terminal.RelayClosed);
Console.WriteLine("Firmware version: " + connector.FirmwareVersion());
Console.WriteLine("Delete user 1: " + connector.DeleteEnrollData(1, 0));
// User 99 was never enrolled.
Console.WriteLine("Delete user 99: " + connector.DeleteEnrollData(99, 0));
Console.WriteLine("Disconnect: " + connector.Disconnect());
