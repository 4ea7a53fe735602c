/*
 * Builds the connector with fixed constructor arguments and records every error event message, in
 * order, into Errors. The terminal is reached through Device.At on an address unique to each test
 * instance, so tests running in parallel keep separate terminal state. The helpers make template
 * data, flatten read fingerprints and poll for delayed changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using DeviceConnections;
using SupremaServer;
using Xunit;
using Connector = SupremaBiostation2Connector.SupremaBiostation2Connector;

namespace SupremaBiostation2Connector.Tests
{
    /// <summary>
    /// Each test gets a connector as the program builds it, for a stand-in terminal at an address of its own
    /// </summary>
    public abstract class TerminalTest
    {
        protected const string ERROR_OPERATION = "Operation not supported by the device";

        /// <summary>
        /// Shared counter, incremented atomically, so each instance takes the next 127.0.1.N
        /// address.
        /// </summary>
        private static int lastAddress;

        protected readonly string Ip = "127.0.1." + Interlocked.Increment(ref lastAddress);
        protected readonly List<string> Errors = new List<string>();

        protected Device Terminal => Device.At(Ip);

        protected Connector New(SupremaModeEnum mode = SupremaModeEnum.SUPREMA_MODE_DIRECT, string ip = null)
        {
            // The first argument, "7", is the ID the connection events report. The address
            // defaults to Ip but can be overridden for the bad-address case.
            var connector = new Connector("7", "Gate", "Hall", 4242, ip ?? Ip, 1470, 50, (int)mode, new SupremaServer.SupremaServer(),
                                          true, true, false, false, false, false, 0);
            connector.OnErrorConnectingDevice += (sender, e) => Errors.Add(e.Error);
            return connector;
        }

        protected Connector Connect(SupremaModeEnum mode = SupremaModeEnum.SUPREMA_MODE_DIRECT)
        {
            Connector connector = New(mode);
            Assert.True(connector.ConnectEthernet());
            return connector;
        }

        protected static byte[] Fingers(int count, int seed)
        {
            // Each finger is 768 bytes, and byte i is i * seed + 1 truncated to a byte, so seed 3
            // gives 1, 4, 7 and so on.
            return Enumerable.Range(0, count * 768).Select(i => (byte)(i * seed + 1)).ToArray();
        }

        protected static byte[] FingerBytes(DataRow user)
        {
            // Concatenates TemplateBytes from every row of the nested FingerPrints table, in row
            // order.
            return ((DataTable)user["FingerPrints"]).Rows.Cast<DataRow>().SelectMany(finger => (byte[])finger["TemplateBytes"]).ToArray();
        }

        protected static bool Eventually(Func<bool> condition)
        {
            // Polls every 20 ms for at most 250 tries, about 5 seconds, then returns one last
            // check.
            for (int i = 0; i < 250 && !condition(); i++) Thread.Sleep(20);
            return condition();
        }
    }
}
