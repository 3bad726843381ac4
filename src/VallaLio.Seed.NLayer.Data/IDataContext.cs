using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Seed.NLayer.Data
{
    /// <summary>
    /// The unit of work that a caller holds: views over its entity sets, saving and reverting.
    /// </summary>
    public interface IDataContext
    {
        IDataView<TEntity, TKey> GetView<TEntity, TKey>() where TEntity : Entity<TKey>;

        void ApplyChanges(bool rollbackIfFail = false);

        void RevertChanges();
    }
}
