namespace VallaLio.Seed.NLayer.Domain
{
    /// <summary>
    /// Base of every entity. Key is the value that the data layer hands to Find.
    /// </summary>
    public abstract class EntityBase
    {
        public abstract object Key { get; }
    }
}
