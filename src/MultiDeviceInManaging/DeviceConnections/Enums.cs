/*
 * LastError selects the text of DeviceConnection.GetStringFromLastError, where ERROR_OPERATION and
 * unlisted values give the unsupported-operation message. SupremaModeEnum is passed around as an
 * int, with direct being 0 and server 1.
 */
namespace DeviceConnections
{
    public enum LastError
    {
        ERROR_CONNECT_DEVICE,
        ERROR_DISCONNECT_DEVICE,
        ERROR_ENABLE_DEVICE,
        ERROR_CLEAR_LOGS,
        ERROR_CLEAR_DATA,
        ERROR_SETTIME,
        ERROR_SET_DEVICE_INFO,
        ERROR_READ_DEVICE,
        ERROR_READ_USERS,
        ERROR_FIRMWARE_VERSION,
        ERROR_READ_GENERAL_LOG,
        ERROR_OPERATION,
        ERROR_OPEN_DOOR,
        ERROR_SET_TIMEZONE,
        ERROR_READ_CARD,
        ERROR_START_ENROLL,
        ERROR_CANCEL_OPERATION
    }

    public enum TimeTrackDevicesType
    {
        SUPREMA_BIOSTATION2
    }

    public enum DevicesType
    {
        SUPREMA_BIOSTATION2
    }

    public enum SupremaModeEnum
    {
        SUPREMA_MODE_DIRECT,
        SUPREMA_MODE_SERVER
    }
}
