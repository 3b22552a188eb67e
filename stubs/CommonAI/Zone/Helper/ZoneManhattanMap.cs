// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonLang;

namespace CommonAI.Zone.Helper
{
    /// <summary>
    /// A zone's terrain grid: one value per cell (0 = open), set by SetValue.
    /// </summary>
    public class ZoneManhattanMap
    {
        private readonly HashMap<long, int> mValues = new HashMap<long, int>();

        public readonly ZoneInfo Data;
        public readonly TERRAIN_DEF TerrainDefinition;

        public ZoneManhattanMap(ZoneInfo data, TERRAIN_DEF terrainDefinition)
        {
            this.Data = data;
            this.TerrainDefinition = terrainDefinition;
        }

        public int GetValue(int bx, int by)
        {
            return mValues.Get(((long)bx << 32) | (uint)by);
        }

        public virtual bool SetValue(int bx, int by, int value)
        {
            mValues.Put(((long)bx << 32) | (uint)by, value);
            return true;
        }
    }
}
