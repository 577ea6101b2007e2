/*
 * Reads the MyDatabase and Security connection strings from the application configuration each
 * time a property is read; if an entry is missing, the indexer returns null and the property
 * access throws.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace MultiChild
{
    internal static class Database
    {
        internal static String MyDatabaseConnection
        {
            get
            {
                return ConfigurationManager.ConnectionStrings["MyDatabase"].ConnectionString;
            }
        }

        internal static String SecurityConnection
        {
            get
            {
                return ConfigurationManager.ConnectionStrings["Security"].ConnectionString;
            }
        }

    }
}
