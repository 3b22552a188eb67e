// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using CommonAI.Zone.Helper;

namespace CommonAI.RTS.Manhattan
{
    /// <summary>
    /// Holds the terrain map a zone moves on; the stand-in does no path finding.
    /// </summary>
    public class AstarManhattan
    {
        public class MMapNode
        {
            public readonly float PosX;
            public readonly float PosY;

            public MMapNode(float x, float y)
            {
                this.PosX = x;
                this.PosY = y;
            }
        }

        public readonly int MapTemplateID;
        public readonly ZoneManhattanMap Map;

        public AstarManhattan(int mapTemplateID, ZoneManhattanMap map, bool inexact, int spaceSize)
        {
            this.MapTemplateID = mapTemplateID;
            this.Map = map;
        }

        /// <summary>
        /// The node at (x, y) when its cell is open, else null.
        /// </summary>
        public MMapNode FindNearMoveableNode(float x, float y, float distance)
        {
            if (Map.GetValue((int)Math.Floor(x), (int)Math.Floor(y)) != 0)
            {
                return null;
            }
            return new MMapNode(x, y);
        }
    }
}
