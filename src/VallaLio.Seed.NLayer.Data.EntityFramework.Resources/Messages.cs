/*
 * Error texts. The tests compare thrown messages against these constants, so editing one changes
 * what they expect.
 */
namespace VallaLio.Seed.NLayer.Data.EntityFramework.Resources
{
    public static class Messages
    {
        public const string ContextNotIsEfContextBase = "The context must be an EfContextBase.";

        public const string OrderByCantBeNull = "A paged query needs at least one order by expression.";
    }
}
