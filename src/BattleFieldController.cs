/*
 * Manages the scrolling battle map. It spawns army buttons and clickable tile buttons, slides the
 * map toward a point, and steps the selected army along a chosen path. Each tile button is named
 * with a prefix plus its index in _battleFieldTiles so a click can find its tile; each new set of
 * tiles first destroys the old one. Update advances movement one point per
 * GameParams.BATTLE_MAP_MOVE_INTERVAL. A trigger strategy or a castle capture can pause that
 * movement, and _endMoveArmy charges the path cost and runs the caller's callback. Camera
 * centering also runs in Update through _movingCenter and an optional callback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Game;
using Game.Data;
using Game.Logic;

/// <summary>
/// battle field controller: click on field to move
/// </summary>
public class BattleFieldController : MonoBehaviour
{
  /// <summary>
  /// One clickable tile: its spawned button, its grid location, and an optional label, which in
  /// path mode shows the action points left.
  /// </summary>
  class BattleFieldTile
  {
    /// <summary>
    /// Shared by _placeBattleTileButton, which builds button names from it, and _selectMapTile,
    /// which strips it to recover the index.
    /// </summary>
    public const string PREFIX_NAME = "BattleFieldTile";

    public GameObject Button { get; set; }
    public Point Location { get; set; }
    public string Text { get; set; }
  }

  /// <summary>
  /// True while Update is stepping _currentMoveArmy. It is cleared to pause for a trigger strategy
  /// or a castle capture, and also at the end of the path.
  /// </summary>
  public bool IsArmyMoving { get; set; }

  List<BattleFieldTile> _battleFieldTiles;
  /// <summary>
  /// Reachable spots from the last ShowPathForCurrentArmy call; _selectMapTile searches them for
  /// the clicked tile.
  /// </summary>
  List<PathSpot> _currentPathSpots;
  /// <summary>
  /// Destination spot of the pending move. Following ParentPathSpot from it leads back to the
  /// army's start.
  /// </summary>
  PathSpot _selectedPathSpot;

  float _movingCounter;
  /// <summary>
  /// Filled from the destination backward, so popping yields the steps in walking order.
  /// </summary>
  Stack<Point> _movingPath;

  /// <summary>
  /// The map size comes from this object's RectTransform and the screen size from
  /// BattleRoot/Battle/Map. Both are used for the in-view test and for clamping.
  /// </summary>
  float _mapWidth;
  float _mapHeight;
  float _screenWidth;
  float _screenHeight;
  bool _movingCenter;
  /// <summary>
  /// Target local position for the map slide, already offset by half the screen.
  /// </summary>
  Vector2 _center;

  System.Action _moveCallback;

  BattleArmy _currentMoveArmy;
  /// <summary>
  /// Run once the map slide reaches _center, if CenterView was given a callback.
  /// </summary>
  private System.Action _moveCenterCallback;

  #region  game flow
  /// <summary>
  /// when game awake
  /// </summary>
  void Awake()
  {
    var parentObject = GameObject.Find("BattleRoot/Battle/Map");
    _mapWidth = GetComponent<RectTransform>().sizeDelta.x;
    _mapHeight = GetComponent<RectTransform>().sizeDelta.y;
    _screenWidth = parentObject.GetComponent<RectTransform>().sizeDelta.x;
    _screenHeight = parentObject.GetComponent<RectTransform>().sizeDelta.y;

    _battleFieldTiles = new List<BattleFieldTile>();
    _currentPathSpots = new List<PathSpot>();

    IsArmyMoving = false;
    _movingPath = new Stack<Point>();

    //remove pre-set tiles
    foreach (Transform child in this.transform)
      DestroyObject(child.gameObject);
  }

  /// <summary>
  /// Start this instance.
  /// </summary>
  void Start()
  {
    GetComponent<Image>().sprite = ResourceHelper.GetBattleFieldImage(BattleLogic.Current.TargetCity);

    // Deployment tiles are placed first, then armies, defenders before attackers.
    _placeDeploymentTiles();
    var battle = BattleLogic.Current;

    foreach (var army in battle.DefendCorps.ActiveArmies)
      PlaceArmy(army);
    foreach (var army in battle.AttackCorps.ActiveArmies)
      PlaceArmy(army);

    BattleInstance.MoveToMyLeader();
  }

  /// <summary>
  /// Update this instance.
  /// </summary>
  void Update()
  {
    if (IsArmyMoving && _currentMoveArmy != null)
    {
      if (_movingPath.Count > 0)
      {

        _movingCounter += Time.deltaTime;
        // The counter resets to 0 after each pop, so the army takes at most one step per frame,
        // and any time beyond the interval is dropped.
        if (_movingCounter > GameParams.BATTLE_MAP_MOVE_INTERVAL)
        {
          _currentMoveArmy.Location = _movingPath.Pop();
          _movingCounter = 0;

          // Both checks run after each step and may clear IsArmyMoving, which freezes movement
          // until something sets it again.
          _checkCastleCapture(_currentMoveArmy);
          _checkDelayStrategy(_currentMoveArmy);
        }
      }
      else
      {
        // An empty stack ends the move. This also covers a destination with no parent, which ends
        // on the next frame at that spot's cost.
        _endMoveArmy();
      }
    }

    if (_movingCenter)
    {
      // Slides at BATTLE_MAP_MOVE_SPEED units per second and snaps exactly to the target once
      // within 0.1.
      transform.localPosition = Vector2.MoveTowards(transform.localPosition, _center, GameParams.BATTLE_MAP_MOVE_SPEED * Time.deltaTime);
      if (Vector2.Distance(transform.localPosition, _center) < 0.1f)
      {
        transform.localPosition = _center;
        _movingCenter = false;
        if (_moveCenterCallback != null)
          _moveCenterCallback();
      }
    }
  }
  #endregion

  private void _moveToCenter(Vector2 center)
  {
    // Adds the same half-screen offset that CenterView's in-view test uses, so the target point
    // ends up in the middle of the visible area.
    _center = center + new Vector2(_screenWidth / 2, -_screenHeight / 2);
    _movingCenter = true;
  }

  internal void CenterView(Point position, bool forceCenter, Action callback= null)
  {
    var midPoint = BattleFieldLogic.GetBattleFieldPosition(position);
    // The point counts as visible when it is within half the screen minus a 20 margin of the
    // current center on both axes. For example, with an 800-wide screen, a point 390 off center in
    // x is out of view, because 390 is not below 380.
    var isInView =
      Math.Abs(-midPoint.x + _screenWidth / 2 - transform.localPosition.x) < _screenWidth / 2 - 20f
      && Math.Abs(-midPoint.y - _screenHeight / 2 - transform.localPosition.y) < _screenHeight / 2 - 20f ;

    if (forceCenter || !isInView)
    {
      // Clamping keeps the map edges on screen. For example, a 2000-wide map on an 800-wide screen
      // gives a maxWidth of 600, so -midPoint.x = -900 becomes -600.
      var maxWidth = (_mapWidth - _screenWidth) / 2;
      var x = Mathf.Clamp(-midPoint.x, -maxWidth, maxWidth);
      var maxHeight = (_mapHeight - _screenHeight) / 2;
      var y = Mathf.Clamp(-midPoint.y, -maxHeight, maxHeight);

      _moveCenterCallback = callback;
      _moveToCenter(new Vector2(x, y));
    }
    else
    {
      // Nothing needs to move, so the callback runs at once instead of after a slide.
      if (callback != null)
        callback();
    }
  }

  /// <summary>
  /// Clears the select tiles.
  /// </summary>
  internal void ClearSelectTileButtons()
  {
    foreach (var tile in _battleFieldTiles)
    {
      DestroyObject(tile.Button);
    }

    // Clearing the list lets the next placement restart its indices at 0, which keeps button names
    // matching list positions.
    _battleFieldTiles.Clear();
  }

  /// <summary>
  /// Places the select tiles.
  /// </summary>
  /// <param name="points">Points.</param>
  internal void PlaceSelectTileButtons(Point[] points)
  {
    //change points to tiles
    var tiles = points.Select(p => new BattleFieldTile { Location = p }).ToArray();
    _placeBattleTileButton(tiles);
  }

  /// <summary>
  /// Places the army.
  /// </summary>
  /// <param name="army">Army.</param>
  public void PlaceArmy(BattleArmy army)
  {
    //check if army has been display 
    var any = GetComponentsInChildren<BattleArmyController>().Any(ba => ba.Army == army);
    if (!any)
    {
      var loc = BattleFieldLogic.GetBattleFieldPosition(army.Location);

      // create new area tile
      var tileButton = ObneLix.Instantiate<GameObject>("Battle/btnArmy", transform, loc);

      // tile button click event
      tileButton.GetComponent<Button>().onClick.AddListener(_selectArmy);
      tileButton.GetComponent<BattleArmyController>().Army = army;
    }
  }

  /// <summary>
  /// Places the deployment tiles.
  /// </summary>
  void _placeDeploymentTiles()
  {
    var battle = BattleLogic.Current;

    var defencePoints = BattleFieldLogic.GetDefendPoints(battle.TargetCity).ToList(); // must be a new list
    var attackPoints = BattleFieldLogic.GetAttackLocations(battle.TargetCity, battle.SourceCity).ToList();

    // The defending player may also deploy on the castle. Union drops the castle if it is already
    // among the defence points.
    if (battle.PlayerSide == BattleSide.Defence)
    {
      var tiles = defencePoints.Union(new[] { battle.BattleField.CastleLocation }).Select(p => new BattleFieldTile { Location = p }).ToArray();
      _placeBattleTileButton(tiles);
    }

    // The attacking player gets only the attack locations, and no tiles are placed if the player
    // is on neither side.
    if (battle.PlayerSide == BattleSide.Attack)
    {
      var tiles = attackPoints.Select(p => new BattleFieldTile { Location = p }).ToArray();
      _placeBattleTileButton(tiles);
    }
  }

  /// <summary>
  /// Places the battle tile button.
  /// </summary>
  void _placeBattleTileButton(BattleFieldTile[] tiles)
  {
    ClearSelectTileButtons();

    //create tile button
    for (int i = 0; i < tiles.Length; i++)
    {
      var currentBattleFieldTile = tiles[i];

      var loc = BattleFieldLogic.GetBattleFieldPosition(currentBattleFieldTile.Location);
      // The name suffix is i, which equals this tile's index in _battleFieldTiles because the list
      // was just cleared.
      var tileButton = ObneLix.Instantiate<GameObject>("Battle/btnTile", transform, loc, true);
      tileButton.name = BattleFieldTile.PREFIX_NAME + i;

      // tile button click event
      tileButton.GetComponent<Button>().onClick.AddListener(_selectMapTile);

      // The label is set only when there is text, so deployment tiles keep the prefab's text.
      if (!string.IsNullOrEmpty(currentBattleFieldTile.Text))
        tileButton.transform.Find("txtTile").GetComponent<Text>().text = currentBattleFieldTile.Text;

      // set current tile info
      currentBattleFieldTile.Button = tileButton;

      _battleFieldTiles.Add(currentBattleFieldTile);
    }
  }

  /// <summary>
  /// Hides every tile, then walks from the chosen spot back toward the start, showing the tiles on
  /// the path. Only the destination stays clickable. The start spot has no parent and is never
  /// shown.
  /// </summary>
  void _showPathTiles(PathSpot pathSpot)
  {
    // reset all
    foreach (var tile in _battleFieldTiles)
    {
      tile.Button.SetActive(false);
    }

    _selectedPathSpot = pathSpot;

    //set open and close
    var tempSpot = pathSpot;
    while (tempSpot.ParentPathSpot != null)
    {
      var currentBattleFieldTile = _battleFieldTiles.Where(b => b.Location.Equals(tempSpot.SpotPoint)).FirstOrDefault();
      if (currentBattleFieldTile != null)
      {
        currentBattleFieldTile.Button.SetActive(true);
        currentBattleFieldTile.Button.GetComponent<Button>().interactable = _selectedPathSpot.SpotPoint.Equals(currentBattleFieldTile.Location);
      }

      tempSpot = tempSpot.ParentPathSpot;
    }
  }

  internal bool ShowPathForCurrentArmy(BattleArmy battleArmy)
  {
    // Each tile label shows the points left after reaching it. For example, 5 action points and a
    // cost of 3 show "2".
    var ap = battleArmy.ActionPoint;

    var pathSpots = BattleFieldLogic.FindPathForRange(battleArmy, true, BattleFieldLogic.FindPathOption.NeverIgnoreArmy);

    var tiles = new BattleFieldTile[pathSpots.Length];
    for (int i = 0; i < pathSpots.Length; i++)
      tiles[i] = new BattleFieldTile { Location = pathSpots[i].SpotPoint, Text = (ap - pathSpots[i].Cost).ToString() };

    _placeBattleTileButton(tiles);

    _currentPathSpots.Clear();
    _currentPathSpots.AddRange(pathSpots);

    // False means no spot is reachable, so the caller can tell there is nowhere to move.
    return pathSpots.Length > 0;
  }

  internal void StartMoveArmy(PathSpot startSpot, Action callback)
  {
    // A null start spot keeps the destination chosen earlier by a tile click.
    if (startSpot != null)
      _selectedPathSpot = startSpot;

    // start move army tweeling
    ClearSelectTileButtons();

    _currentMoveArmy = BattleLogic.GetSelectedBattleArmy();

    //add path spot to stack
    _movingPath.Clear();
    var tempSpot = _selectedPathSpot;
    // Pushes every spot except the root. For the path A (start), B, C, it pushes C and then B, so
    // the army pops B and then C.
    while (tempSpot.ParentPathSpot != null)
    {
      _movingPath.Push(tempSpot.SpotPoint);
      tempSpot = tempSpot.ParentPathSpot;
    }

    _moveCallback = callback;
    // Setting IsArmyMoving hands the walk over to Update.
    IsArmyMoving = true;
    _movingCounter = 0;
  }

  void _checkDelayStrategy(BattleArmy army)
  {
    // Uses the current turn to skip a strategy whose AffectTurn equals this turn, so a strategy
    // met once this turn is not triggered again.
    var track = BattleLogic.Current.Turn; // track if any encounter executed ,avoid the immeidately stop

    // check trigger strategy to end moving , and queue show
    var strategy = army.Corps.OppenontCorps.GetDelayStrateges(BattleDelayStrategyType.Trigger).FirstOrDefault(s => s.Location == army.Location);
    if (strategy != null && strategy.AffectTurn != track) // cannot ecounter twice
    {
      IsArmyMoving = false; // stop animation

      // Movement resumes only through the effect's callback, _resumeMoveArmy.
      BattleInstance.ShowStrategyDelayEffect(army, strategy, _resumeMoveArmy);
    }
  }

  private void _checkCastleCapture(BattleArmy army)
  {
    // An attacker stepping onto castle terrain stops moving and makes the defending corps flee.
    // This branch does not call _endMoveArmy, so it neither spends action points nor runs
    // _moveCallback.
    if (army.Corps.Side == BattleSide.Attack && army.Terrain == TerrainType.Castle)
    {
      IsArmyMoving = false;

      //capture city force oppenotn corps to flee, then 
      BattleLogic.Current.DefendCorps.Flee(null);
      BattleInstance.ShowOnlyMessage(UIHelper.Success("我军已经占领城池!"));
    }

  }

  private void _resumeMoveArmy()
  {
    IsArmyMoving = true;
    // Resetting the counter makes the next step wait a full interval after the pause.
    _movingCounter = 0;
  }

  private void _endMoveArmy()
  {
    IsArmyMoving = false;

    // spend ap
    _currentMoveArmy.SpendActionPoint(_selectedPathSpot.Cost);
    // The army is cleared before the callback runs, so a callback can start a new move.
    _currentMoveArmy = null;

    if (_moveCallback != null)
      _moveCallback();
  }

  #region event handler
  /// <summary>
  /// Selects the army.
  /// </summary>
  void _selectArmy()
  {
    //clear all tiles
    if (BattleLogic.GetCurrentSide() == BattleLogic.Current.AISide || !BattleInstance.CanSelectArmy)
    {
      // cannot operation
      return;
    }

    // During deployment the tiles stay up so the player can place the chosen army.
    if (BattleLogic.Current.Stage != BattleStage.Deployment)
      ClearSelectTileButtons();

    var current = EventSystem.current.currentSelectedGameObject;
    var armyController = current.GetComponent<BattleArmyController>();

    // if selected again, if this again action order, then do action
    var army = armyController.Army;
    // A click on a marked army clears the marks and opens the command confirmation. A click on an
    // unmarked army just selects it.
    if (army.Marked)
    {
      BattleLogic.ClearArmyMarks();
      BattleInstance.ShowCommandConfirm(army);
    }
    else
    {
      BattleInstance.SelectBattleArmy(army);
    }
  }

  /// <summary>
  /// Selects the map tile.
  /// </summary>
  void _selectMapTile()
  {
    //clear all tiles
    var current = EventSystem.current.currentSelectedGameObject;

    // Recovers the list index from the button name. For example, "BattleFieldTile7" gives 7, which
    // reads _battleFieldTiles[7].
    int index = int.Parse(current.name.Substring(BattleFieldTile.PREFIX_NAME.Length));
    var currentBattleFieldTile = _battleFieldTiles[index];

    switch (BattleLogic.Current.Stage)
    {
      case BattleStage.Deployment:
        // place current selected army to the selelcted spoc
        var selectedArmy = BattleLogic.GetSelectedBattleArmy();
        // During deployment only the player's own selected army can be moved.
        if (selectedArmy.Corps.Side == BattleLogic.Current.PlayerSide)
          selectedArmy.Location = currentBattleFieldTile.Location;
        break;
      case BattleStage.AttackTurn:
      case BattleStage.DefenceTurn:
        // current selected army is move order, show the selected point
        if (BattleLogic.CurrentCommand == BattleCommand.Move)
        {
          var pathSpot = _currentPathSpots.Where(
            p => p.SpotPoint.Equals(currentBattleFieldTile.Location)).FirstOrDefault();
          _showPathTiles(pathSpot);
          BattleInstance.ShowCommandConfirm();
        }
        break;
    }
  }
  #endregion
}
