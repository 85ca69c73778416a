/*
 * Describes a game event by type and name, with an optional battle, reporter, related cities and
 * text. The constructor fills defaults: an empty description, no related cities, image, sound and
 * report all on, and a wait time of 99.
 */
using System;
using Game.Logic;

namespace Game.Data
{
    public class GameEvent
    {
        public GameEvent(GameEventType type, string name)
        {
            Type = type;
            Name = name;
            Description = string.Empty;
            ShowImage = true;
            PlaySound = true;
            WaitTime = 99;
            // An empty array rather than null, so the property starts safe to iterate.
            RelatedCities = new City[0];
            NeedReport = true;
        }

        public GameEventType Type { get; set; }

        public string Name { get; set; }

        public Battle RelatedBattle { get; set; }

        public General Reporter { get; set; }

        public City[] RelatedCities { get; set; }

        public string Description { get; set; }

        public bool ShowImage { get; set; }

        public bool PlaySound { get; set; }

        public float WaitTime { get; set; }

        public bool NeedReport { get; set; }
    }
}
