/*
 * Pairs a general with a map point; only the Found flag, false at first, can be changed after
 * construction.
 */
namespace Game.Logic
{
    using Game.Data;

    public class BattleHero
    {
        public BattleHero(General general, Point location)
        {
            this.HeroGeneral = general;
            this.Location = location;
            this.Found = false;
        }

        public bool Found { get; set; }

        public General HeroGeneral { get; private set; }

        public Point Location { get; private set; }
    }
}
