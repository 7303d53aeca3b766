/*
 * Entity Framework Core context exposing the GLog table on SQL Server. The database name is set
 * per instance, and the server name is looked up each time the context is configured.
 */
using Melrinix.GLog.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;

namespace Melrinix.GLog.Data
{
    public class LogContext : DbContext
    {
        /// <summary>
        /// Default database name; it stays in use with the parameterless constructor, and the other
        /// constructor replaces it.
        /// </summary>
        private string _dbName = "MelrinixLogDb";
        public LogContext()
        {
        }
        public LogContext(string dbName)
        {
            _dbName = dbName;
        }
        public DbSet<Models.GLog> GLog { get; set; }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            string connectionString = "Data Source=" + GetServerName() + ";Initial Catalog=" + _dbName + ";Persist Security Info=True;User ID = <user>; Password = <password>;";
            optionsBuilder.UseSqlServer(connectionString);
        }

        /// <summary>
        /// Returns the trimmed contents of ServerName.txt in the application base directory when
        /// that file holds non-whitespace text; otherwise the LOGSQL instance on this machine, e.g.
        /// host PC1 gives PC1\LOGSQL.
        /// </summary>
        private static string GetServerName()
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "ServerName.txt";
            if (File.Exists(filePath))
            {
                string serverNameFile = File.ReadAllText(filePath);
                if (!string.IsNullOrWhiteSpace(serverNameFile))
                {
                    return serverNameFile.Trim();
                }
            }
            return Environment.MachineName + "\\LOGSQL";
        }
    }
}
