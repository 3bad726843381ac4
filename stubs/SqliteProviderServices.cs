// Stand-in: Entity Framework 6 provider services for SQLite. System.Data.SQLite.EF6 generates the
// manifest and the SQL with its parameters; Microsoft.Data.Sqlite runs them, on x86 and Arm alike.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.SQLite.EF6;
using Microsoft.Data.Sqlite;

namespace SqliteStandIn
{
    public class SqliteProviderServices : DbProviderServices
    {
        private const string ManifestToken = "ISO8601";

        private readonly DbProviderServices generator =
            (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return generator.GetProviderManifest(ManifestToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return new SqliteCommandDefinition(generator.CreateCommandDefinition(providerManifest, commandTree).CreateCommand());
        }
    }

    /// <summary>
    /// Makes a new Microsoft.Data.Sqlite command from the generated one each time, since a
    /// SqliteCommand cannot be cloned.
    /// </summary>
    public class SqliteCommandDefinition : DbCommandDefinition
    {
        private readonly DbCommand generated;

        public SqliteCommandDefinition(DbCommand generated)
        {
            this.generated = generated;
        }

        public override DbCommand CreateCommand()
        {
            var command = new SqliteCommand(generated.CommandText.Replace("last_rows_affected()", "changes()"));
            foreach (DbParameter parameter in generated.Parameters)
            {
                // Size is not copied: Microsoft.Data.Sqlite would truncate the value to it.
                command.Parameters.Add(new SqliteParameter
                {
                    ParameterName = parameter.ParameterName,
                    DbType = parameter.DbType,
                    Direction = parameter.Direction,
                    Value = parameter.Value ?? DBNull.Value
                });
            }
            return command;
        }
    }
}
