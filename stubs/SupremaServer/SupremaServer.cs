// Stand-in, not the real thing: SupremaServer, the program's server to which BioStation 2 terminals connect in server
// mode, and through which the connector hands on its jobs. A server that commands other machines is not rebuilt: each
// job here works directly on the stand-in terminal at the given IP (Device.At), the one a direct BSSDK connection reaches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SupremaServer
{
    public class DayScheduleBlock
    {
        public DayScheduleBlock(DayOfWeek day, DateTime startHour, DateTime stopHour)
        {
            Day = day;
            StartHour = startHour;
            StopHour = stopHour;
        }

        public DayOfWeek Day { get; }
        public DateTime StartHour { get; }
        public DateTime StopHour { get; }
    }

    public class DayScheduleBlockCollection : List<DayScheduleBlock>
    {
    }

    public class SupremaServer
    {
        public bool startServer;

        public void startService()
        {
            startServer = true;
        }

        public bool checkConnect(string ip)
        {
            return startServer && Device.Exists(ip);
        }

        public bool Restart(string ip)
        {
            return Device.Exists(ip);
        }

        public bool ClearLog(string ip)
        {
            Device device = Device.At(ip);
            lock (device) device.Log.Clear();
            return true;
        }

        public bool ClearAllData(string ip)
        {
            Device.At(ip).Users.Clear();
            return ClearLog(ip);
        }

        public bool SetDeviceTime(string ip, int timeZoneGMT)
        {
            Device.At(ip).Time = (int)(DateTime.UtcNow.AddHours(timeZoneGMT) - new DateTime(1970, 1, 1)).TotalSeconds;
            return true;
        }

        public bool PerformSetUserInfo(string ip, int enrollNumber, string name, int password, bool enabled, int privilege,
                                       uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup)
        {
            BSSDK.BS2UserHdr user = new BSSDK.BS2UserHdr
            {
                ID = (uint)enrollNumber, name = new ushort[48], department = new ushort[48], password = new ushort[16],
                duress = new byte[10], reserved = new byte[2], fingerType = new byte[10], reserved1 = new byte[2],
                fingerChecksum = new uint[10], faceChecksum = new uint[5], reserved2 = new uint[10],
                numOfFinger = (ushort)numberOfFingers, disabled = (byte)(enabled ? 0 : 1), adminLevel = (byte)privilege,
                cardID = RFIDCardnumber, customID = (byte)cardCustomID, accessGroupMask = 0xffffff00 | (byte)scheduleGroup
            };
            byte[] nameBytes = Encoding.Unicode.GetBytes(name);
            Buffer.BlockCopy(nameBytes, 0, user.name, 0, nameBytes.Length);
            byte[] passwordBytes = Encoding.Unicode.GetBytes(password.ToString());
            Buffer.BlockCopy(passwordBytes, 0, user.password, 0, passwordBytes.Length);
            Device.At(ip).Enroll(user, templates);
            return true;
        }

        public DataTable BuildAllUserInfoTable(string ip, bool getFingerPrints)
        {
            DataTable users = AccessUtils.AccessUtils.GenerateUserInformationTable();
            foreach (var user in Device.At(ip).Users.Values)
            {
                AddUser(users, user, getFingerPrints);
            }
            return users;
        }

        /// <summary>
        /// The user's table; throws for an unknown ID
        /// </summary>
        public DataTable ReadUser(string ip, uint ID)
        {
            DataTable users = AccessUtils.AccessUtils.GenerateUserInformationTable();
            AddUser(users, Device.At(ip).Users[ID], true);
            return users;
        }

        private static void AddUser(DataTable users, (BSSDK.BS2UserHdr Header, byte[] Templates) user, bool withFingers)
        {
            DataTable fingers = AccessUtils.AccessUtils.GenerateFingerTable();
            for (int i = 0; withFingers && i < user.Header.numOfFinger; i++)
            {
                fingers.Rows.Add(i, string.Empty, Device.FINGER_SIZE, user.Templates.Skip(i * Device.FINGER_SIZE).Take(Device.FINGER_SIZE).ToArray());
            }
            string name = new string(user.Header.name.Select(c => (char)c).ToArray()).TrimEnd('\0');
            users.Rows.Add(user.Header.ID, name, string.Empty, user.Header.adminLevel, user.Header.disabled == 0, user.Header.cardID.ToString(),
                           fingers, true, user.Header.customID, new DataTable(), new DataTable());
        }

        public bool DeleteEnrollData(string ip, int enrollNumber, int backupNumber)
        {
            return Device.At(ip).Users.Remove((uint)enrollNumber);
        }

        public bool SetUserGroup(string ip, int enrollNumber, string idGroup, int userGroup)
        {
            Device device = Device.At(ip);
            if (!device.Users.TryGetValue((uint)enrollNumber, out var user)) return false;
            user.Header.accessGroupMask = (user.Header.accessGroupMask & ~(0xffu << (8 * userGroup))) | ((uint)Convert.ToByte(idGroup) << (8 * userGroup));
            device.Users[user.Header.ID] = user;
            return true;
        }

        public string FirmwareVersion(string ip)
        {
            return Device.At(ip).Firmware;
        }

        /// <summary>
        /// The terminal's Identify Success records
        /// </summary>
        public DataTable GetGeneralLogData(string ip)
        {
            DataTable logs = AccessUtils.AccessUtils.GenerateGeneralLogTable();
            Device device = Device.At(ip);
            lock (device)
            {
                foreach (BSSDK.BSLogRecordEx log in device.Log.Where(log => log.eventType == (byte)LogsEnum.BS_EVENT_IDENTIFY_SUCCESS))
                {
                    logs.Rows.Add(log.userID.ToString(), 0, 0, 0, new DateTime(1970, 1, 1).AddSeconds(log.eventTime), "-1", (int)log.tnaEvent);
                }
            }
            return logs;
        }

        /// <summary>
        /// Opens the relay, and closes it again after the delay
        /// </summary>
        public bool UnlockDoor(string ip, int delay, int doorNumber)
        {
            Device device = Device.At(ip);
            device.RelayClosed = false;
            Task.Delay(Math.Max(delay, 0)).ContinueWith(_ => device.RelayClosed = true);
            return true;
        }

        public bool SetTZInfo(string ip, int timeZoneNumber, Hashtable weekTimeZone, uint serialNumber)
        {
            BSSDK.BSTimeScheduleEx schedule = new BSSDK.BSTimeScheduleEx
            {
                scheduleID = timeZoneNumber, name = new byte[30], timeCode = new BSSDK.BSTimeCodeEx[9], holiday = new int[2]
            };
            Encoding.ASCII.GetBytes("AccessTZ_" + timeZoneNumber).CopyTo(schedule.name, 0);

            foreach (DayOfWeek day in weekTimeZone.Keys)
            {
                schedule.timeCode[(int)day].codeElement = new BSSDK.BSTimeCodeElemEx[5];
                ((DayScheduleBlockCollection)weekTimeZone[day])
                    .Select(block => new BSSDK.BSTimeCodeElemEx
                    {
                        startTime = (ushort)(block.StartHour.Hour * 60 + block.StartHour.Minute),
                        endTime = (ushort)(block.StopHour.Hour * 60 + block.StopHour.Minute)
                    })
                    .ToArray().CopyTo(schedule.timeCode[(int)day].codeElement, 0);
            }

            Device.At(ip).Schedules[timeZoneNumber] = schedule;
            return SetGroupTZ(ip, timeZoneNumber, new ArrayList { timeZoneNumber }, serialNumber);
        }

        public bool SetGroupTZ(string ip, int groupId, ArrayList timeZoneIds, uint serialNumber)
        {
            BSSDK.BSAccessGroupEx group = new BSSDK.BSAccessGroupEx
            {
                groupID = groupId, name = Encoding.Unicode.GetBytes("AccessGroup_" + groupId), numOfReader = 1,
                readerID = new uint[32], scheduleID = new int[32]
            };
            group.readerID[0] = serialNumber;
            timeZoneIds.CopyTo(group.scheduleID);
            Device.At(ip).AccessGroups[groupId] = group;
            return true;
        }

        /// <summary>
        /// "card;customId" of the card shown, "-1" when none
        /// </summary>
        public string ReadCard(string ip)
        {
            var card = Device.At(ip).TakeCard();
            return card == null ? "-1" : card.Value.Number + ";" + card.Value.CustomId;
        }

        /// <summary>
        /// Two scans of the placed finger, null when none
        /// </summary>
        public byte[] StartEnroll(string ip, int userId, int fingerID)
        {
            byte[] finger = Device.At(ip).Finger;
            return finger == null ? null : finger.Concat(finger).ToArray();
        }

        public string ReadSystemInfo(string ip)
        {
            Device device = Device.At(ip);
            return "Firmware: " + device.Firmware + "\nUsers: " + device.Users.Count
                 + "\nFingerprints: " + device.Users.Values.Sum(user => user.Header.numOfFinger) + "\nLogs: " + device.Log.Count;
        }

        public string ReadConfig(string ip)
        {
            return Device.At(ip).Config;
        }

        public bool SetConfigurations(string ip, bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway,
                                      string subnetMask, string serverIP, string port)
        {
            Device.At(ip).Config = "DHCP: " + dhcp + "\nUse server: " + useServer + "\nSync time: " + syncTime + "\nIP: " + ipAddress
                                 + "\nGateway: " + gateway + "\nSubnet mask: " + subnetMask + "\nServer IP: " + serverIP + "\nPort: " + port;
            return true;
        }
    }
}
