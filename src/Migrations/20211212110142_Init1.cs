/*
 * Creates and drops the single GLog table that stores log entries; Up and Down are inverse steps
 * applied by EF Core migrations, and the column shape matches the model recorded in the designer
 * file.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Melrinix.GLog.Migrations
{
    public partial class Init1 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every column is non-nullable, and Id is an identity column starting at 1 and
            // increasing by 1.
            migrationBuilder.CreateTable(
                name: "GLog",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Descriminator = table.Column<string>(nullable: false),
                    Source = table.Column<string>(nullable: false),
                    HappenedAt = table.Column<DateTimeOffset>(nullable: false),
                    Level = table.Column<int>(nullable: false),
                    Message = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GLog", x => x.Id);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removing the table in Down also deletes every stored log row.
            migrationBuilder.DropTable(
                name: "GLog");
        }
    }
}
