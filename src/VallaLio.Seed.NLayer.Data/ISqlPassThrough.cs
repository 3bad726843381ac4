/*
 * Supplies SQL text; its arguments can shape it, such as the placeholder count.
 */
namespace VallaLio.Seed.NLayer.Data
{
    public interface ISqlPassThrough
    {
        string Sql(params object[] sqlArgs);
    }
}
