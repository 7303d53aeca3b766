// Stand-in for SQL Server, which can't be had on these machines: the part of the SqlServer provider that src/ uses,
// handing the work on to SQLite, on a file named after the connection string's Initial Catalog in the working directory.
using System;
using System.Data.Common;
using System.Linq;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            var catalog = new DbConnectionStringBuilder { ConnectionString = connectionString }["Initial Catalog"];
            return optionsBuilder.UseSqlite("Data Source=" + catalog + ".db")
                .ReplaceService<IModelCustomizer, SortableDateTimeOffsetCustomizer>()
                .ReplaceService<IMigrationsSqlGenerator, ClrTypeColumnsSqlGenerator>();
        }
    }

    // SQLite can't ORDER BY a DateTimeOffset: keep them as sortable text.
    internal class SortableDateTimeOffsetCustomizer : RelationalModelCustomizer
    {
        public SortableDateTimeOffsetCustomizer(ModelCustomizerDependencies dependencies) : base(dependencies) { }

        public override void Customize(ModelBuilder modelBuilder, DbContext context)
        {
            base.Customize(modelBuilder, context);
            foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetProperties()).Where(p => p.ClrType == typeof(DateTimeOffset)))
            {
                property.SetValueConverter(new DateTimeOffsetToStringConverter());
            }
        }
    }

    // The migrations name SQL Server column types: let SQLite pick each column's type from its CLR type.
    internal class ClrTypeColumnsSqlGenerator : SqliteMigrationsSqlGenerator
    {
        public ClrTypeColumnsSqlGenerator(MigrationsSqlGeneratorDependencies dependencies, IRelationalAnnotationProvider annotations) : base(dependencies, annotations) { }

        protected override void ColumnDefinition(string schema, string table, string name, ColumnOperation operation, IModel model, MigrationCommandListBuilder builder)
        {
            base.ColumnDefinition(schema, table, name, operation, null, builder);
        }
    }
}

namespace Microsoft.EntityFrameworkCore.Metadata
{
    /// <summary>
    /// Only IdentityColumn exists here, as value 0; the SqlServer provider's enum also has None and
    /// SequenceHiLo, which come before it.
    /// </summary>
    public enum SqlServerValueGenerationStrategy
    {
        IdentityColumn
    }
}
