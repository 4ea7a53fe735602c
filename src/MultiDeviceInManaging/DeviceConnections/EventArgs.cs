/*
 * Carries the data of the connector events. Each class's constructor copies its arguments into
 * get-only properties, so handlers can read them but not reassign them. DeviceConnErrorEventArgs
 * goes with OnErrorConnectingDevice, DeviceConnVerifyEventArgs with OnUserVerify,
 * RFIDCardVerifyEventArgs with OnRFIDCardVerify and EnrollFingerUSBEventArgs with
 * OnEnrollFingerUSB, as the event declarations in DeviceConnection pair them.
 */
using System;

namespace DeviceConnections
{
    public class DeviceConnErrorEventArgs : EventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string error)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Date = date;
            Error = error;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public DateTime Date { get; }
        public string Error { get; }
    }

    public class DeviceConnVerifyEventArgs : EventArgs
    {
        /// <summary>
        /// Card and door numbers are strings here, while the enroll number, event type, T&amp;A
        /// event and work code are ints.
        /// </summary>
        public DeviceConnVerifyEventArgs(string idDevice, string name, string ip, int enrollNumber, int eventType, DateTime date,
                                         int verifyMode, string cardNumber, string doorNumber, int tnaEvent, int workCode)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            EnrollNumber = enrollNumber;
            EventType = eventType;
            Date = date;
            VerifyMode = verifyMode;
            CardNumber = cardNumber;
            DoorNumber = doorNumber;
            TnaEvent = tnaEvent;
            WorkCode = workCode;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public int EnrollNumber { get; }
        public int EventType { get; }
        public DateTime Date { get; }
        public int VerifyMode { get; }
        public string CardNumber { get; }
        public string DoorNumber { get; }
        public int TnaEvent { get; }
        public int WorkCode { get; }
    }

    public class RFIDCardVerifyEventArgs : EventArgs
    {
        /// <summary>
        /// Card number and custom ID arrive as uint, unlike the string card number of the verify
        /// arguments.
        /// </summary>
        public RFIDCardVerifyEventArgs(string idDevice, string name, string ip, uint cardNumber, uint customId)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            CardNumber = cardNumber;
            CustomId = customId;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public uint CardNumber { get; }
        public uint CustomId { get; }
    }

    public class EnrollFingerUSBEventArgs : EventArgs
    {
        public EnrollFingerUSBEventArgs(string idDevice, string name, DateTime date, byte[] template)
        {
            IdDevice = idDevice;
            Name = name;
            Date = date;
            // Only the array reference is stored, so the caller and every handler share one
            // template buffer, and its bytes can still be changed through it.
            Template = template;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public DateTime Date { get; }
        public byte[] Template { get; }
    }
}
