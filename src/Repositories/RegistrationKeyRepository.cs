/*
 * Looks up license registration rows in the MySQL table admin_registration_keys by machine ID,
 * opening a new connection from AppConstants.MySqlConnectionString for each call. IsUserAvailable
 * only counts matching rows, while GetByMachineId reads the newest match and Map copies it into a
 * RegistrationKeyRecord. Neither method writes to the table.
 */
using System;
using Talromex.Models;
using Talromex.Utilities;
using MySqlConnector;

namespace Talromex.Repositories
{
    /// <summary>
    /// Read access to the MySQL license store: the key-availability check and the
    /// per-machine registration record.
    /// </summary>
    public sealed class RegistrationKeyRepository : IRegistrationKeyRepository
    {
        /// <summary>
        /// Lists the columns in the order Map reads them, id at 0 through expiry_date at 11;
        /// GetByMachineId's query spells out the same list.
        /// </summary>
        private const string SelectColumns =
            "id, client_name, agent_name, address, mobile, city, state, machine_id, registration_key, key_type, created_at, expiry_date";

        /// <summary>True when an activation key exists for the given Machine ID (registered key).</summary>
        public bool IsUserAvailable(string machineId)
        {
            // Null or blank IDs return false without touching the database; other IDs are trimmed
            // before the comparison.
            if (string.IsNullOrWhiteSpace(machineId))
                return false;

            using (var conn = new MySqlConnection(AppConstants.MySqlConnectionString))
            {
                conn.Open();
                using (var cmd = new MySqlCommand(
                    "SELECT COUNT(*) FROM admin_registration_keys WHERE machine_id = @machineId", conn))
                {
                    cmd.Parameters.AddWithValue("@machineId", machineId.Trim());
                    // Convert.ToInt64 takes the count that ExecuteScalar returns, and any count
                    // above zero means at least one key row exists for the machine.
                    return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
                }
            }
        }

        /// <summary>The registration record for the given Machine ID, or <c>null</c> if
        /// none exists. Read-only.</summary>
        public RegistrationKeyRecord GetByMachineId(string machineId)
        {
            if (string.IsNullOrWhiteSpace(machineId))
                return null;

            using (var conn = new MySqlConnection(AppConstants.MySqlConnectionString))
            {
                conn.Open();
                // A machine may have several rows; ORDER BY id DESC LIMIT 1 picks the one with the
                // highest id, and when no row matches the method returns null.
                using (var cmd = new MySqlCommand(
                    "SELECT id, client_name, agent_name, address, mobile, city, state, machine_id, registration_key, key_type, created_at, expiry_date FROM admin_registration_keys WHERE machine_id = @machineId ORDER BY id DESC LIMIT 1",
                    conn))
                {
                    cmd.Parameters.AddWithValue("@machineId", machineId.Trim());
                    using (var r = cmd.ExecuteReader())
                        return r.Read() ? Map(r) : null;
                }
            }
        }

        /// <summary>
        /// The id column is read directly with GetInt32; NULL text columns become string.Empty and
        /// NULL dates stay null.
        /// </summary>
        private static RegistrationKeyRecord Map(MySqlDataReader r)
        {
            return new RegistrationKeyRecord
            {
                Id = r.GetInt32(0),
                ClientName = r.IsDBNull(1) ? string.Empty : r.GetString(1),
                AgentName = r.IsDBNull(2) ? string.Empty : r.GetString(2),
                Address = r.IsDBNull(3) ? string.Empty : r.GetString(3),
                Mobile = r.IsDBNull(4) ? string.Empty : r.GetString(4),
                City = r.IsDBNull(5) ? string.Empty : r.GetString(5),
                State = r.IsDBNull(6) ? string.Empty : r.GetString(6),
                MachineId = r.IsDBNull(7) ? string.Empty : r.GetString(7),
                RegistrationKey = r.IsDBNull(8) ? string.Empty : r.GetString(8),
                KeyType = r.IsDBNull(9) ? string.Empty : r.GetString(9),
                CreatedAt = r.IsDBNull(10) ? (DateTime?)null : r.GetDateTime(10),
                ExpiryDate = r.IsDBNull(11) ? (DateTime?)null : r.GetDateTime(11)
            };
        }
    }
}
