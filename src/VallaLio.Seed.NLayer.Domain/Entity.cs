using System.Collections.Generic;

namespace VallaLio.Seed.NLayer.Domain
{
    /// <summary>
    /// An entity whose key is the property Id, mapped by convention.
    /// </summary>
    public abstract class Entity<T> : EntityBase
    {
        public T Id { get; set; }

        public override object Key
        {
            get { return Id; }
        }

        /// <summary>
        /// The default value of T (0, null) is not a valid id.
        /// </summary>
        public static bool IsValidId(T id)
        {
            return !EqualityComparer<T>.Default.Equals(id, default(T));
        }
    }
}
