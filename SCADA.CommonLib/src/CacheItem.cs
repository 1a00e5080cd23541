/*
 * Pairs one cached value with the creation time used for age-based expiry.
 */
using System;

namespace SCADA.CommonLib
{
    public class CacheItem<T> : ICacheItem
    {
        public DateTime CreateDate { get; set; }
        public T Value { get; set; }
    }
}
