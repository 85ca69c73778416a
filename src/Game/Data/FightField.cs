/*
 * Describes a fight field, its blocked and fitting locations, and which terrain types it accepts;
 * Terrains can only be set from outside, and each of its characters is one accepted TerrainType.
 */
using System;
using System.Linq;

namespace Game.Data
{
    public class FightField
    {
        public FightField()
        {
        }

        public int Id { get; set; }
        public string Terrains { private get; set; }
        public Point[] NoPassLocations { get; set; }
        public Point[] FitPassLocations { get; set; }

        public bool ApplyTerrain(TerrainType terrain)
        {
            return Terrains.Contains((char)terrain);
        }
    }
}
