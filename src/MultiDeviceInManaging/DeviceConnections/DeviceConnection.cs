/*
 * Defines the abstract base that every device connector derives from. The constructor copies the
 * device's identity, address and Suprema settings into protected fields, and derived classes then
 * implement the long list of abstract operations against their device. The events are raised only
 * through the protected helper methods, since a derived class cannot invoke a base class event
 * itself. LogMessage writes timestamped lines to standard error, and GetStringFromLastError turns
 * the _lastError code a connector keeps into readable text. Only the constructor assigns fields in
 * this class; connection state and error codes are left for derived classes to set.
 */
using System;
using System.Collections;
using System.Data;

namespace DeviceConnections
{
    /// <summary>
    /// The connect and disconnect events share this signature, which passes only the device's id
    /// string rather than an EventArgs object.
    /// </summary>
    public delegate void DeviceConnectionEventHandler(object sender, string idDevice);

    /// <summary>
    /// The base of every device connector of MultiDeviceInManaging
    /// </summary>
    public abstract class DeviceConnection
    {
        /// <summary>
        /// Static, so one flag is shared by every connector in the process rather than kept per
        /// device.
        /// </summary>
        protected static bool _supremaInitSDK;

        /// <summary>
        /// Identity and address of the device, filled once by the constructor from its arguments of
        /// the same names.
        /// </summary>
        protected string _idDevice;
        protected string _name;
        protected uint _serialNumber;
        protected string _ip;
        protected int _port;
        /// <summary>
        /// Holds a SupremaModeEnum value as an int; the example passes SUPREMA_MODE_DIRECT, which
        /// is 0.
        /// </summary>
        protected int _supremaMode;
        /// <summary>
        /// The constructor stores only the reference the caller hands in, so connectors given the
        /// same server object share it.
        /// </summary>
        protected SupremaServer.SupremaServer _supremaServer;

        protected bool _connected;
        /// <summary>
        /// Starts at the first LastError member, ERROR_CONNECT_DEVICE, so GetStringFromLastError
        /// reports a connect error until a derived class stores another code.
        /// </summary>
        protected LastError _lastError;
        protected string _lastErrorString;
        protected TimeTrackDevicesType _timeTrackDeviceType;
        protected DevicesType _deviceType;

        /// <summary>
        /// Each event is raised through its protected helper below, and subscribers run
        /// synchronously on whichever thread calls that helper.
        /// </summary>
        public event DeviceConnectionEventHandler OnConnectedDevice;
        public event DeviceConnectionEventHandler OnDisconnectedDevice;
        public event EventHandler<DeviceConnErrorEventArgs> OnErrorConnectingDevice;
        public event EventHandler<DeviceConnVerifyEventArgs> OnUserVerify;
        public event EventHandler<RFIDCardVerifyEventArgs> OnRFIDCardVerify;
        public event EventHandler<EnrollFingerUSBEventArgs> OnEnrollFingerUSB;

        protected DeviceConnection(string idDevice, string name, string location, uint serialNumber,
                                   string ip, int port, int intervalRealTime, int supremaMode, SupremaServer.SupremaServer supremaServer,
                                   bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated,
                                   bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
        {
            this._idDevice = idDevice;
            this._name = name;
            this._serialNumber = serialNumber;
            this._ip = ip;
            this._port = port;
            this._supremaMode = supremaMode;
            this._supremaServer = supremaServer;
        }

        /// <summary>
        /// A derived class cannot invoke a base class's event directly, so these protected helpers
        /// are how it raises each one. The null-conditional call makes raising with no subscriber
        /// do nothing, and an exception thrown by a handler propagates back to the caller.
        /// </summary>
        protected void ConnectedDevice(object sender, string idDevice)
        {
            OnConnectedDevice?.Invoke(sender, idDevice);
        }

        protected void DisconnectedDevice(object sender, string idDevice)
        {
            OnDisconnectedDevice?.Invoke(sender, idDevice);
        }

        protected void ErrorConnectingDevice(object sender, DeviceConnErrorEventArgs e)
        {
            OnErrorConnectingDevice?.Invoke(sender, e);
        }

        protected void UserVerify(object sender, DeviceConnVerifyEventArgs e)
        {
            OnUserVerify?.Invoke(sender, e);
        }

        protected void RFIDCardVerify(object sender, RFIDCardVerifyEventArgs e)
        {
            OnRFIDCardVerify?.Invoke(sender, e);
        }

        protected void EnrollFingerUSB(object sender, EnrollFingerUSBEventArgs e)
        {
            OnEnrollFingerUSB?.Invoke(sender, e);
        }

        /// <summary>
        /// Writes to standard error rather than standard output, so log lines stay apart from the
        /// example's console output. The timestamp is local time on a 24-hour clock, followed by
        /// the device name.
        /// </summary>
        protected void LogMessage(string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + this._name + ": " + message);
        }

        /// <summary>
        /// Appends only the exception's Message in parentheses; the stack trace and any inner
        /// exception are not written.
        /// </summary>
        protected void LogMessage(string message, Exception ex)
        {
            this.LogMessage(message + " (" + ex.Message + ")");
        }

        /// <summary>
        /// Maps the stored code to fixed English text. ERROR_OPERATION and any value with no case,
        /// such as an integer cast outside the enum, fall through to the unsupported-operation
        /// message.
        /// </summary>
        protected string GetStringFromLastError()
        {
            switch (this._lastError)
            {
                case LastError.ERROR_CONNECT_DEVICE: return "Error connecting to the device";
                case LastError.ERROR_DISCONNECT_DEVICE: return "Error disconnecting from the device";
                case LastError.ERROR_ENABLE_DEVICE: return "Error enabling the device";
                case LastError.ERROR_CLEAR_LOGS: return "Error clearing the logs";
                case LastError.ERROR_CLEAR_DATA: return "Error clearing the data";
                case LastError.ERROR_SETTIME: return "Error setting the time";
                case LastError.ERROR_SET_DEVICE_INFO: return "Error setting the user information";
                case LastError.ERROR_READ_DEVICE: return "Error reading the user";
                case LastError.ERROR_READ_USERS: return "Error reading the users";
                case LastError.ERROR_FIRMWARE_VERSION: return "Error reading the firmware version";
                case LastError.ERROR_READ_GENERAL_LOG: return "Error reading the log";
                case LastError.ERROR_OPEN_DOOR: return "Error opening the door";
                case LastError.ERROR_SET_TIMEZONE: return "Error setting the time zone";
                case LastError.ERROR_READ_CARD: return "Error reading the card";
                case LastError.ERROR_START_ENROLL: return "Error enrolling the fingerprint";
                case LastError.ERROR_CANCEL_OPERATION: return "Error cancelling the operation";
                case LastError.ERROR_OPERATION:
                default: return "Operation not supported by the device";
            }
        }

        /// <summary>
        /// Every connector must give each of the operations below a body, including those its
        /// device cannot perform; most report success as a bool.
        /// </summary>
        public abstract bool InitSDK();
        public abstract bool ConnectEthernet();
        public abstract bool ConnectCOM();
        public abstract bool Disconnect();
        public abstract bool EnableDevice(bool enable);
        public abstract bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool SetDeviceTime(int timeZoneGMT);
        /// <summary>
        /// The two overloads differ only by scheduleGroup; the example calls the ten-argument one,
        /// passing the templates of all fingers in one byte array.
        /// </summary>
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, byte[] faceTemplates);
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        public abstract DataTable GetAllUserInfo();
        public abstract DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm);
        public abstract string FirmwareVersion();
        /// <summary>
        /// Filtering by dates is tied to the byPeriod flag; the example passes false with
        /// DateTime.Now for both bounds.
        /// </summary>
        public abstract DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        /// <summary>
        /// UnlockDoor and Restart each have a second overload taking idDevice, and the UnlockDoor
        /// one also takes a manualClosing flag.
        /// </summary>
        public abstract bool UnlockDoor(int delay, int doorNumber);
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        public abstract bool ReadCard();
        public abstract string ReadCardWithReturn();
        public abstract string ReadFingerPrint();
        public abstract DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SwitchRelay(string idDevice, int doorNumber, bool activate);
        public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, string text);
        public abstract string ProductCode();
        public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
        public abstract int GetDeviceStatus(int dwInfo);
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        /// <summary>
        /// The three SetEnrollData overloads add, in turn, raw template bytes and then a
        /// fingerprint version to the string form.
        /// </summary>
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        public abstract bool Restart();
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool RefreshData();
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool CancelOperation();
        public abstract bool ClearAdministrators();
        public abstract int GetDeviceInfo(int dwInfo);
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        public abstract DataTable GetNewRecords();
        public abstract bool Restart(string idDevice);
        public abstract bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing);
        /// <summary>
        /// Takes three values for each of the seven weekdays and three for each of three holiday
        /// sets, so 21 + 9 = 30 integers follow the id.
        /// </summary>
        public abstract bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3,
                                         int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3,
                                         int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        public abstract bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        public abstract bool CheckConnection();
        public abstract string ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        /// <summary>
        /// The result text comes back through the out parameter alongside the bool.
        /// </summary>
        public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
    }
}
