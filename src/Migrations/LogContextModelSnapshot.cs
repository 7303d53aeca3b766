/*
 * Records the current EF Core model of LogContext, which the migration tooling compares with the
 * entity classes to work out the next migration. It describes one entity, GLog, mapped to the GLog
 * table with a bigint identity key, required string columns, an offset timestamp and an integer
 * level.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Melrinix.GLog.Data;
using Melrinix.GLog.Models;

namespace Melrinix.GLog.Migrations
{
    [DbContext(typeof(LogContext))]
    class LogContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.21")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Melrinix.GLog.Models.GLog", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Required strings map to nvarchar(max), so the column has no length limit;
                    // the MinLength attributes on the model do not appear in this schema.
                    b.Property<string>("Descriminator")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTimeOffset>("HappenedAt")
                        .HasColumnType("datetimeoffset");

                    // The LogLevel enum is stored as its int value, so reordering the enum members
                    // changes the meaning of rows already stored.
                    b.Property<int>("Level")
                        .HasColumnType("int");

                    b.Property<string>("Message")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Source")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("GLog");
                });
        }
    }
}
