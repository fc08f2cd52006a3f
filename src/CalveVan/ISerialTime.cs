/*
 * Clock contract that exposes the current time as a long through Now.
 */
using UnityEngine;

namespace CalveVan
{
    public interface ISerialTime
    {
        long Now { get; }

    }
}
