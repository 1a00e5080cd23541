/*
 * Contract for cached items that carry a settable CreateDate timestamp.
 */
using System;

namespace SCADA.CommonLib
{
    public interface ICacheItem
    {
        DateTime CreateDate { get; set; }

    }
}
