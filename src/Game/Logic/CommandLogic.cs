/*
 * Validates, describes and carries out player commands, chosen by the numeric id of each command's
 * order. Callers are expected to run Init, then Prepare, then Perform: Init rejects impossible
 * commands by throwing GameException and fills in fields such as NeedArmy, NeedGold,
 * NeedGeneralFilter and CurrentGeneral. Prepare reads those fields to build the confirmation
 * Description, and Perform reads them again to change the city, general or kingdom state. The
 * Performed flag makes Perform run once, except that search and alliance orders reset it so a
 * second call can finish a follow-up step. The play's CommandCount is reduced only at the end of a
 * Perform that completes without an exception.
 */
using System.Linq;
using Game.Core;
using Game.Data;
using GameFramework;

namespace Game.Logic
{
    /// <summary>
    /// 表示命令的逻辑
    /// </summary>
    public static class CommandLogic
    {
        #region 扩展函数

        /// <summary>
        /// 初始化命令
        /// </summary>
        /// <param name="command">The command.</param>
        public static void Init(this Command command)
        {
            // Only validates and fills in fields on the command; it changes no city or general
            // state, so a GameException thrown here leaves the game untouched.
            _init(command);
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="command">The command.</param>
        public static void Perform(this Command command)
        {
            // Guards against running the same command twice; the search and alliance branches in
            // _perform set Performed back to false so a second call can reach their follow-up
            // step.
            if (!command.Performed)
            {
                _perform(command);
            }
        }

        /// <summary>
        /// 准备命令
        /// </summary>
        /// <param name="command">The command.</param>
        public static void Prepare(this Command command)
        {
            // Must run after Init, because several orders read values Init stored (NeedArmy for
            // recruiting, NeedGold for curing) to build the text.
            _prepare(command);
        }

        #endregion 扩展函数

        /// <summary>
        /// 内部函数根据命令不同执行初始化
        /// </summary>
        /// <param name="command">The command.</param>
        private static void _init(Command command)
        {
            #region  执行检查判断

            // Each case either throws a GameException with a player-facing message or stores
            // values that later steps read; ids with no case pass with no checks.
            switch (command.Order.Id)
            {
                case 2: //开垦农业
                case 3: //开发商业
                case 4: //开发人口
                case 5: //修葺政务
                    // Orders 2 to 5 share one case, so each cap test also checks the order id;
                    // only the cap for the matching order can reject it.
                    if (command.CurrentCity.Farm >= GameParams.CITY_MAX_DEVELOPMENT && command.Order.Id == 2)
                    {
                        throw new GameException("该城市的农业已经无法发展");
                    }

                    if (command.CurrentCity.Commerce >= GameParams.CITY_MAX_DEVELOPMENT && command.Order.Id == 3)
                    {
                        throw new GameException("该城市的商业已经无法发展");
                    }

                    if (command.CurrentCity.AntiDisaster >= GameParams.CITY_MAX_ANTIDISASTER && command.Order.Id == 5)
                    {
                        throw new GameException("该城市的防灾已经无法发展");
                    }

                    if (command.CurrentCity.Population >= GameParams.CITY_MAX_POPULATION && command.Order.Id == 4)
                    {
                        throw new GameException("该城市的人口已经无法增加");
                    }

                    // This gold floor applies to all four development orders, whatever fee Prepare
                    // later computes: a city with 25 gold is rejected, one with 26 passes.
                    if (command.CurrentCity.Gold < 26)
                    {
                        throw new GameException("本城金钱不足,无法进行相关开发");
                    }

                    break;
                case 8: //发起进攻
                    // Keeps only connected cities held by a different kingdom; an attack needs at
                    // least one such neighbour, otherwise it is rejected.
                    var cities = from c in command.CurrentCity.GetConnectedCities()
                                 where c.KingdomId != command.CurrentCity.KingdomId
                                 select c;
                    if (cities.Count() == 0)
                    {
                        throw new GameException("该城市不接壤任何敌方势力");
                    }
                    break;
                case 9: //募兵
                    // The result is stored so Prepare can price it as NeedArmy / 5 and Perform can
                    // recruit that many.
                    command.NeedArmy = CoreMethod.City_CanRecruitArmy(command.CurrentCity, 0);
                    break;
                case 11: //任命太守
                    // The governor cannot be replaced while the king is the leader of this city.
                    if (command.CurrentCity.LeaderId == command.CurrentCity.GetKingdom().KingGeneralId)
                    {
                        throw new GameException("君主所在的城市不能任命太守");
                    }
                    // With a single general the only candidate is the current leader, and the
                    // filter set below excludes the leader.
                    if (command.CurrentCity.GetGenerals().Length == 1)
                    {
                        throw new GameException("只有一个武将的城市不能替换太守");
                    }
                    command.NeedGeneralFilter = GeneralFilter.WithoutLeader;
                    break;
                case 16: //开仓
                    // Handing out stock is refused once Rule reaches its maximum; it is also
                    // refused only when both gold and food are empty, so either one alone is
                    // enough.
                    if (command.CurrentCity.Rule >= GameParams.CITY_MAX_RULE)
                    {
                        throw new GameException("该城市民忠已经最高");
                    }

                    if (command.CurrentCity.Gold <= 0 && command.CurrentCity.Food <= 0)
                    {
                        throw new GameException("该城市没有足够的资源开仓济民");
                    }

                    break;
                case 18: //内政 进修
                    // Rejects the order when no general here passes the study filter; the same
                    // filter then limits which general the player may choose.
                    if (GeneralLogic.FilterGenerals(command.CurrentCity.GetGenerals(), GeneralFilter.IntelligenceCanStudy).Count() == 0)
                    {
                        throw new GameException("该城市的武将已经无法进修了");
                    }
                    command.NeedGeneralFilter = GeneralFilter.IntelligenceCanStudy;
                    break;
                case 19: //内政 医疗
                    // The fee is stored here and is not recomputed in Prepare, whose case 19 only
                    // shows this value.
                    command.NeedGold = CoreMethod.General_CureFee();
                    if (command.CurrentCity.Gold < command.NeedGold)
                    {
                        throw new GameException("该城市没有足够的费用治疗武将");
                    }
                    if (GeneralLogic.FilterGenerals(command.CurrentCity.GetGenerals(), GeneralFilter.Wounded).Count() == 0)
                    {
                        throw new GameException("该城市的武将没有受伤的武将");
                    }
                    command.NeedGeneralFilter = GeneralFilter.Wounded;
                    break;
                case 26: //君主执政
                    {
                        // Above the Marshal difficulty this order is allowed only when exactly one
                        // command remains, unless debug mode is on.
                        if (GameDifficulty.HigherThanMarshal && (GameData.CurrentPlay.CommandCount != 1) && (GameInstance.DebugMode == false))
                        {
                            throw new GameException("君主以上难度存档只能在最后一个命令执行");
                        }

                        // The king becomes the acting general, whichever general was selected
                        // before.
                        command.CurrentGeneral = GameData.CurrentPlay.PlayerKingdom.GetKing();
                    }
                    break;
                case 27: //赏金
                case 28: //赏宝
                    {
                        // Rewards need at least one general other than the king; order 27 also
                        // needs gold above zero and order 28 treasure above zero.
                        if (GeneralLogic.FilterGenerals(command.CurrentCity.GetGenerals(), GeneralFilter.WithoutKing).Count() == 0)
                        {
                            throw new GameException("该城市的没有武将需要奖赏");
                        }

                        if (command.Order.Id == 27 && command.CurrentCity.Gold <= 0)
                        {
                            throw new GameException("该城市没有足够的金进行赏赐");
                        }

                        if (command.Order.Id == 28 && command.CurrentCity.Treasure <= 0)
                        {
                            throw new GameException("该城市没有足够的宝进行赏赐");
                        }

                        command.NeedGeneralFilter = GeneralFilter.WithoutKing;
                    }
                    break;
                case 29: //换金
                    // Orders 29, 30 and 31 only check that the resource being traded is above
                    // zero; the amount itself is checked nowhere in this class.
                    if (command.CurrentCity.Food <= 0)
                    {
                        throw new GameException("该城市无米可换");
                    }
                    break;
                case 30: //换米
                    if (command.CurrentCity.Gold <= 0)
                    {
                        throw new GameException("该城市无金可换");
                    }
                    break;
                case 31: //转宝
                    if (command.CurrentCity.Treasure <= 0)
                    {
                        throw new GameException("该城市无宝可换");
                    }
                    break;
                case 32://购置鸿钧剑
                    // Only the equipment type is fixed here; the item and its price are read later
                    // from TargetEquipment in Prepare and Perform.
                    command.TargetEquipmentType = EquipmentType.Sword;
                    break;
                case 33://购置屠龙刀
                    command.TargetEquipmentType = EquipmentType.Blade;
                    break;
                case 34://购置画戟
                    command.TargetEquipmentType = EquipmentType.Spear;
                    break;
                case 35://购置明光铠
                    command.TargetEquipmentType = EquipmentType.Armor;
                    break;
                case 36://委任统治
                    break;
                case 37://交换装备
                    // Swapping equipment needs a second general in the same city.
                    if (command.CurrentCity.GetGenerals().Length < 2)
                    {
                        throw new GameException("只有1个武将,无法交换!");
                    }
                    break;
                case 38://接收奇遇
                    // The pending adventure supplies the target general, and the Description set
                    // here is kept because Prepare's case 38 does not overwrite it.
                    Adventure adventure = Adventure.Current;
                    if (adventure == null)
                    {
                        throw new GameException("未发现任何奇遇!");
                    }
                    command.TargetGeneral = adventure.AdventureGeneral;
                    command.Description = UIHelper.Success("眼前出现一个相貌独特的异族人 是否将他拦住？");
                    break;
                case 39: //流放武将
                case 40: //处决武将
                    // Exiling or executing needs someone besides the acting general; the city
                    // leader is made the acting general, and the order name goes into the refusal
                    // message.
                    if (command.CurrentCity.GetGenerals().Length <= 1)
                    {
                        throw new GameException("该城市无人可以被" + command.Order.Name);
                    }

                    command.CurrentGeneral = command.CurrentCity.GetLeader();
                    break;
                default:
                    break;
            }

            #endregion  执行检查判断
        }

        /// <summary>
        /// 内部函数根据命令不同执行准备步骤
        /// </summary>
        /// <param name="command">The command.</param>
        private static void _prepare(Command command)
        {
            #region 生成描述

            // Builds the text shown to the player before confirming; some cases also compute costs
            // or reject the command with a GameException.
            switch (command.Order.Id)
            {
                case 2: //开垦农业
                    // Orders 2 to 5 compute the fee from the acting general, and Perform later
                    // passes this NeedGold to the matching CityLogic call.
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来带领民众*开*垦荒地吧(德:{0}),需要消耗{1}金?",
                     UIHelper.FormatPropertyForMessage(command.CurrentGeneral.Morality), UIHelper.Danger(command.NeedGold));
                    break;
                case 3: //开发商业
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来带领民众发展*商*业吧(德:{0}),需要消耗{1}金?",
                        UIHelper.FormatPropertyForMessage(command.CurrentGeneral.Morality), UIHelper.Danger(command.NeedGold));
                    break;
                case 5: //修葺政务
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来带领民众修葺*防*灾设施吧?(德:{0}),需要消耗{1}金?",
                        UIHelper.FormatPropertyForMessage(command.CurrentGeneral.Morality), UIHelper.Danger(command.NeedGold));
                    break;
                case 4:
                    command.NeedGold = CoreMethod.City_DevelopmentFee(command.CurrentGeneral);
                    command.Description = string.Format("让我来开发城市,提高*人*口吧(德:{0}),需要消耗{1}金?",
                         UIHelper.FormatPropertyForMessage(command.CurrentGeneral.Morality), UIHelper.Danger(command.NeedGold));
                    break;
                case 6:
                    // After the first Perform has stored a search result, Description keeps the
                    // recruit prompt written by _perform rather than the initial question.
                    if (command.Result == null)
                    {
                        command.Description = string.Format("是否由我去当地搜索*金,*米,*宝或者*人*才(德:{0},智:{1})?",
                        UIHelper.FormatPropertyForMessage(command.CurrentGeneral.Morality),
                        UIHelper.FormatPropertyForMessage(command.CurrentGeneral.Intelligence));
                    }
                    break;
                case 8: //发起进攻
                    // Uses the expedition values (TargetGenerals, NeedFood, NeedGold, TargetCity)
                    // that must already be on the command.
                    command.Description = string.Format("是否确认由{0}带领的武将{1}人|携带{2}石米和{3}两金,出征{4}?",
                         UIHelper.Success(command.CurrentGeneral.Name), UIHelper.Success(command.TargetGenerals.Length), UIHelper.Success(command.NeedFood), UIHelper.Success(command.NeedGold), UIHelper.Success(command.TargetCity.Name));
                    break;
                case 9: //募兵
                    // Integer division gives one gold per five soldiers, rounded down: NeedArmy
                    // 500 costs 100 gold, 7 costs 1, and 4 costs 0.
                    command.NeedGold = command.NeedArmy / 5;
                    command.Description = command.NeedArmy > 0 ? string.Format("共需花费{0}招募{1}士兵,是否确认?", UIHelper.Success(command.NeedGold), UIHelper.Success(command.NeedArmy)) : "不招募士兵,仅仅进行兵力的调整,是否继续?";
                    break;
                case 10: //侦查全国
                    command.Description = "是否开始调查所有敌方城市的情报?";
                    break;
                case 11: //任命太守
                    command.Description = string.Format("任命我为本城的*太*守吗?(忠:{0})", UIHelper.FormatPropertyForMessage(command.CurrentGeneral.Loyal));
                    break;
                case 12: //武将调动
                    {
                        // Reads TargetGenerals[0], so at least one general must be selected before
                        // this runs.
                        command.Description = string.Format("是否从{0}调派{1}等{2}员武将到{3}?",
                            UIHelper.Success(command.CurrentCity.Name),
                            UIHelper.Success(command.TargetGenerals[0].Name), 
                            UIHelper.Success(command.TargetGenerals.Length),
                            UIHelper.Success(command.TargetCity.Name));
                        // Moving every general away leaves the city empty, so the text adds a
                        // warning that the city and its resources are abandoned.
                        if (command.CurrentCity.GetGenerals().Length == command.TargetGenerals.Length)
                        {
                            command.Description += "|" + UIHelper.Danger("是否确认放弃" + command.CurrentCity.Name + "和其所有的资源?");
                        }
                    }   
                    break;
                case 14:
                    {
                        // Food, gold and treasure are bundled so the message shows the whole
                        // shipment; Perform builds the same bundle again from the same fields.
                        var resource = new CityResource() { Food = command.NeedFood, Gold = command.NeedGold, Treasure = command.NeedTreasure };
                        command.Description = string.Format("是否确认运送{0}到{1}", UIHelper.Success(resource), UIHelper.Success(command.TargetCity.Name));
                    }
                    break;
                case 16: //开仓
                    {
                        var resource = new CityResource() { Food = command.NeedFood, Gold = command.NeedGold };
                        // Handing out nothing is refused here instead of in Init, because the
                        // amounts are chosen after Init.
                        if (resource.IsNothing())
                        {
                            throw new GameException("你没有选择任何资源!");
                        }
                        command.Description = string.Format("是否确认以{0}分发给{1}的百姓?", UIHelper.Success(resource), UIHelper.Success(command.CurrentCity.Name));
                    }
                    break;
                case 18: //内政 进修
                    // The study fee depends on the chosen general, so it can only be computed and
                    // checked against city gold once CurrentGeneral is set.
                    command.NeedGold = CoreMethod.General_StudyFee(command.CurrentGeneral);
                    if (command.CurrentCity.Gold < command.NeedGold)
                    {
                        throw new GameException("该城市无法支付学习费用");
                    }
                    command.Description = string.Format("是否确认花费{0}两金让{1}去学院读书?",
                         UIHelper.Danger(command.NeedGold), UIHelper.Success(command.CurrentGeneral.Name));
                    break;
                case 19: //内政 医疗
                    command.Description = string.Format("是否确认花费{0}两金让{1}去医院疗伤?",
                        UIHelper.Danger(command.NeedGold), UIHelper.Success(command.CurrentGeneral.Name));
                    break;
                case 23: //谈判交涉
                    // Like the search order, the question is only written before the first
                    // Perform; afterwards the Description holds the demand that Perform stored.
                    if (command.Result == null)
                    {
                        command.Description = string.Format("是否确认由我出使{0},和对方达成同盟协议?",
                            UIHelper.Success(command.TargetKingdom.Name));
                    }
                    break;
                case 24: //离间敌将
                case 25: //笼络敌将
                    // Kings cannot be targeted by order 24 or 25; the order name is placed into
                    // the message as the verb.
                    if (command.TargetGeneral.IsKing)
                    {
                        throw new GameException("君主不能被笼络或离间!");
                    }

                    command.Description = string.Format("是否确认派人{0}{1}的{2}?", command.Order.Name,
                        UIHelper.Success(command.TargetCity.Name), UIHelper.Success(command.TargetGeneral.Name));
                    break;
                case 26: //记录君主
                    command.Description = "是否在史册上记录下我的历史?";
                    break;
                case 27: //赏金
                    command.Description = string.Format("是否确认以{0}两金赏赐我?", UIHelper.Danger(command.NeedGold));
                    break;
                case 28: //赏宝
                    command.Description = string.Format("是否确认以{0}个宝赏赐我?", UIHelper.Danger(command.NeedTreasure));
                    break;
                case 29: //换金
                    command.Description = string.Format("是否确认以{0}石米换取金?", UIHelper.Danger(command.NeedFood));
                    break;
                case 30: //换米
                    command.Description = string.Format("是否确认以{0}两金换取米?", UIHelper.Danger(command.NeedGold));
                    break;
                case 31: //转宝
                    command.Description = string.Format("是否确认以{0}个宝换取金?", UIHelper.Danger(command.NeedTreasure));
                    break;
                case 32://购置鸿钧剑
                case 33://购置屠龙刀
                case 34://购置画戟
                case 35://购置明光铠
                    // The price check uses the chosen item's PlayerPrice against city gold; Init
                    // only fixed the equipment type.
                    if (command.CurrentCity.Gold < command.TargetEquipment.PlayerPrice)
                    {
                        throw new GameException("该城市无法支付购置费用");
                    }

                    command.Description = string.Format("是否确认花费{0}两金购置装备{1}?",
                        UIHelper.Danger(command.TargetEquipment.PlayerPrice), UIHelper.Success(command.TargetEquipment.Name));
                    break;
                case 36://委任统治
                    // The acting general becomes the one named by the play's Attornery OperatorId,
                    // whichever general was chosen before.
                    command.CurrentGeneral = GameData.GetGeneralById(GameData.CurrentPlay.Attornery.OperatorId);
                    command.Description = string.Format("是否委任我来执行{0}本月的内政管理?", UIHelper.Success(command.CurrentCity.Name));
                    break;
                case 37://交换装备
                    // Refuses the order when the player chose no swap mode.
                    if (command.ExchangeEquipment == EquipmentExchangeMode.None)
                    {
                        throw new GameException("没有发生任何装备交换");
                    }
                    command.Description = string.Format("是否和{0}进行装备的交换?", UIHelper.Success(command.TargetGeneral.Name));
                    break;
                case 38://接收奇遇
                    break;
                case 39: //流放武将
                    command.Description = string.Format("是否决定流放{0}?", UIHelper.Danger(command.TargetGeneral.Name));
                    break;
                case 40: //处决武将
                    command.Description = string.Format("是否决定处决{0}?", UIHelper.Danger(command.TargetGeneral.Name));
                    break;
                default:
                    break;
            }

            #endregion  生成描述

            // The cost suffix is appended each time, so cases that leave Description unchanged
            // (such as 38, or 6 and 23 after their first Perform) extend the existing text rather
            // than replacing it.
            if (command.Order.NeedCommand > 0)
            {
                command.Description += "-需消耗" + UIHelper.Danger(command.Order.NeedCommand) + "命令书";
            }
            else
            {
                command.Description += "-*不*消*耗命令书";
            }
        }

        /// <summary>
        /// 内部函数根据命令不同执行后续步骤.
        /// </summary>
        /// <param name="command">The command.</param>
        private static void _perform(Command command)
        {
            //此属性控制是否消耗命令书
            var commandExeced = true;

            // Set before the switch, so a GameException thrown inside leaves the command marked as
            // performed and skips the CommandCount deduction at the end.
            command.Performed = true;

            var comGeneral = command.CurrentGeneral;
            var comOrder = command.Order;
            var comCity = command.CurrentCity;
            var comPlay = GameData.CurrentPlay;
            var comOrderId = command.Order.Id;

            switch (comOrderId)
            {
                case 2:
                case 3:
                case 5:
                    {
                        var value = 0;

                        // The three development orders share a single message; only the CityLogic
                        // call differs, and each returns the amount gained.
                        if (comOrderId == 2)
                        {
                            value = CityLogic.DevelopFarm(comCity, comGeneral, command.NeedGold);
                        }
                        if (comOrderId == 3)
                        {
                            value = CityLogic.DevelopCommerce(comCity, comGeneral, command.NeedGold);
                        }
                        if (comOrderId == 5)
                        {
                            value = CityLogic.DevelopAntiDisaster(comCity, comGeneral, command.NeedGold);
                        }
                        command.ResultDescription = string.Format("{0}的{1}提高了{2}点!", comCity.Name, comOrder.Name, UIHelper.Success(value));
                    }
                    break;
                case 4: //开发人口
                    {
                        int value = CityLogic.AddPopulation(comCity, comGeneral, command.NeedGold);
                        command.ResultDescription = string.Format("{0}的人口提高了{1}!", comCity.Name, UIHelper.Success(value));
                    }
                    break;
                case 6: //搜查
                    // First step: search, store the result and set Performed back to false so the
                    // player can answer the follow-up prompt with a second Perform.
                    if (command.Result == null)
                    {
                        var result = CityLogic.Search(comCity, comGeneral);
                        command.Result = result;
                        if (result == Resource.Empty)
                        {
                            command.ResultDescription = string.Format("非常抱歉,什么也没有找到");
                        }
                        else
                        {
                            command.ResultDescription = string.Format("经过四处寻访,我找到了{0}!", UIHelper.Success(result));
                        }

                        // When a general was found, Description is rewritten as a recruit prompt
                        // with any fee, which Prepare then leaves in place.
                        if (result is GeneralResource)
                        {
                            var generalResource = result as GeneralResource;
                            command.Description = string.Format("经过明察暗访,我发现了{0},是否要招募?", UIHelper.Success(command.Result));
                            if (generalResource.RecruitmentFee > 0)
                            {
                                command.Description += string.Format("(需要费用{0}两金)", UIHelper.Danger(generalResource.RecruitmentFee));
                            }
                        }
                        // Performed goes back to false for every search outcome, including an
                        // empty one, so a second call always reaches the else branch.
                        command.Performed = false;
                    }
                    else
                    {
                        // Second step: only a found general causes a change; for other results
                        // this step just skips the command deduction.
                        if (command.Result is GeneralResource)
                        {
                            var result = command.Result as GeneralResource;

                            if (command.CurrentCity.Gold < result.RecruitmentFee)
                            {
                                throw new GameException("本城经费不够只能放弃!");
                            }

                            // Fee is checked first; the new general is stored as CurrentGeneral
                            // whatever the outcome, and a false return selects the refusal
                            // message.
                            var success = CityLogic.RecruitGeneral(comCity, result.General, result.RecruitmentFee);
                            //将新武将写入CurrentGeneral中,以便UI获取
                            command.CurrentGeneral = result.General;

                            if (!success)
                            {
                                command.ResultDescription = UIHelper.Danger("不共戴天，后会无期！");
                            }
                            else if (string.IsNullOrEmpty(result.General.Comment))
                            {
                                command.ResultDescription = string.Format("{0}愿为主公效犬马之劳!", UIHelper.Success(command.CurrentGeneral.Name));
                            }
                            else
                            {
                                command.ResultDescription = UIHelper.Warning(result.General.Comment);
                            }
                        }
                        commandExeced = false;
                    }
                    break;
                case 8: //攻城略地
                    var corpsData = new BattleCorpsData(BattleSide.Attack, command.NeedFood, command.NeedGold, comGeneral.Id, command.TargetGenerals.Select(g => g.Id).ToArray());
                    // A neutral city is taken at once: a Battle is built, marked as won by the
                    // attacker and stored in Result, without running BattleLogic.
                    if (command.TargetCity.KingdomId == KingdomId.Neutral)
                    {
                        //目标为在野城市,则立即攻下(出征城市和武将都不会扣除)
                        var battleData = new BattleData(BattleSide.Attack, corpsData, null, command.TargetCity.Id);
                        var battle = new Battle(battleData, false);
                        battle.WinSide = BattleSide.Attack;
                        command.Result = battle;
                        command.ResultDescription = string.Format("{0}率领的军队成功占领了{1}!", UIHelper.Success(comGeneral.Name), UIHelper.Success(command.TargetCity.Name));
                    }
                    else
                    {
                        BattleLogic.StartMyAttackBattle(corpsData, command.TargetCity);
                        command.ResultDescription = "我军开始进攻" + UIHelper.Success(command.TargetCity.Name);
                    }
                    break;
                case 9: //募兵
                    int fee = CityLogic.RecruitArmy(comCity, command.NeedArmy);
                    command.ResultDescription = command.NeedArmy > 0 ? string.Format("花费{0}两金招募{1}士兵,请分配预备兵!"
                        , UIHelper.Success(fee), UIHelper.Success(command.NeedArmy)) : "没有招募士兵,仅重新分配预备兵!";
                    break;
                case 10: //侦查全国
                    command.ResultDescription = "开始对全国其他城市派出探子.";
                    break;
                case 11://任命太守
                    // Kept before AssignLeader so the message can name the replaced leader.
                    var originalLeader = comCity.GetLeader();
                    CityLogic.AssignLeader(comCity, comGeneral, false);
                    command.ResultDescription = string.Format("{0}的太守现在变更为{1},{2}非常不满!", comCity.Name, UIHelper.Success(comGeneral.Name), UIHelper.Danger(originalLeader.Name));
                    break;
                case 12://武将调动
                    CityLogic.MoveGenerals(comCity, command.TargetCity, command.TargetGenerals);
                    command.ResultDescription = string.Format("{0}等{1}武将调派完毕!", UIHelper.Success(command.TargetGenerals[0].Name), UIHelper.Success(command.TargetGenerals.Length));
                    break;
                case 14: //物资运输
                    {
                        var resource = new CityResource() { Food = command.NeedFood, Gold = command.NeedGold, Treasure = command.NeedTreasure };
                        CityLogic.MoveResource(comCity, command.TargetCity, resource);
                        command.ResultDescription = string.Format("已经把物资成功运送到{0}!", UIHelper.Success(command.TargetCity.Name));
                    }
                    break;
                case 16: //开仓济民
                    {
                        var resource = new CityResource() { Food = command.NeedFood, Gold = command.NeedGold };
                        var ruleGain = CityLogic.GivePeople(comCity, resource);
                        command.ResultDescription = string.Format("{0}的统治上升{1}!", UIHelper.Success(comCity.Name), UIHelper.Success(ruleGain));
                    }
                    break;
                case 18: //内政  进修
                    var intelligence = GeneralLogic.Study(comGeneral, true);
                    command.ResultDescription = string.Format("通过学习,{0}的智力上升{1}!", UIHelper.Success(comGeneral.Name), UIHelper.Success(intelligence));
                    break;
                case 19: //内政  医疗
                    var stamina = GeneralLogic.Cure(comGeneral, true);
                    command.ResultDescription = string.Format("通过治疗,{0}的体力恢复{1}!", UIHelper.Success(comGeneral.Name), UIHelper.Success(stamina));
                    break;
                case 23: //谈判交涉
                    if (command.Result == null)
                    {
                        CityResource requirement;
                        // The other kingdom may accept with a demand; on acceptance the demand is
                        // stored in Result and Performed is reset so a second Perform can pay it.
                        bool userAccepted = comCity.GetKingdom().AskAlliance(command.TargetKingdom, command.CurrentGeneral, out requirement);
                        if (userAccepted)
                        {
                            command.Result = requirement;
                            command.Description = string.Format("{0}同意同盟,但需要我们给出{1}以示诚意!", UIHelper.Success(command.TargetKingdom.Name), UIHelper.Danger(requirement));
                            command.Performed = false;
                        }
                        else
                        {
                            command.ResultDescription = "非常遗憾,对方对同盟提议不感兴趣!";
                        }
                    }
                    else
                    {
                        // Second step: the stored demand must still be affordable, then the
                        // alliance is made with that offer.
                        var offer = command.Result as CityResource;
                        if (!CityLogic.HasResource(command.CurrentCity, offer))
                        {
                            throw new GameException("本城资源不够只能放弃!");
                        }

                        comCity.GetKingdom().MakeAlliance(command.TargetKingdom, command.CurrentGeneral, offer);
                        command.ResultDescription = string.Format("同盟成功,{0}与我军达成了1年的同盟!", UIHelper.Success(command.TargetKingdom.Name));
                        commandExeced = false;
                    }
                    break;
                case 24: //离间敌将
                    var loyalDrop = GeneralLogic.SowDiscord(comGeneral, command.TargetGeneral);
                    // A positive loyalty drop counts as success; zero or less gives the failure
                    // message.
                    command.ResultDescription = loyalDrop > 0 ? string.Format("离间成功,降低{0}的忠诚度{1}!", UIHelper.Success(command.TargetGeneral.Name), UIHelper.Success(loyalDrop))
                        : "非常遗憾,对方不为所动!";
                    break;
                case 25: //笼络敌将
                    var joined = GeneralLogic.InstigateDefection(command.CurrentGeneral, command.TargetGeneral);
                    command.ResultDescription = joined ? string.Format("笼络成功,{0}已经加入我军!", UIHelper.Success(command.TargetGeneral.Name))
                        : "非常遗憾,对方不为所动!";
                    break;
                case 26://记录君主
                    command.ResultDescription = "我的历史事迹已经载入史册!";
                    break;
                case 27: //赏金
                case 28: //赏宝
                    {
                        // Orders 27 and 28 share this code: the bundle carries both NeedGold and
                        // NeedTreasure, and the sign of the loyalty change picks the message
                        // (below zero the general leaves, zero already loyal, above zero the gain
                        // is shown).
                        var resource = new CityResource() { Gold = command.NeedGold, Treasure = command.NeedTreasure };
                        int loyalGain = CityLogic.RewardGeneral(comCity, comGeneral, resource);
                        if (loyalGain < 0)
                        {
                            command.ResultDescription = string.Format("士可杀不可辱,{0}就此告别主公,另寻明主!", UIHelper.Danger(comGeneral.Name));
                        }
                        else if (loyalGain == 0)
                        {
                            command.ResultDescription = string.Format("{0}愿为主公赴汤蹈火在所不辞!", UIHelper.Success(comGeneral.Name));
                        }
                        else
                        {
                            command.ResultDescription = string.Format("多谢主公赏赐(忠诚度提高了{0})!", UIHelper.Success(loyalGain));
                        }
                    }
                    break;
                case 29: //换金
                    {
                        // The three trade orders report the amount received, as returned by
                        // CityLogic.
                        int gold = CityLogic.SellFood(comCity, command.NeedFood);
                        command.ResultDescription = string.Format("通过卖出{0}石米换取了{1}两金!", UIHelper.Danger(command.NeedFood), UIHelper.Success(gold));
                    }
                    break;
                case 30: //换米
                    {
                        int food = CityLogic.BuyFood(comCity, command.NeedGold);
                        command.ResultDescription = string.Format("通过支付{0}两金换取了{1}石米!", UIHelper.Danger(command.NeedGold), UIHelper.Success(food));
                    }
                    break;
                case 31: //转宝
                    {
                        int gold = CityLogic.SellTreasure(comCity, command.NeedTreasure);
                        command.ResultDescription = string.Format("通过卖出{0}个宝换取了{1}两金!", UIHelper.Danger(command.NeedTreasure), UIHelper.Success(gold));
                    }
                    break;
                case 32://购置鸿钧剑
                case 33://购置屠龙刀
                case 34://购置画戟
                case 35://购置明光铠
                    GeneralLogic.PurchaseEquipment(comGeneral, command.TargetEquipment);
                    command.ResultDescription = string.Format("我已经装备了{0},多谢主公!", UIHelper.Success(command.TargetEquipment.Name));
                    break;
                case 36://委任统治
                    CityLogic.Attorney(command.CurrentCity);
                    command.ResultDescription = string.Format("{1}在{0}的带领下,军民一心,蓬勃发展!", UIHelper.Success(command.CurrentGeneral.Name), UIHelper.Warning(command.CurrentCity.Name));
                    break;
                case 37://交换装备
                    // The message is built regardless of the return value; false only adds a
                    // warning about unhappy generals.
                    bool changed = GeneralLogic.ExchangeEquipment(command.CurrentGeneral, command.TargetGeneral, command.ExchangeEquipment);
                    command.ResultDescription = string.Format("{0}和{1}交换了武器.", UIHelper.Success(command.CurrentGeneral.Name), UIHelper.Warning(command.TargetGeneral.Name));
                    if (!changed)
                    {
                        command.ResultDescription += UIHelper.Danger("部分武将非常的不满!");
                    }
                    break;
                case 38://接收奇遇
                    // The message is built from TargetGeneral before Adventure.Close ends the
                    // pending adventure.
                    command.ResultDescription = string.Format("\"有缘再见\" 话音未落 {0}已经消失在茫茫人群之中!", UIHelper.Success(command.TargetGeneral.Name));
                    Adventure.Close();
                    break;
                case 39://武将流放
                    // The removed general becomes CurrentGeneral and the message is built before
                    // the CityLogic call removes them from the city.
                    command.CurrentGeneral = command.TargetGeneral;
                    command.ResultDescription = string.Format("青山不改,绿水长流,{0}就此告辞!", UIHelper.Danger(command.TargetGeneral.Name));
                    CityLogic.ExileGeneral(command.CurrentCity, command.TargetGeneral);
                    break;
                case 40://武将处决
                    command.CurrentGeneral = command.TargetGeneral;
                    command.ResultDescription = string.Format("我{0}不该保你这无道昏君,如今悔之晚矣!", UIHelper.Danger(command.TargetGeneral.Name));
                    CityLogic.ExcuteGeneral(command.CurrentCity, command.TargetGeneral);
                    break;
                default:
                    // Unknown ids still reach the deduction below, since commandExeced stays true.
                    command.ResultDescription = "错误的命令结果!";
                    break;
            }

            // Deducts the order's NeedCommand from the play's CommandCount: with 3 left and
            // NeedCommand 1, 2 remain; orders costing 0 leave it unchanged.
            if (commandExeced)
            {
                comPlay.CommandCount -= command.Order.NeedCommand;
            }
        }
    }
}
