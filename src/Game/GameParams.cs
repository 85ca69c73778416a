/*
 * Holds the game's tuning values for AI kingdoms, cities, generals, battles, field fights and
 * avatars, grouped under the existing section comments. Nearly all are compile-time constants,
 * which the compiler copies into each place that uses them. The few static readonly values are
 * computed when the class is first used. The class is internal, so only its own assembly can read
 * it.
 */
namespace Game
{
    static internal class GameParams
    {
        //AI加速，每次等待时间
        public const float AI_KINGDOM_WAIT_TIME = 0.15f;
		//AI官员奖励资源
		public const int AI_CITY_RESOURCE_VERYHIGH_LEVEL = 3000;
		/// <summary>
		/// The resource levels step down from 3000 to 2000 to 1000. The separate baselines step up
		/// from 100 to 200 to 500.
		/// </summary>
		public const int AI_CITY_RESOURCE_HIGH_LEVEL = 2000;
		public const int AI_CITY_RESOURCE_LEVEL = 1000;
		public const int AI_CITY_RESOURCE_BASELINE_LOW = 100;
		public const int AI_CITY_RESOURCE_BASELINE = 200;
		public const int AI_CITY_RESOURCE_BASELINE_HIGH = 500;
        public const int AI_CITY_GENERAL_REWARD_LOW = 10;
        /// <summary>
        /// General rewards run from 10 at the low end to 50 at the high end.
        /// </summary>
        public const int AI_CITY_GENERAL_REWARD_HIGH = 50; //觉得AI的钱关系有点少，尤其是让他给钱自己结交在野武将
        //不在攻略的城池兵数
        public const float AI_CITY_DEFENCE_ENDURE = 0.8f;//可以被攻入的城池，兵数低于这个比例
		public const float AI_CITY_DEFENCE_ADDRATE = 1.3f;//城里距离AI主城更近的，上面的值放大这个比例
        //我军城池守将
        public const float AI_CITY_ATTACK_ENDURE = 1f;
		public const float AI_PLAYERCITY_ATTACK_ENDURE = 1f;
        public const int AI_CITY_ARRACK_MIN_ARMY = 500;
        public const int AI_CITY_DEVELOPMENT_LEVEL = 200;
        //电脑进攻
        public const float AI_BATTLE_FOOD_ENDURE = 2f/3;
        public const int AI_BATTLE_MIN_GOLD = 200;
        public const int AI_BATTLE_MAX_GOLD = 2000;
        public const float AI_BATTLE_INTERNAL = 0.333f;
        public const int AI_BATTLE_STRATEGY_SUCCESS_RATE_HIGH = 50;
        public const int AI_BATTLE_STRATEGY_SUCCESS_RATE_LOW = 30;
        public const float AI_KINGDOM_ATTACKOTHERCITY_DESIRE = 0.1f; //攻城，官员觉得守得住的城
        public const float AI_KINGDOM_ATTACKPLAYERCITY_DESIRE = 0.1f; //攻城，玩家城
        public const float AI_KINGDOM_ATTACKEMPTYCITY_DESIRE = 0.2f; //攻城，空城
        public const int AI_BATTLE_MIN_ATTACK_RANGE = 6;
        public const int AI_BATTLE_MAX_ATTACK_RANGE = 9;
        public const int AI_BATTLE_DEFENCE_CHECK_RANGE = 32;
        public const int AI_BATTLE_DEFENCE_BACK_RANGE = 12;
        public const int AI_BATTLE_ATTACK_CHECK_RANGE = 16;
        public const int AI_BATTLE_ATTACK_BACK_RANGE = 10;
        public const int AI_BATTLE_FIREARROW_MIN_FOOD = 500;
        public const int AI_GENERAL_PROPERTY_BIG_GAP = 20;
        public const int AI_GENERAL_PROPERTY_HUGE_GAP = 40;
        /// <summary>
        /// The f suffix makes this float division: 1.0f / 8 = 0.125.
        /// </summary>
        public const float AI_BATTLE_ACTIONPOINT_ADDRATE = 1.0f / 8;
        public const float AI_BATTLE_SAFE_MONTHS = 3f;
        //城市数值基础影响
        public const float CITY_GOLD_GAIN_RATE = 0.375f;
        public const float CITY_FOOD_GAIN_RATE = 0.5f;
		public const float CITY_DISASTER_RATE = 0.005f;
        public const float CITY_RIOT_LOSSRATE = 0.1f;
        public const float CITY_EXTRA_LOSSRATE = 0.1f;
        //武将参数设定
        public const int GENERAL_UNIT_AMOUNT = 100;
        /// <summary>
        /// The cap is 10 * 100 = 1000 troops. BattleStrategyDamage divides the caster's army by
        /// this value to get its damage rate.
        /// </summary>
        public const int GENERAL_MAX_ARMY = 10 * GENERAL_UNIT_AMOUNT;
		public const int GENERAL_DANGER_LOYAL = 90;
		public const int GENERAL_VERYDANGER_LOYAL = 60;
		public const int GENERAL_BETRAY_LOYAL = 30;
		//武将五属性抽取方式.5个高属性，其他属性都较低
		public static readonly int GENERAL_MAX_PROPERTY_HIGH3 = int.Parse("150");
		public static readonly int GENERAL_MAX_PROPERTY_HIGH2 = int.Parse("140");
		public static readonly int GENERAL_MAX_PROPERTY_HIGH1 = int.Parse("130");
        public const int GENERAL_MAX_PROPERTY_LOW = 100;
        /// <summary>
        /// The experience cap is 9999 * 100 = 999900.
        /// </summary>
        public const int GENERAL_MAX_EXPERIENCE = 9999 * 100;
        public const int GENERAL_MAX_LEVEL = 12;
		/// <summary>
		/// This is computed at run time as 40 + 30 = 70.
		/// </summary>
		public static readonly int GENERAL_CANSTUDY_INTELLIGENCE = int.Parse("40") + int.Parse("30");
        public const int GENERAL_CANREWARD_LOYAL = 90;
		public const int GENERAL_CANIMPROVE_MORALITY = 80; //超过此值不再提升
        //统一设定玩家得到奖励
        public const int GENERAL_AWARD_MAX_GOLD = 1000;
        public const int GENERAL_AWARD_MAX_TREASURE = 10;
        //武将ID设定
        public const int GENERAL_SPECIAL_ID_MIN = 900; //这个以上为特殊武将
        public const int GENERAL_CUSTOM_ID_MIN = 1000; //这个以上为玩家创建武将
        //武将随机事件临时参数
        public const int GENERAL_CHAO_ID = 999;
        /// <summary>
        /// Relationships span -10 to 10, which fits easily in an sbyte.
        /// </summary>
        public const sbyte GENERAL_KINGDOM_RELATIONSHIP_MIN = -10;
        public const sbyte GENERAL_KINGDOM_RELATIONSHIP_MAX = 10;

        public const int GENERAL_MAX_CURE_HEALTH = 40;
        //城池，武将参数设定
        public const int CITY_DANGER_POPULATION = 10000;
        public const int CITY_MAX_DEVELOPMENT = 999;
        public const int CITY_MAX_RULE = 99;
        public const int CITY_MAX_ANTIDISASTER = 99;
        public const int CITY_MAX_RESOURCE = 9999;
        public const int CITY_MAX_TREASURE = 99;
        public const int CITY_MAX_POPULATION = 99000;
        public const float CITY_ARMY_FORCE_RATE = 0.005f;
        //奇门道具参数设定
        public const int EQUIPMENT_MAX_PRICE = 9999;
        //战斗参数设定
        public const int BATTLE_MAX_GENERAL = 10;
        public const int BATTLE_MAX_DAY = 30;
        public const int BATTLE_STRATEGY_SUCCESS_INTELLIGENCE_FIX = 4;
        /// <summary>
        /// Strategy success rates are bounded between 5 and 100. The strategy range runs from 6 to
        /// 8.
        /// </summary>
        public const int BATTLE_STRATEGY_MAX_SUCCESS = 100;
        public const int BATTLE_STRATEGY_MIN_SUCCESS = 5;
        public const int BATTLE_STRATEGY_MIN_RANGE = 6;
        public const int BATTLE_STRATEGY_MAX_RANGE = 8;
        public const float BATTLE_MAP_MOVE_SPEED = 400;
        public const float BATTLE_MAP_MOVE_INTERVAL = 0.1f;
        public const int BATTLE_ATTACK_COST = 2;
        public const float BATTLE_LOSE_RESOURCE_RATE = 0.5f;
        public const int BATTLE_HOSPITAL_FEE = 50;
        public const float BATTLE_ARMY_FOOD_ESTIMATE_RATE = 0.5f; //估算一场战役所需军粮：月军粮的比例
        //野外战斗地图参数设定
        public const float FIGHT_UNIT_GAP_TIME_PLAYER = 0.5f;
        public const float FIGHT_UNIT_GAP_TIME_AI = 0.1f;
        public const float FIGHT_UNIT_MOVE_SPEED = 120;
        public const float FIGHT_UNIT_FIRE_TIME = 1f;
        public const int FIGHT_MAX_UNIT = 10;
        /// <summary>
        /// The fight field is 20 cells wide and 9 high, which is 180 cells.
        /// </summary>
        public const int FIGHT_FIELD_WIDTH = 20;
        public const int FIGHT_FIELD_HEIGHT = 9;
        public const int FIGHT_CAVERY_ACTION_COUNT = 2;
        public const int FIGHT_ARCHER_RANGE = 4;
        public const int FIGHT_ARCHER_LONGBOW_RANGE = 2;
        public const int FIGHT_FLEE_STAMINA = 10;
        public const int FIGHT_FLEE_TURNS = 5;
        public const int FIGHT_STRATEGY_TURNS_HIGH = 4; 
        public const int FIGHT_STRATEGY_TURNS_LOW = 3; 
        public const int FIGHT_BOMB_INTERLLIGENCE = 93; 
        public const int FIGHT_ARROW_GOLD = 1;
        public const float FIGHT_STOP_POSSIBILITY = 0.7f;
        public const int FIGHT_ADVANTAGE_TERRAIN_RATE = 10;
		//国家体系
		//大野心家判定
		public const short KINGDOM_PLAYER_AMBITIOUS = 60;
		public const int KINGDOM_ACTIVE_MAX = 30;

		/// <summary>
		/// Both avatar ranges sit above GENERAL_CUSTOM_ID_MIN. The range for men ends at 1139,
		/// before the range for women starts at 1200.
		/// </summary>
		public const int GENERAL_CUSTOM_AVATAR_MAN_MIN = 1100;
		public const int GENERAL_CUSTOM_AVATAR_MAN_MAX = 1139;
		public const int GENERAL_CUSTOM_AVATAR_WOMAN_MIN = 1200;
		public const int GENERAL_CUSTOM_AVATAR_WOMAN_MAX = 1229;
    }
}
