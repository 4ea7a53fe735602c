using System;
using System.Data;

namespace AccessUtils
{
    /// <summary>
    /// The DataTable layouts in which the device connectors hand their data to the program
    /// </summary>
    public static class AccessUtils
    {
        /// <summary>
        /// One row a user; FingerPrints holds a finger table
        /// </summary>
        public static DataTable GenerateUserInformationTable()
        {
            // Connectors fill rows with Rows.Add(values), which matches values by position, so
            // this column order is part of the contract. EnrollNumber is uint here while
            // CardNumber is text.
            return NewTable("Users", ("EnrollNumber", typeof(uint)), ("Name", typeof(string)), ("Group", typeof(string)),
                            ("Privilege", typeof(int)), ("Enabled", typeof(bool)), ("CardNumber", typeof(string)),
                            ("FingerPrints", typeof(DataTable)), ("HasAccess", typeof(bool)), ("DoorsGrantAccess", typeof(int)),
                            ("Faces", typeof(DataTable)), ("Palms", typeof(DataTable)));
        }

        /// <summary>
        /// One row a fingerprint template
        /// </summary>
        public static DataTable GenerateFingerTable()
        {
            // The Suprema connector leaves Template as an empty string. The bytes go in
            // TemplateBytes, and TemplateSize holds their count: 768 per finger.
            return NewTable("Fingers", ("FingerIndex", typeof(int)), ("Template", typeof(string)), ("TemplateSize", typeof(int)),
                            ("TemplateBytes", typeof(byte[])));
        }

        /// <summary>
        /// One row a punch
        /// </summary>
        public static DataTable GenerateGeneralLogTable()
        {
            // EnrollNumber is text in this table, unlike the uint in the Users table.
            return NewTable("GeneralLog", ("EnrollNumber", typeof(string)), ("VerifyMode", typeof(int)), ("InOutMode", typeof(int)),
                            ("WorkCode", typeof(int)), ("Date", typeof(DateTime)), ("CardNumber", typeof(string)), ("TnaEvent", typeof(int)));
        }

        /// <summary>
        /// Columns are added in the order given. A repeated name makes Columns.Add throw
        /// DuplicateNameException.
        /// </summary>
        private static DataTable NewTable(string name, params (string Name, Type Type)[] columns)
        {
            DataTable table = new DataTable(name);
            foreach (var column in columns)
            {
                table.Columns.Add(column.Name, column.Type);
            }
            return table;
        }
    }
}
