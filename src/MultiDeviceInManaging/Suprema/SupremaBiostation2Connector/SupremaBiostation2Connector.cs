/*
 * Drives a Suprema BioStation 2 terminal for the DeviceConnection framework in one of two modes.
 * When _supremaMode is SUPREMA_MODE_SERVER, most operations are forwarded, keyed by the device IP,
 * to a shared SupremaServer whose service is started on demand. Otherwise the class talks to the
 * terminal itself through BSSDK calls on a socket handle that ConnectEthernet opens. In direct
 * mode a System.Timers timer polls the terminal's log cache and raises UserVerify for each punch;
 * methods such as PerformSetUserInfo, GetGeneralLogData and SetTZInfo stop that timer before their
 * SDK exchange and restart it afterwards, on failure too, because the callback uses the same
 * _handle. User records cross the native boundary as BS2UserHdr structures marshalled through
 * unmanaged memory, with fingerprints as 768-byte blocks built from two 384-byte scans, and errors
 * caught inside the try blocks are reported through _lastError and ErrorConnectingDevice rather
 * than thrown.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using SupremaServer;
using DeviceConnections;
using AccessUtils;

namespace SupremaBiostation2Connector
{
    /// <summary>
    /// SupremaBiostation2Connector
    /// </summary>
    [Serializable]
    public class SupremaBiostation2Connector : DeviceConnection
    {
        /// <summary>
        /// Bytes in one scanned template as filled by BS_ScanTemplate. Each finger is stored as two
        /// scans, so every per-finger block elsewhere in the class is TEMPLATE_SIZE * 2 = 768
        /// bytes.
        /// </summary>
        private const int TEMPLATE_SIZE = 384;
        /// <summary>
        /// Sizes the per-finger arrays of BS2UserHdr (duress, fingerType, fingerChecksum,
        /// reserved2) and also serves as the attempt limit in GetNewHandle. Template buffers sized
        /// BS_MAX_TEMPLATE_PER_USER * TEMPLATE_SIZE hold 3840 bytes, which is exactly five 768-byte
        /// finger blocks.
        /// </summary>
        public const int BS_MAX_TEMPLATE_PER_USER = 10;
        /// <summary>
        /// Number of BS_ScanTemplate calls per enrolment in StartEnroll and StartEnrollWithReturn;
        /// the scans are placed back to back in one 768-byte block.
        /// </summary>
        private const int NUMBER_OF_SCANS = 2;
        /// <summary>
        /// Only written to the log when opening the socket fails in ConnectEthernet.
        /// </summary>
        private const int _deviceTypeSuprema = 6;
        private const string ACCESS_GROUP_NAME = "AccessGroup";
        private const string ACCESS_TZ_NAME = "AccessTZ";

        /// <summary>
        /// Socket handle filled by BS_OpenSocket in GetNewHandle, with 0 meaning no open socket.
        /// Every direct-mode SDK call passes this same value, including the timer callback that
        /// runs on a thread-pool thread.
        /// </summary>
        private int _handle;
        /// <summary>
        /// Polling timer for the terminal's log cache: created in LoadInitialData, started by
        /// ConnectEthernet in direct mode, and paused around SDK exchanges through
        /// StopRealTimeReads and StartRealTimeReads.
        /// </summary>
        private System.Timers.Timer _realTimeLog;
        /// <summary>
        /// Polling period in milliseconds; the constructor replaces zero or negative values with
        /// 1500, so it is always positive.
        /// </summary>
        private int _intervalTimerRealTime;

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="idDevice">device's IDDevice</param>
        /// <param name="name">device's name</param>
        /// <param name="location">device's location</param>
        /// <param name="ip">device's IP</param>
        /// <param name="port">device's port</param>
        /// <param name="serialNumber">the SN to connect to</param>
        public SupremaBiostation2Connector(string idDevice, string name, string location, uint serialNumber,
                                    string ip, int port, int intervalRealTime, int supremaMode, SupremaServer.SupremaServer supremaServer,
                                   bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated,
                                    bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
            : base(idDevice, name, location, serialNumber, ip, port, intervalRealTime, supremaMode, supremaServer,
                    timeDevice, accessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards)
        {
            // No socket is open until ConnectEthernet calls GetNewHandle.
            this._handle = 0;

            // System.Timers.Timer rejects an Interval of zero or less, so a non-positive setting
            // falls back to 1500 ms before the timer is built.
            if (intervalRealTime <= 0)
                intervalRealTime = 1500;

            this._intervalTimerRealTime = intervalRealTime;

            // LoadInitialData reads _intervalTimerRealTime, so the field has to be assigned before
            // this call.
            this.LoadInitialData();

            this._timeTrackDeviceType = TimeTrackDevicesType.SUPREMA_BIOSTATION2;

            this._deviceType = DevicesType.SUPREMA_BIOSTATION2;

            // The initialisation flag is static on DeviceConnection, so only the first connector
            // built in the process initialises the library and later instances skip it. If
            // initialisation fails here the flag stays false, and ConnectEthernet tries again.
            if (!DeviceConnection._supremaInitSDK)
            {
                this.InitSDK();
            }
        }

        #endregion Constructor

        #region Private, internal and protected methods

        /// <summary>
        /// Creates the polling timer and attaches its handler without starting it. AutoReset keeps
        /// its default of true, so once started the timer fires every _intervalTimerRealTime
        /// milliseconds until StopRealTimeReads is called.
        /// </summary>
        void LoadInitialData()
        {
            this._realTimeLog = new System.Timers.Timer();
            this._realTimeLog.Interval = this._intervalTimerRealTime;
            this._realTimeLog.Elapsed += new System.Timers.ElapsedEventHandler(this._realTimeLog_Elapsed);
        }

        /// <summary>
        /// Runs on a thread-pool thread on each tick and turns entries from the terminal's log
        /// cache into UserVerify events. The unmanaged buffer has room for 128 BSLogRecord
        /// structures, and the loop walks numberOfRecords of them as set by BS_ReadLogCache.
        /// </summary>
        void _realTimeLog_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                IntPtr log = Marshal.AllocHGlobal(128 * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)));

                int numberOfRecords = 0;

                int result = BSSDK.BS_ReadLogCache(_handle, ref numberOfRecords, log);

                for (int i = 0; i < numberOfRecords; i++)
                {
                    // Record i starts i structure sizes past the start of the buffer;
                    // PtrToStructure copies it into a managed struct so it can be read after the
                    // buffer is freed.
                    BSSDK.BSLogRecord record = (BSSDK.BSLogRecord)Marshal.PtrToStructure(new IntPtr(log.ToInt64() + (i * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)))), typeof(BSSDK.BSLogRecord));

                    // Records with userID 0 are not tied to a user and produce no event.
                    if (record.userID != 0)
                    {
                        // eventTime is read as seconds since 1970-01-01 with no time-zone
                        // conversion, so 86400 becomes 1970-01-02 00:00.
                        DateTime dtEventDate = new DateTime(1970, 1, 1).AddSeconds(record.eventTime);

                        // eventType and tnaEvent are widened to int; the values 1, "-1", "-1" and
                        // -1 are passed unchanged on every event.
                        this.UserVerify(this, new DeviceConnVerifyEventArgs(this._idDevice, _name, _ip
                            , Convert.ToInt32(record.userID), Convert.ToInt32(record.eventType), dtEventDate, 1, "-1", "-1", Convert.ToInt32(record.tnaEvent), -1));
                    }
                }

                // Freed only after every record has been copied out, since PtrToStructure reads
                // directly from this block.
                Marshal.FreeHGlobal(log);
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by a UserVerify handler, is logged with the
                // device name and swallowed; the timer keeps firing on its next interval.
                LogMessage("Error _realTimeLog_Elapsed on device" + _name, ex);
            }
        }

        #endregion Private, internal and protected methods

        #region DeviceConnection members

        /// <summary>
        /// Initialises the native SDK once per process. It returns true at once when the shared
        /// flag is already set; otherwise it calls BS_InitSDK and sets the flag only on a zero
        /// result. A failure is logged and returns false, and the flag stays false so the next
        /// caller tries again.
        /// </summary>
        override public bool InitSDK()
        {
            int result = 0;

            if (DeviceConnection._supremaInitSDK) return true;

            result = BSSDK.BS_InitSDK();

            if (result != 0)
            {
                LogMessage("BSSDK.BS_InitSDK:  " + result);
                return false;
            }
            else
            {
                DeviceConnection._supremaInitSDK = true;
                return true;
            }
        }

        /// <summary>
        /// Connects to a device
        /// </summary>
        /// <returns></returns>
        override public bool ConnectEthernet()
        {
            int result = 0;

            try
            {
                
                // Covers the case where the constructor's initialisation failed; the return value
                // of InitSDK is not checked here, and the method goes on to connect either way.
                if (DeviceConnection._supremaInitSDK == false)
                {
                    LogMessage("ConnectEthernet: InitSDK();  ");
                    InitSDK();
                }

                // In server mode no socket is opened and the polling timer is not started: the
                // shared SupremaServer service is started if it is not running, and the connector
                // is marked connected at once.
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    this._connected = true;
                    this.ConnectedDevice(this, this._idDevice);

                    return true;
                }
                

                // GetNewHandle throws on any non-zero BS_OpenSocket result, and that exception
                // lands in the outer catch; when it returns normally, _handle holds the open
                // socket.
                result = this.GetNewHandle();

                if (result != 0)
                {
                    LogMessage("_serialNumber:  " + _serialNumber);
                    LogMessage("_deviceTypeSuprema:  " + _deviceTypeSuprema);
                    LogMessage("BSSDK.BS_SetDeviceID:  " + result);

                    throw new Exception();
                }

                // A failure to set the SDK default timeout to 16000 is only logged, whether it
                // shows up as a result code or as an exception, and the connection still counts as
                // established.
                try {
                    
                     result = BSSDK.BS_SetDefaultTimeout(_handle, 16000);
                     if (result != 0)
                     {
                         LogMessage("Error BS_SetDefaultTimeout:  result= " + result);
                     }
                } catch(Exception e) {
                    LogMessage("Error BS_SetDefaultTimeout:  exception= " + e.Message, e);
                }


                // The connected flag and event come before polling starts, and the timer starts
                // only once _handle is valid, because its callback reads the log cache through
                // that handle.
                this._connected = true;
                this.ConnectedDevice(this, this._idDevice);
                
                this.StartRealTimeReads();


                return true;
            }
            catch (Exception ex)
            {
                // Each failure here, including the exception from GetNewHandle, sets
                // ERROR_CONNECT_DEVICE and its text, raises ErrorConnectingDevice and returns
                // false; _connected keeps its previous value. The same reporting pattern, with a
                // method-specific error code, closes most methods below.
                LogMessage("error connect ethernet", ex);
                this._lastError = LastError.ERROR_CONNECT_DEVICE;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip,
                                                DateTime.Now, this._lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Connects to a device through COM channel
        /// </summary>
        /// <returns>true/false</returns>
        override public bool ConnectCOM()
        {
            // The thrown exception always lands in the catch, so this method always reports
            // ERROR_OPERATION through ErrorConnectingDevice and returns false.
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Disconnects from the device
        /// </summary>
        /// <returns>true/false</returns>
        override public bool Disconnect()
        {
            try
            {
                // Server mode returns true without closing anything, leaving _connected unchanged
                // and raising no DisconnectedDevice event.
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    return true;
                }

                // Only a zero result from BS_CloseSocket counts as disconnected. Any other value
                // goes to the catch, which reports ERROR_DISCONNECT_DEVICE and leaves _connected
                // as it was.
                int result = BSSDK.BS_CloseSocket(_handle);

                if (result == 0)
                {
                    this._connected = false;
                    this.DisconnectedDevice(this, this._idDevice);

                    // Polling stops after the disconnect event has been raised.
                    StopRealTimeReads();

                    return true;
                }
                throw (new Exception());
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_DISCONNECT_DEVICE;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        #region Device Methods

        /// <summary>
        /// Enables/disables the device
        /// </summary>
        /// <param name="enable">true/false</param>
        /// <returns>true/false</returns>
        override public bool EnableDevice(bool enable)
        {
            try
            {
                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_ENABLE_DEVICE;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Clears all logs
        /// </summary>
        /// <returns>true/false</returns>
        override public bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                // byPeriod, startDate and endDate are not used by either path: the server call
                // receives only the IP, and the direct call deletes through BS_DeleteLog with
                // fixed arguments.
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.ClearLog(_ip);
                }
                int backupNumber = 0;

                int result = BSSDK.BS_DeleteLog(_handle, 0, ref backupNumber);

                if (result != 0)
                {
                    throw (new Exception());
                }

                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_CLEAR_LOGS;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Clears all data
        /// </summary>
        /// <returns>true/false</returns>
        override public bool ClearAllData()
        {
            try
            {
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.ClearAllData(_ip);
                }

                int backupNumber = 0, result = 0;

                // The log is deleted first, and a non-zero result aborts before BS_DeleteAllUser.
                // A failed log wipe therefore leaves every user on the terminal, while a failed
                // user wipe after a successful log wipe leaves an empty log with the users still
                // present.
                result = BSSDK.BS_DeleteLog(_handle, 0, ref backupNumber);

                if (result != 0)
                {
                    throw (new Exception());
                }

                result = BSSDK.BS_DeleteAllUser(_handle);

                if (result != 0)
                {
                    throw (new Exception());
                }

                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_CLEAR_DATA;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Sets the time of the device
        /// </summary>
        /// <param name="timeZoneGMT">the time zone, default 0</param>
        /// <returns>true/false</returns>
        override public bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {

                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.SetDeviceTime(_ip, timeZoneGMT);
                }

                // Polling is paused so the timer callback does not use _handle during BS_SetTime.
                // System.Timers.Timer.Stop does not wait for a callback that is already running,
                // and the 200 ms pause gives such a call time to finish.
                StopRealTimeReads();
                System.Threading.Thread.Sleep(200);

                // Seconds from 1970-01-01 to the local clock: ticks are 100 ns, so dividing by
                // 10,000,000 gives whole seconds. This local-time value is what the terminal
                // receives when timeZoneGMT is outside -12..12.
                int secs = (int)((DateTime.Now.Ticks - (new DateTime(1970, 1, 1)).Ticks) / 10000000);

                if (timeZoneGMT > 12 || timeZoneGMT < -12)
                    secs = (int)((DateTime.Now.Ticks - (new DateTime(1970, 1, 1)).Ticks) / 10000000);
                else
                {
                    // Local time is rebuilt without milliseconds and then shifted by the requested
                    // offset minus the machine's standard offset. BaseUtcOffset ignores daylight
                    // saving time, and only its Hours part is used, so a +05:30 zone counts as 5.
                    TimeZoneInfo tziLocalTimeZone = TimeZoneInfo.Local;
                    TimeSpan baseUtcOffset = tziLocalTimeZone.BaseUtcOffset;
                    DateTime dtCurrentDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                    // Example: on a UTC+0 machine with timeZoneGMT 1, a local 10:00:00 is sent as
                    // 11:00:00; on a UTC+2 machine with timeZoneGMT 0, 10:00 becomes 08:00.
                    dtCurrentDateTime = dtCurrentDateTime.AddHours(timeZoneGMT - baseUtcOffset.Hours);

                    secs = (int)((dtCurrentDateTime.Ticks - (new DateTime(1970, 1, 1)).Ticks) / 10000000);
                }

                // A non-zero result goes to the catch, which reports ERROR_SETTIME and returns
                // false.
                int result = BSSDK.BS_SetTime(_handle, secs);

                if (result != 0)
                    throw (new Exception());

                StartRealTimeReads();

                return true;
            }
            catch
            {
                // Polling is restarted on the failure path as well, so an error does not leave the
                // timer stopped after the pause above.
                StartRealTimeReads();
                this._lastError = LastError.ERROR_SETTIME;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Sets the information about the employee in the device
        /// </summary>
        /// <param name="enrollNumber">the employee enroll number</param>
        /// <param name="name">employee's name</param>
        /// <param name="password">employee's password</param>
        /// <param name="enabled">true/false</param>
        /// <param name="privilege">employee's privilege (0 -> normal, 1 -> admin)</param>
        /// <param name="RFIDCardnumber">employee's RFIDCardnumber</param>
        /// <param name="numberOfFingers">how many fingers the employee puts in the packet</param>
        /// <param name="templates">employee's fingerprint templates</param>
        /// <returns>true/false</returns>
        override public bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled,
                                    int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, byte[] faceTemplates)
        {
            // This overload has no schedule group and passes 255, which PerformSetUserInfo turns
            // into an accessGroupMask of 0xFFFFFFFF. faceTemplates is not forwarded.
            return this.PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, 255);
        }


        override public bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            // faceTemplates is accepted but not forwarded; scheduleGroup ends up in the low byte
            // of accessGroupMask.
            return this.PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, scheduleGroup);
        }
        

        /// <summary>
        /// Builds a BS2UserHdr from the caller's values and sends it with the template bytes
        /// through BS_EnrollUserBioStation2, pausing polling for the exchange. templates should
        /// hold numberOfFingers consecutive 768-byte blocks, the same layout StartEnrollWithReturn
        /// returns. Any exception in the body, including an index error from short input, ends in
        /// the catch, which restarts polling, records ERROR_SET_DEVICE_INFO and returns false.
        /// </summary>
        private bool PerformSetUserInfo(int enrollNumber, string name, int password, bool enabled,
                                    int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup)
        {
            try
            {
                // Server mode forwards every argument unchanged to SupremaServer, including the
                // scheduleGroup value.
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.PerformSetUserInfo(_ip, enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, scheduleGroup);
                }

                this.LogMessage("PerformSetUserInfo begin");

                StopRealTimeReads();
                System.Threading.Thread.Sleep(200);

                // An empty template array is replaced by 768 zero bytes, one finger block, so the
                // SDK always receives a buffer; numOfFinger is still taken from numberOfFingers.
                if (templates.Length == 0)
                    templates = new byte[TEMPLATE_SIZE * 2];

                int checksum = 0;

                // At most two fingers are described in the header; larger counts are logged and
                // clamped to 2, while the templates array itself is passed to the SDK unchanged.
                if (numberOfFingers > 2)
                {
                    this.LogMessage("error numberOfFingers > 2");
                    numberOfFingers = 2;
                }

                // A new struct starts with null array fields, so each array is allocated
                // explicitly before the struct is marshalled.
                SupremaServer.BSSDK.BS2UserHdr userItem = new SupremaServer.BSSDK.BS2UserHdr();
                userItem.name = new ushort[48];
                userItem.department = new ushort[48];
                userItem.password = new ushort[16];
                userItem.duress = new byte[BS_MAX_TEMPLATE_PER_USER];
                userItem.reserved = new byte[2];
                userItem.fingerType = new byte[BS_MAX_TEMPLATE_PER_USER];
                userItem.reserved1 = new byte[2];
                userItem.fingerChecksum = new uint[BS_MAX_TEMPLATE_PER_USER];
                userItem.faceChecksum = new uint[5];
                userItem.reserved2 = new uint[BS_MAX_TEMPLATE_PER_USER];

                // The name is written as UTF-16 into the 48-element ushort array, 96 bytes. A name
                // longer than 48 characters makes BlockCopy throw, and the user is not sent.
                byte[] nameBytes = Encoding.Unicode.GetBytes(name);
                Buffer.BlockCopy(nameBytes, 0, userItem.name, 0, nameBytes.Length);

                // The header stores the inverse flag: enabled true becomes disabled 0.
                if (enabled == true)
                {
                    userItem.disabled = 0;
                }
                else
                {
                    userItem.disabled = 1;
                }

                userItem.numOfFinger = (ushort)numberOfFingers;

                // Each finger's checksum is the plain sum of its 768 bytes: finger 0 covers bytes
                // 0–767 and finger 1 covers bytes 768–1535. If templates is shorter than
                // numberOfFingers * 768 the indexer throws and nothing reaches the terminal.
                for (int i = 0; i < numberOfFingers; i++)
                {
                    checksum = 0;
                    for (int j = i * TEMPLATE_SIZE * 2; j < (i + 1) * TEMPLATE_SIZE * 2; j++)
                    {
                        // The largest possible sum is 768 * 255 = 195,840, well within an int, so
                        // the cast to uint below is exact.
                        checksum += templates[j];
                    }

                    userItem.fingerChecksum[i] = (uint)checksum;
                    // Duress is cleared for each finger sent; slots past numOfFinger keep their
                    // default of 0.
                    userItem.duress[i] = 0;
                }

                userItem.ID = (uint)enrollNumber;

                // Only 0 and 1 are mapped; any other privilege leaves adminLevel at the struct
                // default of 0.
                if (privilege == 0)
                {
                    userItem.adminLevel = 0;
                }
                else if (privilege == 1)
                {
                    userItem.adminLevel = 1;
                }

                // Every user written here gets the same fixed security level, no card bypass, zero
                // start and expiry times and auth mode 0.
                userItem.securityLevel = 260;
                userItem.bypassCard = 0;
                userItem.startDateTime = 0;
                userItem.expireDateTime = 0;
                userItem.authMode = 0;

                               

                try{
                    userItem.cardID = RFIDCardnumber;
                }catch(Exception){
                    userItem.cardID = 0;
                }

                // Convert.ToByte throws OverflowException for values outside 0–255. The error is
                // logged and customID falls back to 0 instead of failing the enrolment.
                try{
                    userItem.customID = Convert.ToByte(cardCustomID);
                }catch(Exception ex){
                    this.LogMessage("Error converting cardCustomID!", ex);
                    userItem.customID = 0;
                }

                // The low byte carries scheduleGroup and the upper three bytes are set to 0xFF.
                // The byte cast keeps only the low 8 bits, so 3 gives 0xFFFFFF03 and 260 gives
                // 0xFFFFFF04. SetUserGroup later edits single bytes of this same mask.
                userItem.accessGroupMask = 0xffffff00 | (byte)scheduleGroup; // for BioStation 2 (no master device)

                try
                {
                    // The password is the decimal text of the int in UTF-16; 1234 fills four of
                    // the sixteen slots. The array is reallocated first, so every slot past the
                    // digits is zero.
                    userItem.password = new ushort[16];
                    byte[] pwdBytes = Encoding.Unicode.GetBytes(password.ToString());
                    Buffer.BlockCopy(pwdBytes, 0, userItem.password, 0, pwdBytes.Length);
                }
                catch (Exception ex)
                {
                    this.LogMessage("Error converting password!", ex);
                    userItem.password = new ushort[16];
                }

                // The SDK takes a pointer, so the header is copied into unmanaged memory; the
                // block is freed right after the call, before the result is examined.
                IntPtr userHeader = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaServer.BSSDK.BS2UserHdr)));

                Marshal.StructureToPtr(userItem, userHeader, true);
                this.LogMessage("Before BSSDK.BS_EnrollUserBioStation2: ");
                int result = BSSDK.BS_EnrollUserBioStation2(_handle, userHeader, templates);
                this.LogMessage("result: " + result);

                Marshal.FreeHGlobal(userHeader);

                if (result != 0)
                {
                    this.LogMessage("PerformSetUserInfo: result    " + result);
                    throw (new Exception());
                }

                StartRealTimeReads();

                this.LogMessage("PerformSetUserInfo end");

                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("PerformSetUserInfo error:   " + ex.Message, ex);
                StartRealTimeReads();
                this._lastError = LastError.ERROR_SET_DEVICE_INFO;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Gets the information about the employee in the device
        /// </summary>
        /// <param name="dwEnrollNumber">the employee enroll number</param>
        /// <returns>DataTable with employee information if sucessfull, null otherwise</returns>
        override public DataTable GetUserInfo(int dwEnrollNumber)
        {
            // Pauses polling around ReadUser, which throws on an SDK failure in direct mode. That
            // exception lands in the catch here, which restarts polling, reports ERROR_READ_DEVICE
            // and returns null.
            try
            {
                StopRealTimeReads();

                DataTable dt = this.ReadUser((uint)dwEnrollNumber);

                StartRealTimeReads();

                return dt;
            }
            catch (Exception)
            {
                StartRealTimeReads();
                this._lastError = LastError.ERROR_READ_DEVICE;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Reads every user on the terminal into the layout from GenerateUserInformationTable. It
        /// asks BS_GetUserDBInfo for the user count, allocates that many BS2UserHdr slots, lets
        /// BS_GetAllUserInfoBioStation2 fill them and update the count, then makes one more SDK
        /// call per user through GetUserTemplates. getFingerPrints reaches only the server path;
        /// the direct path always fetches templates.
        /// </summary>
        private DataTable BuildAllUserInfoTable(bool getFingerPrints)
        {
            try
            {
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.BuildAllUserInfoTable(_ip, getFingerPrints);
                }
                // Polling stays paused for the whole download, which includes one SDK round trip
                // per user.
                StopRealTimeReads();

                int result = 0;
                DataTable employees = AccessUtils.AccessUtils.GenerateUserInformationTable();

                DataTable templates = new DataTable();

                int userCount = 0;
                int userSecuritySize = 0;

                result = BSSDK.BS_GetUserDBInfo(_handle, ref userCount, ref userSecuritySize);
 
                if (result != 0)
                {
                    this.LogMessage("BuildAllUserInfoTable:  result   " + result);
                    throw new Exception();
                }
 
                SupremaServer.BSSDK.BS2UserHdr[] users = new SupremaServer.BSSDK.BS2UserHdr[userCount];
                IntPtr userItems = Marshal.AllocHGlobal(userCount * Marshal.SizeOf(typeof(SupremaServer.BSSDK.BS2UserHdr)));

                result = BSSDK.BS_GetAllUserInfoBioStation2(_handle, userItems, ref userCount);

                // BS_SDK_ERROR_NOT_FOUND is accepted like success; the loop then runs over
                // whatever count the call left in userCount. Other errors free the buffer before
                // throwing.
                if (result != 0 && result != (int)ErrorCode.BS_SDK_ERROR_NOT_FOUND)
                {
                    this.LogMessage("BS_GetAllUserInfoBioStation2:  result   " + result);
 
                    Marshal.FreeHGlobal(userItems);
                    throw new Exception();
                }
 
                for (int i = 0; i < userCount; i++)
                {
                    users[i] = (SupremaServer.BSSDK.BS2UserHdr)Marshal.PtrToStructure(new IntPtr(userItems.ToInt64() + (i * Marshal.SizeOf(typeof(SupremaServer.BSSDK.BS2UserHdr)))), typeof(SupremaServer.BSSDK.BS2UserHdr));
 
                    // GetUserTemplates returns null when its SDK call fails. templates.Copy() then
                    // throws, so one unreadable user stops the whole read and the method returns
                    // null.
                    templates = this.GetUserTemplates(users[i].ID, users[i].numOfFinger);

                    int isAdmin = 0;

                    // adminLevel values other than 0 and 1 are reported as 0.
                    if (users[i].adminLevel == 0)
                    {
                        isAdmin = 0;
                    }
                    else if (users[i].adminLevel == 1)
                    {
                        isAdmin = 1;
 
                    }

                    int doorsGrantAccess = 1;

                    try
                    {
                        doorsGrantAccess = Convert.ToInt32(users[i].customID);
                    }
                    catch
                    {
                        doorsGrantAccess = 1;
                    }
 
                    // The group column is always empty on the direct path.
                    string group = "";

                    // The ushort name array is turned back into bytes, two per element and 96 for
                    // 48 elements, decoded as UTF-16, and stripped of the trailing NULs from
                    // unused slots.
                    byte[] nameBytes = new byte[users[i].name.Length * 2];
                    Buffer.BlockCopy(users[i].name, 0, nameBytes, 0, nameBytes.Length);

                    // Enabled is the negation of the header's disabled flag, the card number is
                    // stored as decimal text, and each row receives its own copy of that user's
                    // template table.
                    employees.Rows.Add(users[i].ID, Encoding.Unicode.GetString(nameBytes).TrimEnd('\0'), group, isAdmin, !Convert.ToBoolean(users[i].disabled), users[i].cardID.ToString(), templates.Copy(), true, doorsGrantAccess, new DataTable(), new DataTable());
                }
 
                Marshal.FreeHGlobal(userItems);

                this.StartRealTimeReads();

                return employees;
            }
            catch (Exception)
            {
                this.StartRealTimeReads();
                this._lastError = LastError.ERROR_READ_USERS;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Opens the socket to _ip:_port and stores the handle in _handle. The loop repeats while
        /// the handle is still 0, for up to BS_MAX_TEMPLATE_PER_USER (10) attempts. Any non-zero
        /// BS_OpenSocket result throws at once, so a repeat happens only when the call succeeds but
        /// leaves the handle at 0.
        /// </summary>
        private int GetNewHandle()
        {
            int result = 0;
            // Resetting the handle makes the loop condition true on entry and drops any handle
            // from an earlier connection.
            this._handle = 0;

            int retryCount = 0;

            while (this._handle == 0 && retryCount < BS_MAX_TEMPLATE_PER_USER)
            {
                retryCount++;

                result = BSSDK.BS_OpenSocket(this._ip, this._port, ref this._handle);
                
                if (result != 0)
                {
                    LogMessage("this._ip:  " + this._ip);
                    LogMessage("this._port:  " + this._port);
                    LogMessage("BSSDK.BS_OpenSocket:  " + result);
                    throw new Exception("GetNewHandle"); 
                }
            }

            // Any non-zero result has already thrown, so a normal return carries 0.
            return result;
        }
        
        
        /// <summary>
        /// Gets the information about all employees in the device
        /// </summary>
        /// <returns>DataTable with the information about all employees if sucessfull, null otherwise</returns>
        override public DataTable GetAllUserInfo()
        {
            // Always asks for fingerprints.
            return this.BuildAllUserInfoTable(true);
        }

        /// <summary>
        /// Fetches one user's templates and splits them into GenerateFingerTable rows, one per
        /// finger: index, empty string, 768 and the bytes. The receive buffer is sized
        /// numberOfFingers * 768 from the count in the header already read. A failed call frees the
        /// header block and returns null instead of throwing, and the header the SDK fills is not
        /// used.
        /// </summary>
        private DataTable GetUserTemplates(uint ID, ushort numberOfFingers)
        {
            DataTable dtTemplates = AccessUtils.AccessUtils.GenerateFingerTable();
            byte[] templateData = new byte[TEMPLATE_SIZE * 2 * numberOfFingers];
            byte[] buffer = new byte[TEMPLATE_SIZE * 2];
            
            IntPtr ptrUserHeader = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaServer.BSSDK.BS2UserHdr)));
            
            int result = BSSDK.BS_GetUserBioStation2(_handle, ID, ptrUserHeader, templateData);
            if (result != 0)
            {
                Marshal.FreeHGlobal(ptrUserHeader);
                return null;
            }

            for (int i = 0; i < numberOfFingers; i++)
            {
                Buffer.BlockCopy(templateData, (i * TEMPLATE_SIZE * 2),
                        buffer, 0, TEMPLATE_SIZE * 2);
                // buffer is reused for every finger, so each row stores a Clone; without it every
                // row would hold the same array with the last finger's bytes.
                dtTemplates.Rows.Add(i, String.Empty, TEMPLATE_SIZE * 2, buffer.Clone());
            }

            Marshal.FreeHGlobal(ptrUserHeader);
            return dtTemplates;
        }

        /// <summary>
        /// Reads one user by ID. Unlike the public paths it throws on an SDK failure, leaving error
        /// reporting and the timer to its caller, GetUserInfo.
        /// </summary>
        private DataTable ReadUser(uint ID)
        {
            if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }

                return _supremaServer.ReadUser(_ip, ID);
            }

            DataTable employees = AccessUtils.AccessUtils.GenerateUserInformationTable();

            DataTable templates = AccessUtils.AccessUtils.GenerateFingerTable();
            // The 3840-byte buffer has room for five 768-byte finger blocks, and the loop below
            // reads numOfFinger blocks from it.
            byte[] templateData = new byte[BS_MAX_TEMPLATE_PER_USER * TEMPLATE_SIZE];
            IntPtr userItems = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaServer.BSSDK.BS2UserHdr)));
            int result = BSSDK.BS_GetUserBioStation2(_handle, ID, userItems, templateData);

            if (result != 0)
            {
                Marshal.FreeHGlobal(userItems);
                throw new Exception();
            }

            // The header is copied out before its unmanaged block is freed.
            SupremaServer.BSSDK.BS2UserHdr user = (SupremaServer.BSSDK.BS2UserHdr)Marshal.PtrToStructure(userItems, typeof(SupremaServer.BSSDK.BS2UserHdr));
            Marshal.FreeHGlobal(userItems);

            byte[] oneTemplate = new byte[TEMPLATE_SIZE * 2];

            for (int i = 0; i < user.numOfFinger; i++)
            {
                Buffer.BlockCopy(templateData, (i * TEMPLATE_SIZE * 2), oneTemplate, 0, TEMPLATE_SIZE * 2);
                // oneTemplate is reused across fingers, so each row stores a Clone, as in
                // GetUserTemplates.
                templates.Rows.Add(i, String.Empty, TEMPLATE_SIZE * 2, oneTemplate.Clone());
            }

            int doorsGrantAccess = 1;

            try
            {
                doorsGrantAccess = Convert.ToInt32(user.customID);
            }
            catch
            {
                doorsGrantAccess = 1;
            }


            byte[] nameBytes = new byte[user.name.Length * 2];
            Buffer.BlockCopy(user.name, 0, nameBytes, 0, nameBytes.Length);

            // adminLevel is passed through unchanged here, whereas BuildAllUserInfoTable reports
            // any value other than 1 as 0.
            employees.Rows.Add(user.ID, Encoding.Unicode.GetString(nameBytes).TrimEnd('\0'), "", (int)user.adminLevel, !Convert.ToBoolean(user.disabled), user.cardID.ToString(), templates.Copy(), true, doorsGrantAccess, new DataTable(), new DataTable());

            return employees;
        }

        /// <summary>
        /// All three flags are ignored and fingerprints are always requested.
        /// </summary>
        override public DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm)
        {
            return this.BuildAllUserInfoTable(true);
        }

        /// <summary>
        /// Gets the firmware version of the device
        /// </summary>
        /// <returns>firmware version if sucessfull, empty string otherwise</returns>
        override public string FirmwareVersion()
        {
            try
            {
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.FirmwareVersion(_ip);
                }

                // Reads BSSysInfoConfig into unmanaged memory, copies it into the managed struct,
                // frees the block and decodes firmwareVersion as ASCII with trailing NULs removed.
                // A failed read frees the block and ends in the catch, which returns an empty
                // string.
                string version = string.Empty;

                IntPtr ptrSysInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaServer.BSSDK.BSSysInfoConfig)));
                SupremaServer.BSSDK.BSSysInfoConfig sysInfo = new SupremaServer.BSSDK.BSSysInfoConfig();
                int result = BSSDK.BS_ReadSysInfoConfig(_handle, ptrSysInfo);

                if (result != 0)
                {
                    Marshal.FreeHGlobal(ptrSysInfo);
                    throw new Exception();
                }

                sysInfo = (SupremaServer.BSSDK.BSSysInfoConfig)Marshal.PtrToStructure(ptrSysInfo, typeof(SupremaServer.BSSDK.BSSysInfoConfig));
                Marshal.FreeHGlobal(ptrSysInfo);

                version = Encoding.ASCII.GetString(sysInfo.firmwareVersion).TrimEnd('\0');

                return version;
            }
            catch
            {
                this._lastError = LastError.ERROR_FIRMWARE_VERSION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the general log of the device
        /// </summary>
        /// <param name="byPeriod">Indicates if the logs should be retrieved by period</param>
        /// <param name="startDate">Start date for the beginning of the retrieval (for byPeriod)</param>
        /// <param name="endDate">Start date for the end of the retrieval (for byPeriod)</param>
        /// <returns>DataTable with the information about the logs if sucessfull, null otherwise</returns>
        override public DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            // Downloads the whole log in direct mode and returns only successful identifications
            // as rows from GenerateGeneralLogTable. byPeriod, startDate and endDate are not used
            // by either path. The buffer is sized from BS_GetLogCount, filled in batches and then
            // scanned record by record.
            try
            {
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.GetGeneralLogData(_ip);
                }

                int totalNumberOfLogs = 0;
                int numberOfLogs = 0;
                int logIndex = 0;
                // Batch size the loop compares against: a batch that returns exactly this many
                // records means another read follows.
                int numberOfLogsToRead = 21845;

                this.StopRealTimeReads();

                DataTable logs = AccessUtils.AccessUtils.GenerateGeneralLogTable();

                int result = BSSDK.BS_GetLogCount(_handle, ref totalNumberOfLogs);

                if (result != 0)
                {
                    this.LogMessage("BS_GetLogCount   " + result);
                    throw new Exception();
                }

                IntPtr ptrLogs = Marshal.AllocHGlobal(totalNumberOfLogs * Marshal.SizeOf(typeof(SupremaServer.BSSDK.BSLogRecordEx)));

                // The first batch comes from BS_ReadLogEx and later ones from BS_ReadNextLogEx;
                // each writes logIndex records past the start, so batches land back to back.
                // Example: 50,000 records arrive as 21,845 + 21,845 + 6,310, the short third batch
                // ends the loop, and logIndex is 50,000.
                do
                {
                    result = 0;
                    IntPtr currentptrLogs = new IntPtr(ptrLogs.ToInt64() + (logIndex * Marshal.SizeOf(typeof(SupremaServer.BSSDK.BSLogRecordEx))));
                    if (logIndex == 0)
                    {
                        result = BSSDK.BS_ReadLogEx(_handle, 0, 0, ref numberOfLogs, currentptrLogs);
                    }
                    else
                    {
                        result = BSSDK.BS_ReadNextLogEx(_handle, 0, 0, ref numberOfLogs, currentptrLogs);
                    }

                    // A failing batch frees the buffer before throwing, so nothing read so far is
                    // returned.
                    if (result != 0)
                    {
                        this.LogMessage("BS_ReadLogEx   " + result);
                        Marshal.FreeHGlobal(ptrLogs);

                        throw new Exception();
                    }

                    logIndex = logIndex + numberOfLogs;
                } while (numberOfLogs == numberOfLogsToRead);


                for (int i = 0; i < logIndex; i++)
                {
                    SupremaServer.BSSDK.BSLogRecordEx log = (SupremaServer.BSSDK.BSLogRecordEx)Marshal.PtrToStructure(new IntPtr(ptrLogs.ToInt64() + (i * Marshal.SizeOf(typeof(SupremaServer.BSSDK.BSLogRecordEx)))), typeof(SupremaServer.BSSDK.BSLogRecordEx));

                    // Only user IDs from 1 to 0x7FFFFFFE pass, which also drops records without a
                    // user.
                    if (log.userID > 0 && log.userID < 0x7FFFFFFF)
                    {
                        DateTime dtEventDate = new DateTime(1970, 1, 1).AddSeconds(log.eventTime);

                        // Records whose eventTime is -1 are skipped.
                        if (log.eventTime != -1)
                        {
                            // The filter compares text labels, so only BS_EVENT_IDENTIFY_SUCCESS
                            // passes; "Identify Success(Finger Only)" and the other identify
                            // variants have different labels and are dropped.
                            if (this.GetEventStr(log.eventType).Equals("Identify Success"))
                            {
                                // The user ID is stored as text and tnaEvent is widened to int;
                                // the three zeros and "-1" are fixed values on every row.
                                logs.Rows.Add(log.userID.ToString(), 0, 0,
                                 0, dtEventDate, "-1", Convert.ToInt32(log.tnaEvent));
                            }
                        }
                    }
                }

                Marshal.FreeHGlobal(ptrLogs);

                this.StartRealTimeReads();

                return logs;
            }
            catch (Exception ex)
            {
                this.StartRealTimeReads();
                this.LogMessage("Error Getting all movs from dev : " + _name, ex);
                this._lastError = LastError.ERROR_READ_GENERAL_LOG;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Maps an SDK event code to an English label, and any unmapped code comes back as its
        /// decimal digits. GetGeneralLogData depends on the exact "Identify Success" text, so
        /// changing that label changes which log rows are returned.
        /// </summary>
        private string GetEventStr(byte eventType)
        {
            switch (eventType)
            {
                case (int)LogsEnum.BS_EVENT_SCAN_SUCCESS: return "Scan Success";
                case (int)LogsEnum.BS_EVENT_ENROLL_FP_BAD_FINGER: return "Enroll Bad Finger";
                case (int)LogsEnum.BS_EVENT_ENROLL_FP_SUCCESS: return "Enroll Success";
                case (int)LogsEnum.BS_EVENT_ENROLL_FP_FAIL: return "Enroll Fail";
                case (int)LogsEnum.BS_EVENT_ENROLL_FP_CANCELED: return "Enroll Canceled";
                case (int)LogsEnum.BS_EVENT_VERIFY_FP_BAD_FINGER: return "Verify Bad Finger";
                case (int)LogsEnum.BS_EVENT_VERIFY_SUCCESS: return "Verify Success";
                case (int)LogsEnum.BS_EVENT_VERIFY_FAIL: return "Verify Fail";
                case (int)LogsEnum.BS_EVENT_VERIFY_CANCELED: return "Verify Canceled";
                case (int)LogsEnum.BS_EVENT_VERIFY_NO_FINGER: return "Verify No Finger";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_FP_BAD_FINGER: return "Identify Bad Finger";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_SUCCESS: return "Identify Success";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_FAIL: return "Identify Fail";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_CANCELED: return "Identify Canceled";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_SUCCESS_BIO_CARD: return "Identify Success(Finger Only)";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_SUCCESS_BIO_CARD_PIN: return "Identify Success(Finger and PIN)";
                case (int)LogsEnum.BS_EVENT_DELETE_FP_BAD_FINGER: return "Delete Bad Finger";
                case (int)LogsEnum.BS_EVENT_DELETE_SUCCESS: return "Delete Success";
                case (int)LogsEnum.BS_EVENT_DELETE_FAIL: return "Delete Fail";
                case (int)LogsEnum.BS_EVENT_DELETE_ALL: return "Delete All";
                case (int)LogsEnum.BS_EVENT_VERIFY_SUCCESS_DURESS: return "Verify Duress";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_SUCCESS_DURESS: return "Identify Duress";
                case (int)LogsEnum.BS_EVENT_TAMPER_ON: return "Tamper On";
                case (int)LogsEnum.BS_EVENT_TAMPER_OFF: return "Tamper Off";
                case (int)LogsEnum.BS_EVENT_SYSTEM_STARTED: return "System Started";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_NOT_GRANTED: return "Identify Not Granted";
                case (int)LogsEnum.BS_EVENT_VERIFY_NOT_GRANTED: return "Verify Not Granted";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_LIMIT_COUNT: return "Identify Limit Count";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_LIMIT_TIME: return "Identify Limit Time";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_DISABLED: return "Identify Disabled";
                case (int)LogsEnum.BS_EVENT_IDENTIFY_EXPIRED: return "Identify Expired";
                case (int)LogsEnum.BS_EVENT_ANTI_PASSBACK_FAILED: return "Anti-passback Failed";
                case (int)LogsEnum.BS_EVENT_ENTRACNCE_LIMIT_COUNT: return "Entrance Limit Count";
                case (int)LogsEnum.BS_EVENT_ENTRACNCE_TIME_INTERVAL: return "Entrance Time Interval";
                case (int)LogsEnum.BS_EVENT_INVALID_AUTH_MODE: return "Invalid Auth Mode";
                case (int)LogsEnum.BS_EVENT_EXPIRED_USER: return "Expired User";
                case (int)LogsEnum.BS_EVENT_ACCESS_NOT_GRANTED: return "Access Not Granted";
                case (int)LogsEnum.BS_EVENT_DOOR_OPEN_EVENT_CODE_0: return "Door 0 Open";
                case (int)LogsEnum.BS_EVENT_DOOR_CLOSE_EVENT_CODE_0: return "Door 0 Closed";
                case (int)LogsEnum.BS_EVENT_DOOR_OPEN_EVENT_CODE_1: return "Door 1 Open";
                case (int)LogsEnum.BS_EVENT_DOOR_CLOSE_EVENT_CODE_1: return "Door 1 Closed";
                case (int)LogsEnum.BS_EVENT_DOOR_OPEN_FORCE_EVENT_CODE_0: return "Door 0 Forced Open";
                case (int)LogsEnum.BS_EVENT_DOOR_OPEN_FORCE_EVENT_CODE_1: return "Door 1 Forced Open";
                case (int)LogsEnum.BS_EVENT_DOOR_OPEN_HELD_EVENT_CODE_0: return "Door 0 Held Open";
                case (int)LogsEnum.BS_EVENT_DOOR_OPEN_HELD_EVENT_CODE_1: return "Door 1 Held Open";
                case (int)LogsEnum.BS_EVENT_DOOR_RELAY_ON_EVENT_CODE_0: return "Door 0 Relay On";
                case (int)LogsEnum.BS_EVENT_DOOR_RELAY_ON_EVENT_CODE_1: return "Door 1 Relay On";
                case (int)LogsEnum.BS_EVENT_TIMEOUT: return "Timeout";
                case (int)LogsEnum.BS_EVENT_DETECT_INPUT_EVENT_CODE_0: return "Detect Internal Input 0";
                case (int)LogsEnum.BS_EVENT_DETECT_INPUT_EVENT_CODE_1: return "Detect Internal Input 1";
                case (int)LogsEnum.BS_EVENT_DETECT_INPUT_OEM_EVENT_CODE_0: return "Detect Secondary Input 0";
                case (int)LogsEnum.BS_EVENT_DETECT_INPUT_OEM_EVENT_CODE_1: return "Detect Secondary Input 1";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_0_0: return "Detect SIO 0 Input 0";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_0_1: return "Detect SIO 0 Input 1";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_0_2: return "Detect SIO 0 Input 2";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_0_3: return "Detect SIO 0 Input 3";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_1_0: return "Detect SIO 1 Input 0";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_1_1: return "Detect SIO 1 Input 1";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_1_2: return "Detect SIO 1 Input 2";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_1_3: return "Detect SIO 1 Input 3";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_2_0: return "Detect SIO 2 Input 0";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_2_1: return "Detect SIO 2 Input 1";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_2_2: return "Detect SIO 2 Input 2";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_2_3: return "Detect SIO 2 Input 3";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_3_0: return "Detect SIO 3 Input 0";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_3_1: return "Detect SIO 3 Input 1";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_3_2: return "Detect SIO 3 Input 2";
                case (int)LogsEnum.BS_EVENT_DETECT_SLAVE_INPUT_3_3: return "Detect SIO 3 Input 3";
                case (int)LogsEnum.BS_EVENT_LOCKED: return "Locked";
                case (int)LogsEnum.BS_EVENT_UNLOCKED: return "Unlocked";
                case (int)LogsEnum.BS_EVENT_SET_TIME: return "Set Time";
                case (int)LogsEnum.BS_EVENT_CONNECTED: return "Connected";
                case (int)LogsEnum.BS_EVENT_DISCONNECTED: return "Disconnected";
                case (int)LogsEnum.BS_EVENT_SERVER_CONNECTED: return "Server Connected";
                case (int)LogsEnum.BS_EVENT_SERVER_DISCONNECTED: return "Server Disconnected";
                case (int)LogsEnum.BS_EVENT_LINK_CONNECTED: return "Link Connected";
                case (int)LogsEnum.BS_EVENT_LINK_DISCONNECTED: return "Link Disconnected";
                case (int)LogsEnum.BS_EVENT_IP_INITIALIZED: return "IP Initialized";
                case (int)LogsEnum.BS_EVENT_IP_BY_DHCP_INITIALIZED: return "DHCP Initialized";
                case (int)LogsEnum.BS_EVENT_IP_BY_DHCP_SUCCEED: return "DHCP Succeed";
                default: return eventType.ToString();
            }
        }

        /// <summary>
        /// Starts real time reads
        /// </summary>
        /// <returns></returns>
        override public bool StartRealTimeReads()
        {
            // Starting a timer that is already running changes nothing, so calling this after an
            // operation that never stopped polling has no effect.
            try
            {
                this._realTimeLog.Start();
                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Stops real time reads
        /// </summary>
        /// <returns>true/false</returns>
        override public bool StopRealTimeReads()
        {
            // Stop prevents further ticks but does not wait for a callback that is already
            // running; several callers follow it with a 200 ms pause before using _handle.
            try
            {
                this._realTimeLog.Stop();
                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Unlocks the door
        /// </summary>
        /// <param name="delay">delay after unlocking the door, default value 3 seconds</param>
        /// <returns>true/false</returns>
        override public bool UnlockDoor(int delay, int doorNumber)
        {
            // Server mode forwards the request outside any try/catch, so an exception from
            // SupremaServer reaches the caller.
            if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }

                return _supremaServer.UnlockDoor(_ip, delay, doorNumber);
            }
            else
            {
                // With a delay of 0 or less nothing is sent and the method returns true;
                // doorNumber is not used on the direct path.
                if (delay > 0)
                {
                    // Each call creates its own timer with the delay in milliseconds. Its handler
                    // stops it on the first tick and sends the reverse relay command, so a delay
                    // of 3000 puts about three seconds between the two BS_RelayControlEx calls.
                    System.Timers.Timer tDelayTime = new System.Timers.Timer(delay);
                    tDelayTime.Elapsed += new System.Timers.ElapsedEventHandler(this.delayTime_Elapsed);

                    try
                    {
                        int result = BSSDK.BS_RelayControlEx(_handle, 0, 0, false);

                        if (result != 0)
                            throw (new Exception());

                        // The timer starts only after the first relay call succeeds; on failure no
                        // reverse call is scheduled.
                        tDelayTime.Start();

                        return true;
                    }
                    catch
                    {
                        this._lastError = LastError.ERROR_OPEN_DOOR;
                        this._lastErrorString = this.GetStringFromLastError();
                        this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                        return false;
                    }

                }
                else return true;
            }
        }

        /// <summary>
        /// Stops its own timer first so it fires only once, then repeats the relay call with the
        /// last argument set to true.
        /// </summary>
        private void delayTime_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ((System.Timers.Timer)sender).Stop();
            int result = BSSDK.BS_RelayControlEx(_handle, 0, 0, true);
        }

        /// <summary>
        /// Sets access time schedules in the device
        /// </summary>
        /// <param name="timeZoneNumber">the time zone number</param>
        /// <param name="weekTimeZone">the set of times that compose the time zone</param>
        /// <returns>true/false</returns>
        override public bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            // Writes one weekly schedule to the terminal, then an access group with the same
            // number that refers to it. weekTimeZone must map DayOfWeek keys to
            // DayScheduleBlockCollection values; other key or value types cause a cast exception,
            // and the call fails.
            try
            {
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    // The server path converts the blocks to SupremaServer's own types and also
                    // passes the terminal's serial number.
                    Hashtable convertedHours = this.ConvertHashtable(weekTimeZone);

                    return _supremaServer.SetTZInfo(_ip, timeZoneNumber, convertedHours, _serialNumber);
                }

                StopRealTimeReads();
                System.Threading.Thread.Sleep(200);

                // Any existing schedule with this ID is deleted first and the result ignored, so a
                // number not yet on the terminal does not stop the write.
                int result = BSSDK.BS_DeleteTimeScheduleEx(_handle, timeZoneNumber);
                int[] holiday = new int[2];
                SupremaServer.BSSDK.BSTimeScheduleEx schedule = new SupremaServer.BSSDK.BSTimeScheduleEx();
                schedule.holiday = holiday;
                schedule.name = new byte[30];
                // Nine time codes are allocated and days are indexed by (int)DayOfWeek, Sunday 0
                // through Saturday 6. Entries 7 and 8, and any day absent from the table, keep
                // their defaults.
                schedule.timeCode = new SupremaServer.BSSDK.BSTimeCodeEx[9];

                // The name "AccessTZ_" plus the number is encoded with the system default code
                // page into a 30-byte field; a longer encoding makes BlockCopy throw.
                byte[] nameBytes = Encoding.Default.GetBytes("AccessTZ_" + timeZoneNumber);
                Buffer.BlockCopy(nameBytes, 0, schedule.name, 0, nameBytes.Length);
                schedule.scheduleID = timeZoneNumber;

                DeviceConnections.DayScheduleBlock dsfb = new DeviceConnections.DayScheduleBlock();
                int day = -1;
                foreach (DayOfWeek dow in weekTimeZone.Keys)
                {
                    day = (int)dow;
                    DeviceConnections.DayScheduleBlockCollection blockCollection = (DeviceConnections.DayScheduleBlockCollection)weekTimeZone[dow];

                    // Each day has five code elements, so more than five blocks for a day fails
                    // the call.
                    if (blockCollection.Count > 5)
                        throw (new Exception());

                    schedule.timeCode[day].codeElement = new SupremaServer.BSSDK.BSTimeCodeElemEx[5];

                    for (int i = 0; i < blockCollection.Count; i++)
                    {
                        dsfb = blockCollection[i];
                        // Times are minutes after midnight, so 08:30 gives 510 and 17:45 gives
                        // 1065; the date part of StartHour and StopHour is ignored.
                        schedule.timeCode[day].codeElement[i].startTime = (ushort)(dsfb.StartHour.Hour * 60 + dsfb.StartHour.Minute);
                        schedule.timeCode[day].codeElement[i].endTime = (ushort)(dsfb.StopHour.Hour * 60 + dsfb.StopHour.Minute);
                    }
                }

                IntPtr pTimeSchedule = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaServer.BSSDK.BSTimeScheduleEx)));

                Marshal.StructureToPtr(schedule, pTimeSchedule, true);

                result = BSSDK.BS_AddTimeScheduleEx(_handle, pTimeSchedule);

                Marshal.FreeHGlobal(pTimeSchedule);

                if (result != 0)
                {
                    throw new Exception();
                }

                // The group ID equals the schedule ID and the group lists only that schedule.
                // SetGroupTZ pauses and restarts polling itself, and its result is not checked, so
                // this method returns true once the schedule has been stored.
                ArrayList groups = new ArrayList();

                groups.Add(timeZoneNumber);

                this.SetGroupTZ(timeZoneNumber, groups);

                StartRealTimeReads();

                return true;
            }
            catch
            {
                StartRealTimeReads();
                this._lastError = LastError.ERROR_SET_TIMEZONE;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Copies each day's blocks into SupremaServer.DayScheduleBlock objects with the same
        /// DayOfWeek, start and stop times; the input table is left unchanged.
        /// </summary>
        Hashtable ConvertHashtable(Hashtable weekTimeZone)
        {
            Hashtable tempWeekTimeZone = new Hashtable();

            foreach (DayOfWeek dow in weekTimeZone.Keys)
            {
                DeviceConnections.DayScheduleBlockCollection blockCollection = (DeviceConnections.DayScheduleBlockCollection)weekTimeZone[dow];
                SupremaServer.DayScheduleBlockCollection newBlockCollection = new SupremaServer.DayScheduleBlockCollection();

                for (int i = 0; i < blockCollection.Count; i++)
                {
                    newBlockCollection.Add(new SupremaServer.DayScheduleBlock(dow, blockCollection[i].StartHour, blockCollection[i].StopHour));
                }

                if (!tempWeekTimeZone.ContainsKey(dow))
                    tempWeekTimeZone.Add(dow, newBlockCollection);
            }

            return tempWeekTimeZone;
        }

        /// <summary>
        /// Constructs time zone groups
        /// </summary>
        /// <param name="groupId">the id of time zone group</param>
        /// <param name="timeZoneIds">the list of ids of time zones</param>
        /// <returns>true/false</returns>
        override public bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            // Replaces access group groupId with one that names this terminal's serial number as
            // its only reader and lists the given schedule IDs.
            try
            {
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.SetGroupTZ(_ip, groupId, timeZoneIds, _serialNumber);
                }

                StopRealTimeReads();
                System.Threading.Thread.Sleep(200);

                // Any existing group with this ID is deleted first, and the result is ignored, as
                // with schedules.
                int result = BSSDK.BS_DeleteAccessGroupEx(_handle, groupId);

                // The reader and schedule arrays have 32 slots, so more than 32 IDs fails the
                // call; unused slots stay 0.
                if (timeZoneIds.Count > 32)
                    throw (new Exception());

                SupremaServer.BSSDK.BSAccessGroupEx accessGroup = new SupremaServer.BSSDK.BSAccessGroupEx();

                accessGroup.groupID = groupId;

                // Unlike the schedule name, the group name is UTF-16 and the array has the
                // string's own length, 26 bytes for "AccessGroup_1".
                accessGroup.name = Encoding.Unicode.GetBytes("AccessGroup_" + groupId);

                accessGroup.numOfReader = 1;

                accessGroup.readerID = new uint[32];
                accessGroup.scheduleID = new int[32];

                accessGroup.readerID[0] = this._serialNumber;

                for (int i = 0; i < timeZoneIds.Count; i++)
                {
                    // Each entry is unboxed as int; an ArrayList holding another type, such as a
                    // string, throws InvalidCastException and the call fails.
                    accessGroup.scheduleID[i] = (int)timeZoneIds[i];
                }

                IntPtr pAccessGroup = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaServer.BSSDK.BSAccessGroupEx)));

                Marshal.StructureToPtr(accessGroup, pAccessGroup, true);

                result = BSSDK.BS_AddAccessGroupEx(_handle, pAccessGroup);

                Marshal.FreeHGlobal(pAccessGroup);

                if (result != 0)
                    throw (new Exception());

                StartRealTimeReads();

                return true;
            }
            catch
            {
                StartRealTimeReads();
                this._lastError = LastError.ERROR_SET_TIMEZONE;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Sets the group of the user
        /// </summary>
        /// <param name="enrollNumber">the employee enroll number</param>
        /// <param name="idGroup">the group's id</param>
        /// <param name="userGroup">the group's level, starting with 0</param>
        /// <returns>true/false</returns>
        override public bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            // Changes one byte of a user's accessGroupMask by reading the user back with
            // BS_GetUserBioStation2 and enrolling the modified header again with the same template
            // bytes.
            try
            {
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.SetUserGroup(_ip, enrollNumber, idGroup, userGroup);
                }

                StopRealTimeReads();
                System.Threading.Thread.Sleep(200);

                // Same 3840-byte buffer as in ReadUser; it goes back to the terminal unchanged on
                // re-enrolment.
                byte[] templateData = new byte[BS_MAX_TEMPLATE_PER_USER * TEMPLATE_SIZE];
                IntPtr ptrUserHeader = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaServer.BSSDK.BS2UserHdr)));

                int result = BSSDK.BS_GetUserBioStation2(_handle, (uint)enrollNumber, ptrUserHeader, templateData);

                if (result != 0)
                {
                    Marshal.FreeHGlobal(ptrUserHeader);
                    throw new Exception();
                }

                SupremaServer.BSSDK.BS2UserHdr user = (SupremaServer.BSSDK.BS2UserHdr)Marshal.PtrToStructure(ptrUserHeader, typeof(SupremaServer.BSSDK.BS2UserHdr));

                // Byte slot userGroup (0 for bits 0–7, 1 for bits 8–15, and so on) is cleared and
                // replaced with idGroup parsed as a decimal byte. Example: mask 0xFFFFFF03,
                // userGroup 1 and idGroup "7" give 0xFFFF0703. An idGroup that is not a number
                // from 0 to 255 throws, and the call fails.
                user.accessGroupMask = (user.accessGroupMask & ~(0xffu << (8 * userGroup))) | ((uint)Convert.ToByte(idGroup) << (8 * userGroup));

                Marshal.FreeHGlobal(ptrUserHeader);

                IntPtr pUser = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaServer.BSSDK.BS2UserHdr)));

                Marshal.StructureToPtr(user, pUser, true);

                    result = BSSDK.BS_EnrollUserBioStation2(_handle, pUser, templateData);

                Marshal.FreeHGlobal(pUser);

                if (result != 0)
                    throw (new Exception());

                StartRealTimeReads();

                return true;
            }
            catch
            {
                StartRealTimeReads();
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Reads the RFID card number from device
        /// </summary>
        /// <returns>true/false</returns>
        override public bool ReadCard()
        {
            try
            {
                // Server mode expects the answer as "card;customId", with "-1" meaning no card.
                // Fewer than two parts returns false, and both fields must parse as numbers, or
                // the catch reports ERROR_READ_CARD.
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    string result = _supremaServer.ReadCard(_ip);

                    if (result != "-1")
                    {
                        String[] aux = result.Split(';');

                        if (aux.Length > 1)
                        {
                            uint rfidCard = Convert.ToUInt32(aux[0]);

                            int customId = Convert.ToInt32(aux[1]);

                            this.RFIDCardVerify(this, new RFIDCardVerifyEventArgs(this._idDevice, _name, this._ip, rfidCard, Convert.ToUInt32(customId)));
                            return true;
                        }
                    }

                    return false;
                }

                StopRealTimeReads();

                uint cardNumer = 0;

                int cId = 0;

                // The direct path reads the card number and custom ID through BS_ReadCardIDEx and
                // raises RFIDCardVerify with both.
                int result1 = BSSDK.BS_ReadCardIDEx(_handle, ref cardNumer, ref cId);

                if (result1 != 0)
                    throw (new Exception("Error BSSDK.BS_ReadCardIDEx : " + result1));

                // A negative custom ID makes Convert.ToUInt32 throw, which turns a successful read
                // into ERROR_READ_CARD.
                this.RFIDCardVerify(this, new RFIDCardVerifyEventArgs(this._idDevice, _name, this._ip, cardNumer, Convert.ToUInt32(cId)));

                StartRealTimeReads();

                return true;
            }
            catch (Exception ex)
            {
                StartRealTimeReads();

                this.LogMessage("Read card error!!", ex);

                this._lastError = LastError.ERROR_READ_CARD;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, _name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        override public string ReadCardWithReturn()
        {
            try
            {
                // Returns text in the same "card;customId" form as the server path, so callers can
                // parse either mode the same way; failures return an empty string.
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.ReadCard(_ip);
                }

                StopRealTimeReads();

                uint cardNumer = 0;

                int cId = 0;

                int result = BSSDK.BS_ReadCardIDEx(_handle, ref cardNumer, ref cId);

                if (result != 0)
                    throw (new Exception("Error BSSDK.BS_ReadCardIDEx : " + result));

                StartRealTimeReads();

                return cardNumer + ";" + cId;
            }
            catch (Exception ex)
            {
                StartRealTimeReads();

                this.LogMessage("Read card error!!", ex);

                this._lastError = LastError.ERROR_READ_CARD;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, _name, this._ip, DateTime.Now, this._lastErrorString));
                return "";
            }
        }


        /// <summary>
        /// Reads the fingerprint from the device
        /// </summary>
        /// <returns>fingerprint template as a string if sucessfull, empty string otherwise</returns>
        override public string ReadFingerPrint()
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_CONNECT_DEVICE;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, _name, this._ip, DateTime.Now, this._lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the fingerprint from the device through the USB enroll (ZKUSBv10)
        /// </summary>
        /// <returns>true/false</returns>
        override public DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_CONNECT_DEVICE;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, _name, this._ip, DateTime.Now, this._lastErrorString));
                return new DataTable();
            }
        }
        
        /// <summary>
        /// Switches a device's relay for a specified time period
        /// </summary>
        /// <param name="activate">Flag used to state if to activate or deactivate</param>
        /// <returns>true/false</returns>
        override public bool SwitchRelay(string idDevice, int doorNumber, bool activate)
        {
            try
            {
                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Sets access time schedules in the device
        /// </summary>
        /// <param name="startTime1">first time turn</param>
        /// <param name="stopTime1">first time return</param>
        /// <param name="startTime2">second time turn</param>
        /// <param name="stopTime2">second time return</param>
        /// <param name="startTime3">third time turn</param>
        /// <param name="stopTime3">third time return</param>
        /// <returns>true/false</returns>
        override public bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1,
                                            DateTime startTime2, DateTime stopTime2,
                                            DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Beep sound
        /// </summary>
        /// <param name="delayMS">delay</param>
        /// <returns>true/false</returns>
        override public bool Beep(int delayMS)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Plays a sound
        /// </summary>
        /// <param name="index">the device sound's index</param>
        /// <returns>true/false</returns>
        override public bool PlaySound(int index)
        {
            try
            {
                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Clears the screen LCD
        /// </summary>
        /// <returns>true/false</returns>
        override public bool ClearLCD()
        {
            try
            {
                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Writes to the device LCD
        /// </summary>
        /// <param name="row">the row to write to</param>
        /// <param name="col">the col to write to</param>
        /// <param name="text">the text to be shown</param>
        /// <returns>true/false</returns>
        override public bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Gets the product code of the device
        /// </summary>
        /// <returns>product code</returns>
        override public string ProductCode()
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Deletes a tenplate
        /// </summary>
        /// <param name="dwEnrollnumber">template's enroll number</param>
        /// <param name="dwBackupNumber">template's id</param>
        /// <returns></returns>
        override public bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            // The direct path deletes the whole user with BS_DeleteUser; dwBackupNumber reaches
            // only the server path.
            if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }

                return _supremaServer.DeleteEnrollData(_ip, dwEnrollnumber, dwBackupNumber);
            }

            // There is no try/catch here, so a negative enroll number makes Convert.ToUInt32 throw
            // to the caller. A non-zero SDK result raises ErrorConnectingDevice with its own
            // message and leaves _lastError untouched.
            if (BSSDK.BS_DeleteUser(_handle, Convert.ToUInt32(dwEnrollnumber)) == 0)
                return true;
            else
            {
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, "Nao foi possivel apagar o utilizador " + dwEnrollnumber));
                return false;
            }
        }

        /// <summary>
        /// Gets the device status
        /// </summary>
        /// <param name="dwInfo">0 - end of log, other - current log</param>
        /// <returns>the status of the device</returns>
        override public int GetDeviceStatus(int dwInfo)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// Gets a string with the employee information
        /// </summary>
        /// <param name="dwEnrollNumber">the employee enroll number</param>
        /// <param name="dwEMachineNumber">the employeee number id</param>
        /// <param name="dwBackupNumber">the employee template number id</param>
        /// <returns>string with employee's information</returns>
        override public DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Sets the information about the employee in the device
        /// </summary>
        /// <param name="dwEnrollNumber">the employee enroll number</param>
        /// <param name="name">employee's name</param>
        /// <param name="password">employee's password</param>
        /// <param name="privilege">employee's privilege (0 -> normal, 1 -> admin)</param>
        /// <param name="enabled">true/false</param>
        /// <param name="RFIDCardnumber">employee's RFIDCardnumber</param>
        /// <param name="startTime">employee's shift start time</param>
        /// <param name="endTime">employee's shift end time</param>
        /// <returns>true/false</returns>
        override public bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            return true;
        }

        override public bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            return true;
        }

        /// <summary>
        /// Stars the identification mode
        /// </summary>
        /// <returns>true/false</returns>
        override public bool StartIdentifyMode()
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Starts the enroll operation
        /// </summary>
        /// <param name="userId">the employee's id</param>
        /// <param name="fingerID">the ID of the finger to enroll?</param>
        /// <returns>true/false</returns>
        override public bool StartEnroll(int userId, int fingerID)
        {
            // Takes two scans from the terminal's sensor and concatenates them: scan 0 fills bytes
            // 0–383 and scan 1 fills bytes 384–767. The 768-byte result is delivered through the
            // EnrollFingerUSB event rather than returned. userId and fingerID are not used, and
            // there is no server-mode branch.
            try
            {
                byte[] templateBuffer = new byte[TEMPLATE_SIZE];
                byte[] tempBuffer = new byte[TEMPLATE_SIZE * 2];
                int result = 0;

                for (int i = 0; i < NUMBER_OF_SCANS; i++)
                {
                    result = BSSDK.BS_ScanTemplate(this._handle, templateBuffer);

                    // A failed scan is logged and returns false; _lastError and
                    // ErrorConnectingDevice are not touched.
                    if (result != 0)
                    {
                        this.LogMessage("Suprema Biostation 2, read fingerprint error, result: " + result);

                        return false;
                    }

                    System.Buffer.BlockCopy(templateBuffer, 0, tempBuffer, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
                }

                base.EnrollFingerUSB(this, new EnrollFingerUSBEventArgs(this._idDevice, _name, DateTime.Now, tempBuffer));

                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Same two-scan capture as StartEnroll, but the 768-byte block is returned; it matches one
        /// finger slot in the templates layout PerformSetUserInfo expects. A failed scan returns
        /// null.
        /// </summary>
        override public byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                byte[] buffer = new byte[TEMPLATE_SIZE * 2];
                
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    // The server path returns whatever SupremaServer produces, without the
                    // two-scan assembly done here.
                    buffer = _supremaServer.StartEnroll(_ip, userId, fingerID);

                    return buffer;

                }

                byte[] templateBuffer = new byte[TEMPLATE_SIZE];
                int result = 0;

                for (int i = 0; i < NUMBER_OF_SCANS; i++)
                {
                    result = BSSDK.BS_ScanTemplate(this._handle, templateBuffer);

                    if (result != 0)
                    {
                        this.LogMessage("Suprema BioEntry, read fingerprint error, result: " + result);

                        return null;
                    }

                    System.Buffer.BlockCopy(templateBuffer, 0, buffer, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
                }

                return buffer;
            }
            catch (Exception ex)
            {
               this.LogMessage("Suprema BionEntry:  StartEnroll  ", ex);
               this._lastError = LastError.ERROR_START_ENROLL;
               this._lastErrorString = this.GetStringFromLastError();
               this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
               return null;
            }
        }

        /// <summary>
        /// Sets the fingerprint template of the user
        /// </summary>
        /// <param name="dwEnrollNumber">the employee enroll number</param>
        /// <param name="dwBackupNumber">the fingerprint template back up number (0-9)</param>
        /// <param name="dwMachinePrivilege">privilege (0 -> normal, 1 -> admin)</param>
        /// <param name="dwEnrollData">fingerprint template</param>
        /// <param name="dwPassword">user password</param>
        /// <returns>true/false</returns>
        override public bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            return false;
        }

        override public bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            return false;
        }

        /// <summary>
        /// Sets the template of the user's face
        /// </summary>
        /// <param name="machineNumber">the face index?  (not used)</param>
        /// <param name="dwEnrollNumber">the employee enroll number</param>
        /// <param name="faceIndex">not used</param>
        /// <param name="strFaceData">face template as a string</param>
        /// <param name="length">not used</param>
        /// <returns>true/false</returns>
        override public bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Resets the device
        /// </summary>
        /// <returns>true/false</returns>
        override public bool Restart()
        {
            try
            {
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.Restart(_ip);
                }

                // BS_Reset is sent without pausing polling, and only a zero result counts as
                // success.
                int result = BSSDK.BS_Reset(_handle);

                if (result != 0)
                    throw (new Exception());

                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_CLEAR_LOGS;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Starts the registration of a RFID card number
        /// </summary>
        override public void SetCardNumber(int index, uint cardNumber)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
            }
        }

        /// <summary>
        /// Refreshes the device's screen
        /// </summary>
        /// <returns>true/false</returns>
        override public bool RefreshData()
        {
            return false;
        }

        /// <summary>
        /// Checks for any new employee movements (punches)
        /// </summary>
        /// <returns>true/false</returns>
        override public bool ReleaseMovimentsOnBuffer()
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Removes employee from Hastable cache
        /// </summary>
        /// <param name="key">employee's id</param>
        /// <returns>true/false</returns>
        override public bool RemoveIDFromHashTable(string key)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Cancels whichever operation is currently ongoing
        /// </summary>
        override public bool CancelOperation()
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_CANCEL_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Clears all administrators from the device
        /// </summary>
        /// <returns>true/false</returns>
        override public bool ClearAdministrators()
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Gets device information
        /// </summary>
        /// <param name="dwInfo">information index</param>
        /// <returns></returns>
        override public int GetDeviceInfo(int dwInfo)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return -1;
            }
        }
        
        /// <summary>
        /// Sets time zones for Users - not used
        /// </summary>
        /// <param name="enrollNumber">employee's enroll number</param>
        /// <param name="timeZoneIds">not used</param>
        /// <returns>true/false</returns>
        override public bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Enables employee in device
        /// </summary>
        /// <param name="enrollNumber">the employee enroll number</param>
        /// <param name="enable">true/false</param>
        /// <returns></returns>
        override public bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }
        }

        override public DataTable GetNewRecords()
        {
            try
            {
                // The throw always lands in the catch, which reports ERROR_OPERATION and then
                // returns the result of GetGeneralLogData: the whole filtered log, or null if that
                // read fails.
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return this.GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }

        /// <summary>
        /// Resets the device
        /// </summary>
        /// <returns>true/false</returns>
        override public bool Restart(string idDevice)
        {

            try
            {
                // Behaves like Restart(); idDevice is not used.
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.Restart(_ip);
                }

                int result = BSSDK.BS_Reset(_handle);

                if (result != 0)
                    throw (new Exception());

                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_CLEAR_LOGS;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }

        }
        
        /// <summary>
        /// Unlocks the device door
        /// </summary>
        /// <param name="delay">the door delay</param>
        /// <returns>true/false</returns>
        override public bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing)
        {

            try
            {
                throw (new Exception());
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }

        }
        
        /// <summary>
        /// Changes the timezone of the device
        /// </summary>
        /// <param name="idTimeZone">the id of the timezone</param>
        /// <param name="Sun1">the first hour on Sunday</param>
        /// <param name="Sun2">the second hour on Sunday</param>
        /// <param name="Sun3">the third hour on Sunday</param>
        /// <param name="Mon1">the first hour on Monday</param>
        /// <param name="Mon2">the second hour on Monday</param>
        /// <param name="Mon3">the third hour on Monday</param>
        /// <param name="Tue1">the first hour on Tuesday</param>
        /// <param name="Tue2">the second hour on Tuesday</param>
        /// <param name="Tue3">the third hour on Tuesday</param>
        /// <param name="Wed1">the first hour on Wednesday</param>
        /// <param name="Wed2">the second hour on Wednesday</param>
        /// <param name="Wed3">the third hour on Wednesday</param>
        /// <param name="Thu1">the first hour on Thursday</param>
        /// <param name="Thu2">the second hour on Thursday</param>
        /// <param name="Thu3">the third hour on Thursday</param>
        /// <param name="Fri1">the first hour on Friday</param>
        /// <param name="Fri2">the second hour on Friday</param>
        /// <param name="Fri3">the third hour on Friday</param>
        /// <param name="Sat1">the first hour on Saturday</param>
        /// <param name="Sat2">the second hour on Saturday</param>
        /// <param name="Sat3">the third hour on Saturday</param>
        /// <param name="Hol1Time1">the first hour on the first holiday</param>
        /// <param name="Hol1Time2">the second hour on the first holiday</param>
        /// <param name="Hol1Time3">the third hour on the first holiday</param>
        /// <param name="Hol2Time1">the first hour on the second holiday</param>
        /// <param name="Hol2Time2">the second hour on the second holiday</param>
        /// <param name="Hol2Time3">the third hour on the second holiday</param>
        /// <param name="Hol3Time1">the first hour on the third holiday</param>
        /// <param name="Hol3Time2">the second hour on the third holiday</param>
        /// <param name="Hol3Time3">the third hour on the third holiday</param>
        /// <returns>true/false</returns>
        override public bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3,
                                 int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3,
                                 int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2,
                                 int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2,
                                 int Hol3Time3)
        {

            try
            {
                throw (new Exception());
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }

        }
        
        /// <summary>
        /// Authorizes a user in the device
        /// </summary>
        /// <param name="idEmployee">the id of the employee</param>
        /// <param name="idTimeZone">the id of the timezone</param>
        /// <param name="AuthorizeDoorId">not used</param>
        /// <returns></returns>
        override public bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {

            try
            {
                throw (new Exception());
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }

        }
        #endregion

        #endregion

        #region NOT IMPLEMENTED

        /// <summary>
        /// Sets the fingerprint template of the user
        /// </summary>
        /// <param name="dwEnrollNumber">the employee enroll number</param>
        /// <param name="dwBackupNumber">the fingerprint template back up number (0-9)</param>
        /// <param name="dwMachinePrivilege">privilege (0 -> normal, 1 -> admin)</param>
        /// <param name="dwEnrollData">fingerprint template</param>
        /// <param name="dwPassword">user password</param>
        /// <param name="templateBytes">fingerprint bytes</param>
        /// <returns>true/false</returns>
        override public bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_CONNECT_DEVICE;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Neither path is wrapped in try/catch. In direct mode the connection counts as alive when
        /// BS_GetTime returns 0, and the time written to secs is not used.
        /// </summary>
        override public bool CheckConnection()
        {
            int secs = 0;
            int result;

            if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
            {
               if (!_supremaServer.startServer)
               {
                  _supremaServer.startService();
               }

               return _supremaServer.checkConnect(_ip);
            }
            else
            {
                result = BSSDK.BS_GetTime(_handle, ref secs);
                if (result == 0)
                {
                    return true;
                }
                else
                    return false;
            }

        }
        

        #endregion NOT IMPLEMENTED

        #region MIFARE
        
        /// <summary>
        /// Not used!!
        /// SDK not available
        /// </summary>
        /// <returns></returns>
        public override string ReadTag()
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Not used!!
        /// SDK not available
        /// </summary>
        /// <returns></returns>
        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
            
        }

        #endregion

        #region Net adjustments
        /// <summary>
        /// Reads the system info of the device - readable only - portuguese lang
        /// </summary>
        /// <returns>return all device info</returns>
        public override string ReadSystemInfo()
        {
            try
            {
                // Only server mode reads anything; the direct path returns an empty string without
                // contacting the terminal.
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.ReadSystemInfo(_ip);
                }

                return "";
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return "";
            }

        }


        /// <summary>
        /// Reads the config of the device - readable only - portuguese lang
        /// </summary>
        /// <returns>returns device config</returns>
        public override string ReadConfig()
        {
            try
            {
                // Only server mode reads the configuration; the direct path returns an empty
                // string without contacting the terminal.
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.ReadConfig(_ip);
                }

                return "";
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return "";
            }

        }

        /// <summary>
        /// Configs the management net of device
        /// </summary>
        /// <param name="dhcp"></param>
        /// <param name="useServer"></param>
        /// <param name="syncTime"></param>
        /// <param name="ipAddress"></param>
        /// <param name="gateway"></param>
        /// <param name="subnetMask"></param>
        /// <param name="serverIP"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                // Only server mode applies the settings. The direct path returns true without
                // contacting the terminal, and the catch returns true as well after reporting
                // ERROR_OPERATION.
                if (this._supremaMode == (int)SupremaModeEnum.SUPREMA_MODE_SERVER)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.SetConfigurations(_ip, dhcp, useServer, syncTime, ipAddress, gateway, subnetMask, serverIP, port); 
                }

                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }

        }

        #endregion

        #region InBio Methods

        #region MultiCard

        override public bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }
        }

        override public bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }
        }
        #endregion

        #region Palm
        /// <summary>
        /// Sets the palm template of the user
        /// </summary>
        /// <param name="machineNumber">the machine number</param>
        /// <param name="dwEnrollNumber">the employee enroll number</param>
        /// <param name="index">the palm template index</param>
        /// <param name="template">palm template</param>
        /// <returns>true/false</returns>
        override public bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }
        #endregion

        override public bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            strResult = "";
            try
            {
                throw (new Exception());
            }
            catch
            {
                this._lastError = LastError.ERROR_OPERATION;
                this._lastErrorString = this.GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        

        #endregion

    }
}
