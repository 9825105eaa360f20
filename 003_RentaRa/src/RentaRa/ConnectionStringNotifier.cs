using System.Collections.Generic;

namespace RentaRa
{
    /// <summary>
    /// A database connection a page registered for "Upgrade SQL Files".
    /// </summary>
    public class ConnectionStringUpdated
    {
        public string ServiceName { get; set; }
        public string DatabaseName { get; set; }
        public string ConnectionString { get; set; }
    }

    public interface IConnectionStringNotifier
    {
        void NotifyConnectionStringChanged(string serviceName, string databaseName, string connectionString);
    }

    /// <summary>
    /// The one list of registered connections that the pages fill and the General page upgrades.
    /// A page registering the same service and database again replaces its connection string.
    /// </summary>
    public class ConnectionStringNotifier : IConnectionStringNotifier
    {
        public static ConnectionStringNotifier Instance { get; } = new ConnectionStringNotifier();

        public List<ConnectionStringUpdated> ConnectionStrings { get; } = new List<ConnectionStringUpdated>();

        public void NotifyConnectionStringChanged(string serviceName, string databaseName, string connectionString)
        {
            ConnectionStrings.RemoveAll(cs => cs.ServiceName == serviceName && cs.DatabaseName == databaseName);
            ConnectionStrings.Add(new ConnectionStringUpdated { ServiceName = serviceName, DatabaseName = databaseName, ConnectionString = connectionString });
        }
    }
}
