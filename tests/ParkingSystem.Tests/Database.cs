/*
 * Gives tests a single value read straight from the portal's MariaDB database. Scalar opens a
 * fresh connection per call, to PARKING_DB or a local default, binds the named parameters and
 * returns the first column of the first row, or null when no row comes back.
 */
using MySqlConnector;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// Reads the portal's MariaDB database directly, for what no page shows (the error log).
    /// </summary>
    public static class Database
    {
        static readonly string Connection = Environment.GetEnvironmentVariable("PARKING_DB")
            ?? "Server=127.0.0.1;Port=3307;User ID=parking;Password=parking;Database=ParkingSystem;";

        public static object Scalar(string sql, params (string, object)[] parameters)
        {
            using (var connection = new MySqlConnection(Connection))
            using (var command = new MySqlCommand(sql, connection))
            {
                foreach (var p in parameters)
                    command.Parameters.AddWithValue(p.Item1, p.Item2);
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
