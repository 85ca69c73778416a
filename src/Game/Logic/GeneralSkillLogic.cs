/*
 * Once a month, each employed emperor's kingdom has its generals' loyalty and its cities' rule
 * closed a tenth of the way toward their caps.
 */
namespace Game.Logic
{
    using Game.Data;
    using System.Collections.Generic;

    public static class GeneralSkillLogic
    {
        public static void AppleGeneralSkillMonthly(GamePlay play, List<GameEvent> events)
        {
            foreach (General general in GameData.GetEmployedGenerals())
            {
                if (general.IsEmperor)
                {
                    ApplyEmperorSkll(general.GetKingdom());
                }
            }
        }

        private static void ApplyEmperorSkll(Kingdom kingdom)
        {
            foreach (General general in kingdom.GetGenerals())
            {
                // Integer division: loyalty 55 rises by 4 to 59, while 95 gains nothing because 5
                // / 10 is 0.
                general.Loyal += (100 - general.Loyal) / 10;
            }
            foreach (City city in kingdom.GetCities())
            {
                city.Rule += (GameParams.CITY_MAX_RULE - city.Rule) / 10;
            }
        }
    }
}
