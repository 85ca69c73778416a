/*
 * Runs the turn loop of a battle scene. Awake sends the player back to the title scene when there
 * is no session; otherwise it resets the shared battle instances and starts the scenario's battle
 * music. Update polls BattleLogic.Current.Stage and calls PlayBattleTurn once per change into
 * AttackTurn or DefenceTurn. PlayBattleTurn checks the day and food limits before the turn goes
 * on. Player turns first replay queued debuff strategies one at a time through callbacks and then
 * hand over control. AI turns place reinforcements and compute commands, then NextAIBattleArmy and
 * PerformAIArmy walk the armies one by one, each resumed by a callback or ObneLix.Invoke.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using Game;
using Game.AI;
using Game.Data;
using Game.Logic;


public class BattleController : MonoBehaviour
{
  /// <summary>
  /// Stage seen on the previous check. Update compares it with the live stage so each turn stage
  /// starts PlayBattleTurn only once, not on every frame.
  /// </summary>
  BattleStage _lastStage;
  /// <summary>
  /// The army that was selected when the AI side's turn began. StartPlayerTurn uses it to bring the
  /// camera back to it when the player regains control.
  /// </summary>
  BattleArmy _lastSelectPlayerArmy;
  /// <summary>
  /// The current player corps' debuff strategies, rebuilt at the start of each player turn and
  /// drained one per callback by _showPlayerDelayStrategy.
  /// </summary>
  Queue<BattleDelayStrategy> _playerDelayStrategies;


  #region game flow
  /// <summary>
  /// Make the script awake when it is loaded
  /// </summary>
  public void Awake()
  {
    // Disabling the component stops Update and LateUpdate from reading a battle that was never set
    // up.
    if (SecurityHelper.Session == null)
    {
      AlleriaScene.ToScene("Title");
      enabled = false;
      return;
    }

    // Resources are recycled and the battle instance is initialised here, before Start and Update
    // read BattleLogic.Current.
    GameInstance.RecyleResource();
    BattleInstance.InitInstance();

    // play music
    var audio = GetComponent<AudioSource>();
    audio.clip = ResourceHelper.GetMusicByScenario(GameData.CurrentPlay.ScenarioId, "Battle");
    audio.Play();
  }

  /// <summary>
  /// Battle field game play
  /// </summary>
  void Start()
  {
    UIHelper.FadeIn();

    // Seeding with the stage at load means a stage that is already current is not treated as a
    // change, so PlayBattleTurn waits for the next transition.
    _lastStage = BattleLogic.Current.Stage;
    BattleInstance.ShowAnnounce();
  }

  /// <summary>
  /// Update this instance.
  /// </summary>
  void Update()
  {
    // EndBattle moves the stage on to End, so this branch runs only on the frames where the stage
    // is still Finalize.
    if (BattleLogic.Current.Stage == BattleStage.Finalize)
    {
      EndBattle();
    }
    else if (BattleLogic.Current.Stage == BattleStage.AttackTurn || BattleLogic.Current.Stage == BattleStage.DefenceTurn)
    {
      // Fires once per transition. For example, DefenceTurn to AttackTurn triggers one
      // PlayBattleTurn, after which _lastStage matches until the next change.
      if (_lastStage != BattleLogic.Current.Stage)
      {
        if (BattleLogic.GetCurrentSide() == BattleLogic.Current.AISide)
        {
          _lastSelectPlayerArmy = BattleLogic.GetSelectedBattleArmy();
          PlayBattleTurn();
        }
        else
        {
          PlayBattleTurn();
        }

        _lastStage = BattleLogic.Current.Stage;
      }
    }
  }

  void LateUpdate()
  {
    // Debug keys, active only in GameInstance.DebugMode: W, E and D call the CheatLogic battle
    // helpers; A resets the current side's action points; S spends one point of the selected army.
    if (GameInstance.DebugMode)
    {
      if (Input.GetKeyDown(KeyCode.W))
        CheatLogic.BattleWin(BattleLogic.Current);
      if (Input.GetKeyDown(KeyCode.E))
        CheatLogic.BattleNoResource(BattleLogic.Current);
      if (Input.GetKeyDown(KeyCode.D))
        CheatLogic.BattleNoArmy(BattleLogic.GetSelectedBattleArmy());
      if (Input.GetKeyDown(KeyCode.A))
        BattleLogic.Current.GetCorpsBySide(BattleLogic.GetCurrentSide()).ResetActionPoint();
      if (Input.GetKeyDown(KeyCode.S))
        BattleLogic.GetSelectedBattleArmy().SpendActionPoint(1);
    }
  }

  internal  void StartBattle()
  {
    // While the stage is Starting, Update ignores it. The start task's callback switches to
    // DefenceTurn, which Update then sees as a change, so the defence side plays first.
    BattleLogic.Current.Stage = BattleStage.Starting;
    AIMethod.Battle_InitAICommand();

    BattleInstance.StartTask(() => BattleLogic.Current.Stage = BattleStage.DefenceTurn);
  }

  /// <summary>
  /// Starts 2 side turn.
  /// </summary>
  void PlayBattleTurn()
  {
    var side = BattleLogic.GetCurrentSide();
    var currentCorps = BattleLogic.Current.GetCorpsBySide(side);

    // the attacker retreats when the siege lasts more than 30 days
    if (side == BattleSide.Attack && BattleLogic.Current.Date > GameParams.BATTLE_MAX_DAY)
    {
      // The return skips BattleLogic.StartTurn, so the attacker's turn never begins once the day
      // limit is passed.
      BattleInstance.ShowEventResult(BattleEvent.DayOut, "久攻不下,攻击方撤退", () => BattleLogic.Current.AttackCorps.Flee(null));
      return;
    }

    // Food is checked only after this call, so the check sees whatever state StartTurn leaves
    // behind.
    BattleLogic.StartTurn(side);

    // out of food ?
    if (currentCorps.Food <= 0 )
    {
      // Picks the label of the side that ran out of food for the message.
      var speaker = side == BattleSide.Attack ? "攻击方" : "防御方";
      BattleInstance.ShowEventResult(BattleEvent.DayOut, speaker + " 粮草耗尽,开始撤退", () => currentCorps.Flee(null));
      return;
    }

    // if not out of day, go on
    BattleInstance.ShowAnnounce();
    if (side == BattleLogic.Current.PlayerSide)
    {
      var debuffStrateges = currentCorps.GetDelayStrateges(BattleDelayStrategyType.Debuff);
      // The queue snapshot is taken after StartTurn and the announcement, and
      // _showPlayerDelayStrategy consumes it entry by entry.
      _playerDelayStrategies = new Queue<BattleDelayStrategy>(debuffStrateges);
      _showPlayerDelayStrategy();
    }
    else
    {
      // Reinforcements exist only on the non-player branch. All of them are placed on the map, but
      // the camera and greeting show only the first, and StartAITurn runs after that message.
      var reinforceArmies = BattleLogic.ReinforceFromCity();
      if (reinforceArmies.Length > 0)
      {
        foreach (var reinforceArmy in reinforceArmies)
          BattleInstance.BattleFieldController.PlaceArmy(reinforceArmy);

        BattleInstance.ShowArmy(reinforceArmies[0], true, () => 
            BattleInstance.ShowArmyMessage(reinforceArmies[0], "主帅休要惊慌，我等前来助阵！", StartAITurn, 1.5f));
      }
      else
      {
        StartAITurn();
      }
    }
  }

  void StartPlayerTurn()
  {
    // The camera returns to the remembered army only if it is still active and belongs to the side
    // now playing. Otherwise it moves to the player's leader.
    if (_lastSelectPlayerArmy != null
      && _lastSelectPlayerArmy.Status == BattleArmyStatus.Active  // last selected army is active and is controlled by player
      && _lastSelectPlayerArmy.Corps.Side == BattleLogic.GetCurrentSide())
    {
      BattleInstance.ShowArmy(_lastSelectPlayerArmy, true);
    }
    else
    {
      BattleInstance.MoveToMyLeader();
    }
  }
  void StartAITurn()
  {
    BattleInstance.MoveToAILeader();
    AIMethod.Battle_CalculateAICommand(); // AI generate command for whole corps
    // The first AI army step is handed to ObneLix.Invoke with 1.5f, after the camera has moved and
    // the commands have been computed.
    ObneLix.Invoke(this, NextAIBattleArmy, 1.5f);
  }

  void EndBattle()
  {
    BattleInstance.CanSelectArmy = false;
    BattleInstance.HideAllCommands();

    BattleLogic.Current.Stage = BattleStage.End;
    // The result is shown and the battle finalized only through the end task's callback, after
    // Stage has already been set to End.
    BattleInstance.EndTask(() => { BattleInstance.ShowResult(); BattleLogic.FinalizeBattle(BattleLogic.Current); });
  }

  /// <summary>
  /// callback function from next scen transist
  /// </summary>
  public void SceneCallback(string sceneName)
  {
    // Ends the fight in FightLogic.Current, then releases unused assets and forces a garbage
    // collection.
    BattleInstance.EndFight(FightLogic.Current);
    Resources.UnloadUnusedAssets();
    GC.Collect();
  }

  //// Ai
  internal void NextAIBattleArmy()
  {
    // check the corps is not computer's
    var side = BattleLogic.GetCurrentSide();
    // Stops the chain if a queued call arrives when the turn no longer belongs to the AI side.
    if (side != BattleLogic.Current.AISide)
      return;

    // for each ai army, get the command
    var currentArmy =AIMethod.Battle_PerformAICommand();
    // A null army ends the AI chain for this turn, because nothing schedules another call.
    if (currentArmy == null)
      return;

    // is army hace guile action, perform
    BattleInstance.SelectBattleArmy(currentArmy);
    var guileStragety = currentArmy.GetDelayStrategy(BattleDelayStrategyType.Debuff);
    // A debuff plays only when its AffectTurn is earlier than the current turn. For example, one
    // set on turn 3 plays from turn 4 onward, and the army's own action follows in the callback.
    if (guileStragety != null && guileStragety.AffectTurn < BattleLogic.Current.Turn)
    {
      BattleInstance.MoveToCurrentArmy();
      BattleInstance.ShowStrategyDelayEffect(currentArmy, guileStragety, () => PerformAIArmy(currentArmy));
      return; // perform next army in guile method
    }

    PerformAIArmy(currentArmy);
  }

  private void PerformAIArmy(BattleArmy currentArmy)
  {
    // Every status except Stay moves the camera to the army first.
    if (currentArmy.AIStatus != BattleAIStatus.Stay)
    {
      BattleInstance.ShowArmy(currentArmy, false);
    }

    if (currentArmy.AIStatus == BattleAIStatus.Flee) // Flee
    {
      currentArmy.Flee(null);

      // When the leader flees, the whole corps flees and the chain is not continued. A
      // non-leader's flight continues the chain through the message callback after 2.
      if (currentArmy.IsLeader)
      {
        BattleInstance.HideAllCommands();
        BattleInstance.ShowOnlyMessage(string.Format("敌方主将{0}撤退了,战役结束!", UIHelper.Success(currentArmy.General.Data.Name)));
        currentArmy.Corps.Flee(null);
      }
      else
      {
        BattleInstance.ShowOnlyMessage(string.Format("对方武将{0}撤离战场!", UIHelper.Success(currentArmy.General.Data.Name)), NextAIBattleArmy, 2);
      }
    }
    else if (currentArmy.AIStatus == BattleAIStatus.March || currentArmy.AIStatus == BattleAIStatus.Charge)
    {
      // A march or charge with no destination skips movement and goes straight to the next army.
      if (currentArmy.Destination != null)
        BattleInstance.StartMove(currentArmy.Destination, ToNextAIArmy);
      else
        ToNextAIArmy();
    }
    else if (currentArmy.AIStatus == BattleAIStatus.Cast)
    {
      BattleInstance.ShowStrategyEffect(currentArmy, currentArmy.AIStrategy, ToNextAIArmy);
    }
    else if (currentArmy.AIStatus == BattleAIStatus.Attack)
    {
      BattleInstance.HideAllCommands();
      BattleInstance.ShowOnlyMessage(string.Format("{0}向{1}发起了攻击!",
        UIHelper.Danger(currentArmy.General.Data.Name), UIHelper.Success(currentArmy.TargetArmy.General.Data.Name)));

      // do this after command
      ObneLix.Invoke(this, () => BattleInstance.StartFight(currentArmy, currentArmy.TargetArmy), 1.5f);
    }
    else // not active
    {
      // Any other status moves on to the next army directly, in the same call.
      NextAIBattleArmy();
    }
  }


  /// <summary>
  /// Completion callback for AI moves and casts. It spaces out armies by
  /// GameParams.AI_BATTLE_INTERNAL instead of the fixed 1.5f used elsewhere.
  /// </summary>
  public void ToNextAIArmy()
  {
    ObneLix.Invoke(this, NextAIBattleArmy, GameParams.AI_BATTLE_INTERNAL);
  }

  /// <summary>
  /// Recursive drain. Each shown effect calls back into this method. Entries whose location holds
  /// no army, or an army of the other side, are skipped at once. An empty queue starts the per-turn
  /// tasks and then StartPlayerTurn.
  /// </summary>
  private void _showPlayerDelayStrategy()
  {
    if (_playerDelayStrategies.Count > 0)
    {
      var strategy = _playerDelayStrategies.Dequeue();

      var strategyArmy = BattleFieldLogic.GetArmyByPoint(strategy.Location);
      if (strategyArmy != null && strategyArmy.Corps.Side == BattleLogic.Current.PlayerSide)
      {
        BattleInstance.ShowStrategyDelayEffect(strategyArmy, strategy, _showPlayerDelayStrategy);
      }
      else
        _showPlayerDelayStrategy();
    }
    else
    {
      BattleInstance.ProcessTaskEachTurn(StartPlayerTurn); // start to control army
    }
  }
  #endregion
}
