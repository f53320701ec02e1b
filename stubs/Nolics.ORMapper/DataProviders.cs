// In-memory replacement of the Nolics ORM (the real one can't be had): the SQL provider types, present only so the
// library's ADO.NET branches compile. No SQL database exists here; the in-memory provider is none of these.
using System;
using System.Data;
using System.Reflection;
using Nolics.ORMapper.Base;

namespace Nolics.ORMapper.DataProviders
{
    /// <summary>A provider over an SQL database. Not available in the in-memory replacement.</summary>
    public abstract class SQLDataProvider : OdbDataProvider
    {
        public Connection GetConnection()
        {
            throw new NotSupportedException("No SQL database is available to the in-memory ORM.");
        }

        public void ReleaseConnection(Connection connection)
        {
            throw new NotSupportedException("No SQL database is available to the in-memory ORM.");
        }
    }

    public abstract class SqlServer2000Provider : SQLDataProvider
    {
    }

    public abstract class SqlServer2005Provider : SQLDataProvider
    {
    }

    public abstract class OracleProvider : SQLDataProvider
    {
    }

    /// <summary>A database connection of an SQL provider. Not available in the in-memory replacement.</summary>
    public class Connection
    {
        private Connection()
        {
        }

        public IDbCommand CreateCommand()
        {
            throw new NotSupportedException("No SQL database is available to the in-memory ORM.");
        }

        public void BeginTransaction()
        {
            throw new NotSupportedException("No SQL database is available to the in-memory ORM.");
        }

        public void Commit()
        {
            throw new NotSupportedException("No SQL database is available to the in-memory ORM.");
        }
    }

    /// <summary>Registers an assembly's mapped classes. The in-memory store reads the classes when rows are
    /// written, so there is nothing to register.</summary>
    public static class DataConnection
    {
        public static void Initialize(bool designMode, Assembly assembly)
        {
        }
    }
}
