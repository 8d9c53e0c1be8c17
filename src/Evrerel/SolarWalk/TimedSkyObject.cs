/*
 * Serves as the dictionary key for the provider's row caches, built from a sky object's id and
 * type plus its time behaviour, so one body can have several cached rows.
 */
using System;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public struct TimedSkyObject : IEquatable<TimedSkyObject>
    {
        public readonly int           Id;
        public readonly SkyObjectType Type;
        public readonly SelectTime  SelectTime;

        public TimedSkyObject(SkyObject skyObject, SelectTime selectTime)
        {
            Id = skyObject.id;
            Type = skyObject.type;
            SelectTime = selectTime;
        }

        public bool Equals(TimedSkyObject other)
        {
            // The object reference itself is not kept, so bodies that share an id and type also
            // share a key.
            return Id == other.Id && Type == other.Type && SelectTime.Equals(other.SelectTime);
        }

        public override bool Equals(object obj)
        {
            return obj is TimedSkyObject && Equals((TimedSkyObject)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ Type.GetHashCode() ^ SelectTime.GetHashCode();
        }
    }
}
