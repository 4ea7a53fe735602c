// Stand-in, not the real thing: BSSDK, the program's wrapper of Suprema's native BioStar SDK, which talks to a
// BioStation 2 terminal over TCP. Neither the SDK nor a terminal can be had here. Written from the connector's calls
// only: each function works on the stand-in terminal (Device) that its handle is bound to, and answers 0 on success,
// otherwise a negative ErrorCode.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SupremaServer
{
    /// <summary>
    /// Keeps each terminal's state in memory instead of talking to hardware: BS_OpenSocket binds a
    /// new handle to the Device that Device.At gives for the address, and every later call looks
    /// that handle up, answering BS_SDK_ERROR_INVALID_HANDLE once BS_CloseSocket has removed it or
    /// if it was never opened.
    /// </summary>
    public enum ErrorCode
    {
        BS_SDK_ERROR_INVALID_PARAM = -1,
        BS_SDK_ERROR_INVALID_HANDLE = -2,
        BS_SDK_ERROR_NOT_FOUND = -3
    }

    public enum LogsEnum : byte
    {
        BS_EVENT_SCAN_SUCCESS,
        BS_EVENT_ENROLL_FP_BAD_FINGER,
        BS_EVENT_ENROLL_FP_SUCCESS,
        BS_EVENT_ENROLL_FP_FAIL,
        BS_EVENT_ENROLL_FP_CANCELED,
        BS_EVENT_VERIFY_FP_BAD_FINGER,
        BS_EVENT_VERIFY_SUCCESS,
        BS_EVENT_VERIFY_FAIL,
        BS_EVENT_VERIFY_CANCELED,
        BS_EVENT_VERIFY_NO_FINGER,
        BS_EVENT_IDENTIFY_FP_BAD_FINGER,
        BS_EVENT_IDENTIFY_SUCCESS,
        BS_EVENT_IDENTIFY_FAIL,
        BS_EVENT_IDENTIFY_CANCELED,
        BS_EVENT_IDENTIFY_SUCCESS_BIO_CARD,
        BS_EVENT_IDENTIFY_SUCCESS_BIO_CARD_PIN,
        BS_EVENT_DELETE_FP_BAD_FINGER,
        BS_EVENT_DELETE_SUCCESS,
        BS_EVENT_DELETE_FAIL,
        BS_EVENT_DELETE_ALL,
        BS_EVENT_VERIFY_SUCCESS_DURESS,
        BS_EVENT_IDENTIFY_SUCCESS_DURESS,
        BS_EVENT_TAMPER_ON,
        BS_EVENT_TAMPER_OFF,
        BS_EVENT_SYSTEM_STARTED,
        BS_EVENT_IDENTIFY_NOT_GRANTED,
        BS_EVENT_VERIFY_NOT_GRANTED,
        BS_EVENT_IDENTIFY_LIMIT_COUNT,
        BS_EVENT_IDENTIFY_LIMIT_TIME,
        BS_EVENT_IDENTIFY_DISABLED,
        BS_EVENT_IDENTIFY_EXPIRED,
        BS_EVENT_ANTI_PASSBACK_FAILED,
        BS_EVENT_ENTRACNCE_LIMIT_COUNT,
        BS_EVENT_ENTRACNCE_TIME_INTERVAL,
        BS_EVENT_INVALID_AUTH_MODE,
        BS_EVENT_EXPIRED_USER,
        BS_EVENT_ACCESS_NOT_GRANTED,
        BS_EVENT_DOOR_OPEN_EVENT_CODE_0,
        BS_EVENT_DOOR_CLOSE_EVENT_CODE_0,
        BS_EVENT_DOOR_OPEN_EVENT_CODE_1,
        BS_EVENT_DOOR_CLOSE_EVENT_CODE_1,
        BS_EVENT_DOOR_OPEN_FORCE_EVENT_CODE_0,
        BS_EVENT_DOOR_OPEN_FORCE_EVENT_CODE_1,
        BS_EVENT_DOOR_OPEN_HELD_EVENT_CODE_0,
        BS_EVENT_DOOR_OPEN_HELD_EVENT_CODE_1,
        BS_EVENT_DOOR_RELAY_ON_EVENT_CODE_0,
        BS_EVENT_DOOR_RELAY_ON_EVENT_CODE_1,
        BS_EVENT_TIMEOUT,
        BS_EVENT_DETECT_INPUT_EVENT_CODE_0,
        BS_EVENT_DETECT_INPUT_EVENT_CODE_1,
        BS_EVENT_DETECT_INPUT_OEM_EVENT_CODE_0,
        BS_EVENT_DETECT_INPUT_OEM_EVENT_CODE_1,
        BS_EVENT_DETECT_SLAVE_INPUT_0_0,
        BS_EVENT_DETECT_SLAVE_INPUT_0_1,
        BS_EVENT_DETECT_SLAVE_INPUT_0_2,
        BS_EVENT_DETECT_SLAVE_INPUT_0_3,
        BS_EVENT_DETECT_SLAVE_INPUT_1_0,
        BS_EVENT_DETECT_SLAVE_INPUT_1_1,
        BS_EVENT_DETECT_SLAVE_INPUT_1_2,
        BS_EVENT_DETECT_SLAVE_INPUT_1_3,
        BS_EVENT_DETECT_SLAVE_INPUT_2_0,
        BS_EVENT_DETECT_SLAVE_INPUT_2_1,
        BS_EVENT_DETECT_SLAVE_INPUT_2_2,
        BS_EVENT_DETECT_SLAVE_INPUT_2_3,
        BS_EVENT_DETECT_SLAVE_INPUT_3_0,
        BS_EVENT_DETECT_SLAVE_INPUT_3_1,
        BS_EVENT_DETECT_SLAVE_INPUT_3_2,
        BS_EVENT_DETECT_SLAVE_INPUT_3_3,
        BS_EVENT_LOCKED,
        BS_EVENT_UNLOCKED,
        BS_EVENT_SET_TIME,
        BS_EVENT_CONNECTED,
        BS_EVENT_DISCONNECTED,
        BS_EVENT_SERVER_CONNECTED,
        BS_EVENT_SERVER_DISCONNECTED,
        BS_EVENT_LINK_CONNECTED,
        BS_EVENT_LINK_DISCONNECTED,
        BS_EVENT_IP_INITIALIZED,
        BS_EVENT_IP_BY_DHCP_INITIALIZED,
        BS_EVENT_IP_BY_DHCP_SUCCEED
    }

    public static class BSSDK
    {
        public const int MAX_LOG_READ = 21845;
        public const int MAX_LOG_CACHE = 128;

        private const int INVALID_HANDLE = (int)ErrorCode.BS_SDK_ERROR_INVALID_HANDLE;
        private const int NOT_FOUND = (int)ErrorCode.BS_SDK_ERROR_NOT_FOUND;

        private static readonly ConcurrentDictionary<int, Device> handles = new ConcurrentDictionary<int, Device>();
        private static int lastHandle;

        [StructLayout(LayoutKind.Sequential)]
        public struct BS2UserHdr
        {
            public uint ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public ushort[] name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public ushort[] department;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public ushort[] password;
            public ushort numOfFinger;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public byte[] duress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] reserved;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public byte[] fingerType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] reserved1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public uint[] fingerChecksum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public uint[] faceChecksum;
            public byte adminLevel;
            public ushort securityLevel;
            public byte disabled;
            public byte bypassCard;
            public byte authMode;
            public uint startDateTime;
            public uint expireDateTime;
            public uint cardID;
            public byte customID;
            public uint accessGroupMask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public uint[] reserved2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSLogRecord
        {
            public byte eventType;
            public ushort tnaEvent;
            public int eventTime;
            public uint userID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSLogRecordEx
        {
            public byte eventType;
            public ushort tnaEvent;
            public int eventTime;
            public uint userID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSSysInfoConfig
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] firmwareVersion;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeCodeElemEx
        {
            public ushort startTime;
            public ushort endTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeCodeEx
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public BSTimeCodeElemEx[] codeElement;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeScheduleEx
        {
            public int scheduleID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)] public byte[] name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)] public BSTimeCodeEx[] timeCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public int[] holiday;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSAccessGroupEx
        {
            public int groupID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 26)] public byte[] name;
            public int numOfReader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public uint[] readerID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public int[] scheduleID;
        }

        /// <summary>
        /// The stub does no setup and always answers 0, where the real SDK initializes its native
        /// library before any other call.
        /// </summary>
        public static int BS_InitSDK()
        {
            return 0;
        }

        /// <summary>
        /// No connection is made here, so an unreachable terminal still gives success; only the
        /// address format and port range are checked, unlike the real SDK, which fails when the TCP
        /// connection cannot be opened.
        /// </summary>
        public static int BS_OpenSocket(string ipAddr, int port, ref int handle)
        {
            if (!IPAddress.TryParse(ipAddr, out _) || port < 1 || port > 65535) return (int)ErrorCode.BS_SDK_ERROR_INVALID_PARAM;
            handle = Interlocked.Increment(ref lastHandle);
            handles[handle] = Device.At(ipAddr);
            return 0;
        }

        public static int BS_CloseSocket(int handle)
        {
            return handles.TryRemove(handle, out _) ? 0 : INVALID_HANDLE;
        }

        /// <summary>
        /// The timeout argument is ignored in this stub, whereas the real SDK applies it to later
        /// communication on the handle.
        /// </summary>
        public static int BS_SetDefaultTimeout(int handle, int timeout)
        {
            return handles.ContainsKey(handle) ? 0 : INVALID_HANDLE;
        }

        /// <summary>
        /// Nothing is reset in this stub: the handle is only checked, while the real SDK resets the
        /// terminal.
        /// </summary>
        public static int BS_Reset(int handle)
        {
            return handles.ContainsKey(handle) ? 0 : INVALID_HANDLE;
        }

        public static int BS_SetTime(int handle, int timeVal)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            device.Time = timeVal;
            return 0;
        }

        public static int BS_GetTime(int handle, ref int timeVal)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            timeVal = device.Time;
            return 0;
        }

        public static int BS_EnrollUserBioStation2(int handle, IntPtr userHdr, byte[] templateData)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            device.Enroll(Marshal.PtrToStructure<BS2UserHdr>(userHdr), templateData);
            return 0;
        }

        public static int BS_GetUserBioStation2(int handle, uint ID, IntPtr userHdr, byte[] templateData)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            if (!device.Users.TryGetValue(ID, out var user)) return NOT_FOUND;
            Marshal.StructureToPtr(user.Header, userHdr, false);
            Array.Copy(user.Templates, templateData, Math.Min(user.Templates.Length, templateData.Length));
            return 0;
        }

        public static int BS_GetUserDBInfo(int handle, ref int numOfUser, ref int numOfTemplate)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            numOfUser = device.Users.Count;
            numOfTemplate = device.Users.Values.Sum(user => user.Header.numOfFinger);
            return 0;
        }

        public static int BS_GetAllUserInfoBioStation2(int handle, IntPtr userHdr, ref int numOfUser)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            numOfUser = Write(device.Users.Values.Select(user => user.Header), userHdr);
            return numOfUser == 0 ? NOT_FOUND : 0;
        }

        public static int BS_DeleteUser(int handle, uint ID)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            return device.Users.Remove(ID) ? 0 : NOT_FOUND;
        }

        public static int BS_DeleteAllUser(int handle)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            device.Users.Clear();
            return 0;
        }

        public static int BS_GetLogCount(int handle, ref int numOfLog)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            lock (device) numOfLog = device.Log.Count;
            return 0;
        }

        /// <summary>
        /// startTime and endTime are ignored here, so every stored record is returned in
        /// MAX_LOG_READ batches, whereas the real SDK reads only logs within the given time range.
        /// </summary>
        public static int BS_ReadLogEx(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            device.LogRead = 0;
            return BS_ReadNextLogEx(handle, startTime, endTime, ref numOfLog, logRecord);
        }

        public static int BS_ReadNextLogEx(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            lock (device)
            {
                numOfLog = Write(device.Log.Skip(device.LogRead).Take(MAX_LOG_READ), logRecord);
                device.LogRead += numOfLog;
            }
            return 0;
        }

        public static int BS_ReadLogCache(int handle, ref int numOfLog, IntPtr logRecord)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            lock (device)
            {
                numOfLog = Write(device.Cache.Take(MAX_LOG_CACHE), logRecord);
                device.Cache.RemoveRange(0, numOfLog);
            }
            return 0;
        }

        public static int BS_DeleteLog(int handle, int numOfLog, ref int numOfDeletedLog)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            lock (device)
            {
                numOfDeletedLog = numOfLog == 0 ? device.Log.Count : Math.Min(numOfLog, device.Log.Count);
                device.Log.RemoveRange(0, numOfDeletedLog);
            }
            return 0;
        }

        /// <summary>
        /// deviceIndex and relayIndex are ignored in this stub, so one flag per terminal stands for
        /// all relays, whereas the real SDK switches the relay those indexes select.
        /// </summary>
        public static int BS_RelayControlEx(int handle, int deviceIndex, int relayIndex, bool closed)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            device.RelayClosed = closed;
            return 0;
        }

        public static int BS_AddTimeScheduleEx(int handle, IntPtr schedule)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            BSTimeScheduleEx timeSchedule = Marshal.PtrToStructure<BSTimeScheduleEx>(schedule);
            device.Schedules[timeSchedule.scheduleID] = timeSchedule;
            return 0;
        }

        public static int BS_DeleteTimeScheduleEx(int handle, int ID)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            return device.Schedules.Remove(ID) ? 0 : NOT_FOUND;
        }

        public static int BS_AddAccessGroupEx(int handle, IntPtr group)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            BSAccessGroupEx accessGroup = Marshal.PtrToStructure<BSAccessGroupEx>(group);
            device.AccessGroups[accessGroup.groupID] = accessGroup;
            return 0;
        }

        public static int BS_DeleteAccessGroupEx(int handle, int ID)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            return device.AccessGroups.Remove(ID) ? 0 : NOT_FOUND;
        }

        public static int BS_ReadCardIDEx(int handle, ref uint cardID, ref int customID)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            var card = device.TakeCard();
            if (card == null) return NOT_FOUND;
            (cardID, customID) = card.Value;
            return 0;
        }

        public static int BS_ScanTemplate(int handle, byte[] templateData)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            if (device.Finger == null) return NOT_FOUND;
            Array.Copy(device.Finger, templateData, Device.TEMPLATE_SIZE);
            return 0;
        }

        public static int BS_ReadSysInfoConfig(int handle, IntPtr sysInfo)
        {
            if (!handles.TryGetValue(handle, out Device device)) return INVALID_HANDLE;
            byte[] version = Encoding.ASCII.GetBytes(device.Firmware);
            Array.Resize(ref version, 32);
            Marshal.StructureToPtr(new BSSysInfoConfig { firmwareVersion = version }, sysInfo, false);
            return 0;
        }

        /// <summary>
        /// Writes the records one after another from the given address on, and counts them
        /// </summary>
        private static int Write<T>(IEnumerable<T> records, IntPtr to)
        {
            int count = 0;
            foreach (T record in records)
            {
                Marshal.StructureToPtr(record, to + count++ * Marshal.SizeOf<T>(), false);
            }
            return count;
        }
    }
}
