// Stand-in, not the real thing: a Suprema BioStation 2 terminal, the device that BSSDK and SupremaServer talk to.
// It holds what a terminal holds, and offers what a person does at it: show a card, place a finger, identify.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SupremaServer
{
    public class Device
    {
        public const int TEMPLATE_SIZE = 384;
        public const int FINGER_SIZE = TEMPLATE_SIZE * 2;

        private static readonly ConcurrentDictionary<string, Device> devices = new ConcurrentDictionary<string, Device>();

        private int clock = (int)((DateTime.Now.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond);
        private DateTime clockSetAt = DateTime.UtcNow;

        public readonly SortedDictionary<uint, (BSSDK.BS2UserHdr Header, byte[] Templates)> Users = new SortedDictionary<uint, (BSSDK.BS2UserHdr, byte[])>();
        public readonly List<BSSDK.BSLogRecordEx> Log = new List<BSSDK.BSLogRecordEx>();
        /// <summary>The events that real-time reads have not taken yet</summary>
        public readonly List<BSSDK.BSLogRecord> Cache = new List<BSSDK.BSLogRecord>();
        /// <summary>Where BS_ReadNextLogEx goes on</summary>
        public int LogRead;
        public readonly Dictionary<int, BSSDK.BSTimeScheduleEx> Schedules = new Dictionary<int, BSSDK.BSTimeScheduleEx>();
        public readonly Dictionary<int, BSSDK.BSAccessGroupEx> AccessGroups = new Dictionary<int, BSSDK.BSAccessGroupEx>();
        public bool RelayClosed = true;
        public string Firmware = "1.0";
        public string Config = string.Empty;
        public (uint Number, int CustomId)? Card;
        public byte[] Finger;

        /// <summary>
        /// The one terminal at that address, made on first use
        /// </summary>
        public static Device At(string ip)
        {
            return devices.GetOrAdd(ip, _ => new Device());
        }

        public static bool Exists(string ip)
        {
            return devices.ContainsKey(ip);
        }

        /// <summary>
        /// The clock, in seconds since 1970, running on from where it was set
        /// </summary>
        public int Time
        {
            get { return clock + (int)(DateTime.UtcNow - clockSetAt).TotalSeconds; }
            set { clock = value; clockSetAt = DateTime.UtcNow; }
        }

        /// <summary>
        /// Stores, or replaces, a user with numOfFinger fingers of the template data
        /// </summary>
        public void Enroll(BSSDK.BS2UserHdr header, byte[] templateData)
        {
            byte[] templates = new byte[header.numOfFinger * FINGER_SIZE];
            Array.Copy(templateData, templates, Math.Min(templates.Length, templateData.Length));
            Users[header.ID] = (header, templates);
        }

        public (uint Number, int CustomId)? TakeCard()
        {
            var card = Card;
            Card = null;
            return card;
        }

        public void ShowCard(uint number, int customId)
        {
            Card = (number, customId);
        }

        /// <summary>
        /// Places a finger of TEMPLATE_SIZE template bytes on the sensor, where it stays until replaced
        /// </summary>
        public void PlaceFinger(byte[] template)
        {
            Finger = template;
        }

        /// <summary>
        /// A person identifies: logs and caches Identify Success for an enrolled ID, else Identify Fail with user 0
        /// </summary>
        public void Identify(uint userID, ushort tnaEvent)
        {
            bool enrolled = Users.ContainsKey(userID);
            byte eventType = (byte)(enrolled ? LogsEnum.BS_EVENT_IDENTIFY_SUCCESS : LogsEnum.BS_EVENT_IDENTIFY_FAIL);
            uint id = enrolled ? userID : 0;
            int time = Time;
            lock (this)
            {
                Log.Add(new BSSDK.BSLogRecordEx { eventType = eventType, tnaEvent = tnaEvent, eventTime = time, userID = id });
                Cache.Add(new BSSDK.BSLogRecord { eventType = eventType, tnaEvent = tnaEvent, eventTime = time, userID = id });
            }
        }
    }
}
