// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonLang;
using CommonLang.Vector;

namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// A named round region of the scene; tells when a unit walks into it.
    /// </summary>
    public class ZoneRegion
    {
        public delegate void UnitEnterHandler(ZoneRegion region, InstanceUnit unit);

        private readonly InstanceZone mZone;
        private readonly HashSet<uint> mInside = new HashSet<uint>();

        public event UnitEnterHandler OnUnitEnter;

        public ZoneRegion(InstanceZone zone, string name, float x, float y, float radius)
        {
            mZone = zone;
            Name = name;
            X = x;
            Y = y;
            Radius = radius;
            Enable = true;
        }

        public string Name { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Radius { get; private set; }
        public bool Enable { get; set; }

        public IVector2 Pos
        {
            get { return new TVector2(X, Y); }
        }

        public bool IsInRegion(float x, float y)
        {
            return CMath.includeRoundPoint(X, Y, Radius, x, y);
        }

        public TVector2 getRandomPos(Random random)
        {
            float angle = (float)(random.NextDouble() * Math.PI * 2);
            float dist = (float)(random.NextDouble() * Radius);
            return new TVector2(X + (float)Math.Cos(angle) * dist, Y + (float)Math.Sin(angle) * dist);
        }

        /// <summary>
        /// Counts the objects of type T inside that pass the test (and are in aoi, when given).
        /// </summary>
        public int getObjectsCountInRegion<T>(Predicate<T> select, ObjectAoiStatus aoi) where T : InstanceZoneObject
        {
            int count = 0;
            foreach (InstanceZoneObject o in mZone.AllObjects)
            {
                T t = o as T;
                if (t != null && IsInRegion(t.X, t.Y) && (aoi == null || t.AoiStatus == aoi) && (select == null || select(t)))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Fires OnUnitEnter for each unit that was outside at the last update and is inside now.
        /// </summary>
        internal void Update()
        {
            foreach (InstanceUnit u in mZone.AllUnits)
            {
                bool inside = Enable && IsInRegion(u.X, u.Y);
                if (inside && mInside.Add(u.ID))
                {
                    if (OnUnitEnter != null)
                    {
                        OnUnitEnter(this, u);
                    }
                }
                else if (!inside)
                {
                    mInside.Remove(u.ID);
                }
            }
        }
    }
}
