/*
 * One call, Configure, which the tests' initializers use to set themselves up.
 */
namespace VallaLio.Seed.NLayer.Data
{
    public interface IDataInitializer
    {
        void Configure();
    }
}
