/*
 * Describes a battlefield grid of WIDTH by HEIGHT cells, with one terrain character per cell.
 */
namespace Game.Data
{
    /// <summary>
    /// 战场
    /// </summary>
    public class BattleField
    {
        public const int WIDTH = 32;
        public const int HEIGHT = 20;

        public BattleField()
        {
        }

        public short Id { get; set; }
        public string Terrain { get; set; }
        public Point CastleLocation { get; set; }

        public TerrainType GetTerrainByPoint(Point pos)
        {
            // Row-major index: point (3, 2) reads character 2*32+3 = 67, and that character is
            // cast to TerrainType.
            return (TerrainType)Terrain[pos.Y * WIDTH + pos.X];
        }
    }
}
