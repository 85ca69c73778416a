/*
 * Draws one fight unit on the battlefield from its FightUnit model and carries out its turn. Show
 * binds the model, loads sprite sets and sets side colors. LateUpdate then runs each frame of the
 * fight: it updates the count, plays hit feedback, animates frames and resolves an attack when an
 * attack cycle ends, or walks toward the target cell. InAction marks the unit whose turn is
 * running. _done and _destroy clear it and schedule FightLogic.ActionNextUnit, which chains the
 * turns from unit to unit. Update hides the unit once it flees or dies.
 */
using System;
using UnityEngine;
using Game;
using Game.Data;
using Game.Logic;
using System.Linq;

public class FightUnitController : MonoBehaviour
{

    private UnityEngine.UI.Image _unitImage;
    private float _animationCounter;
    private Sprite[] _moveSprites, _attackSprites;
    private Sprite[] _currentSprites;
    private FightUnitAction _prevAction;
    private AudioSource _audio;
    private UIGraphicEffect _uiEffect;
    /// <summary>
    /// Both speeds are in sprite frames per second, before the fight-speed factor.
    /// </summary>
    private float _moveAnimationSpeed = 6.0f;
    private float _attackAnimationSpeed = 6.0f;
    private Transform _amountBack;
    private UnityEngine.UI.Text _amount;
    private Transform _star, _prepare;
    public FightUnit CurrentFightUnit { get; private set; }
    public bool IsDead { get; private set; }

    void Awake()
    {
        var img = transform.Find("Image");
        _unitImage = img.GetComponent<UnityEngine.UI.Image>();
        _uiEffect = img.GetComponent<UIGraphicEffect>();
        _amountBack = transform.Find("AmountBack");
        _amount = _amountBack.GetComponentInChildren<UnityEngine.UI.Text>();
        _star = transform.Find("Star");
        _prepare = transform.Find("Prepare");
        IsDead = false;
        // The object stays hidden until Show binds a unit to it.
        gameObject.SetActive(false);
    }

    void Start()
    {
        // The sound source comes from a parent object and is taken in Start.
        _audio = GetComponentInParent<AudioSource>();
    }

    void Update()
    {
        // Once _destroy has run, this controller ignores the unit for good.
        if (CurrentFightUnit == null || IsDead)
            return;
        if (CurrentFightUnit.Status == FightUnitStatus.Flee || CurrentFightUnit.Status == FightUnitStatus.Dead)
        {
            _destroy();
        }
    }

    void LateUpdate()
    {
        // Nothing animates or acts unless the whole fight is in its Fight status.
        if (CurrentFightUnit == null || FightLogic.Current.Status != FightStatus.Fight || IsDead)
            return;
        _amount.text = CurrentFightUnit.Amount.ToString();
        // Hurting is used up here, so the flash and hit sound play once per hit.
        if (CurrentFightUnit.Hurting)
        {
            _uiEffect.ShowEffect();
            _audio.PlayOneShot(ObneLix.Load<AudioClip>("Sound/FightHit"));
            CurrentFightUnit.Hurting = false;
        }
        // A Bomb strategy on a general's army is removed and turned into a single Casting flag,
        // which _cast handles at the end of this frame.
        if (CurrentFightUnit.Type == FightUnitType.General && FightArmyLogic.HasStrategy(CurrentFightUnit.Army, FightStrategy.Bomb))
        {
            FightArmyLogic.RemoveStrategy(CurrentFightUnit.Army, FightStrategy.Bomb);
            CurrentFightUnit.Casting = true;
        }
        if (CurrentFightUnit.Action != _prevAction)
            _changeAnimation();
        if (_prepare.gameObject.activeSelf != CurrentFightUnit.Prepare)
        {
            _prepare.gameObject.SetActive(CurrentFightUnit.Prepare);
            if (CurrentFightUnit.Prepare)
            {
                iTweenHelper.PunchScale(_prepare.gameObject, Vector3.one * 0.5f, 0.3f, 0);
            }
        }
        // Idle and move frames loop all the time, but attack frames advance only while the unit's
        // turn is running.
        if (CurrentFightUnit.Action == FightUnitAction.Idle || CurrentFightUnit.Action == FightUnitAction.Move
            || CurrentFightUnit.InAction && CurrentFightUnit.Action == FightUnitAction.Attack)
        {
            float speed = (CurrentFightUnit.Action == FightUnitAction.Attack ? _attackAnimationSpeed : _moveAnimationSpeed);
            // For example, speed 6 with FightSpeed 2 gives 6 × 1.5 = 9 frames per second, so a
            // 4-frame set loops in about 0.44 s.
            _animationCounter += (Time.deltaTime * speed) * (1 + GameInstance.FightSpeed * 0.25f);
            int pos = Mathf.FloorToInt(_animationCounter);
            // When the frames wrap during an attack turn, the attack resolves: units with
            // AttackRange above 1 shoot and the rest strike. The return skips movement and casting
            // for this frame.
            if (pos >= _currentSprites.Length)
            {
                pos = 0;
                _animationCounter = 0;
                if (CurrentFightUnit.InAction && CurrentFightUnit.Action == FightUnitAction.Attack)
                {
                    if (CurrentFightUnit.AttackRange > 1)
                    {
                        _fire();
                    }
                    else
                    {
                        _attack();
                    }
                    return;
                }
            }
            _unitImage.sprite = _currentSprites[pos];
        }
        // An Idle action on the unit's turn ends the turn at once, while Move walks until the unit
        // arrives.
        if (CurrentFightUnit.InAction)
        {
            switch (CurrentFightUnit.Action)
            {
                case FightUnitAction.Idle:
                    _done();
                    break;
                case FightUnitAction.Move:
                    Vector2 targetPos = FightFieldLogic.GetFightFieldPosition(CurrentFightUnit.TargetLocation);
                    // The step grows with fight speed. For example, FightSpeed 2 moves the unit at
                    // twice FIGHT_UNIT_MOVE_SPEED.
                    transform.localPosition = Vector2.MoveTowards(transform.localPosition, targetPos, GameParams.FIGHT_UNIT_MOVE_SPEED * (1 + GameInstance.FightSpeed * 0.5f) * Time.deltaTime);
                    // The unit snaps to the target within 1 unit so it never hovers short of it,
                    // and only then takes the new logical Location.
                    if (Vector2.Distance(transform.localPosition, targetPos) < 1.0f)
                    {
                        transform.localPosition = targetPos;
                        CurrentFightUnit.Location = CurrentFightUnit.TargetLocation;
                        _done();
                    }
                    break;
            }
        }
        if (CurrentFightUnit.Casting)
        {
            _cast();
        }
    }

    private void _changeAnimation()
    {
        _prevAction = CurrentFightUnit.Action;
        _animationCounter = 0;
        // Each sheet holds 4 frames per direction, with Direction counted from 1. For example,
        // direction 2 takes frames 4 to 7.
        if (CurrentFightUnit.Action == FightUnitAction.Idle || CurrentFightUnit.Action == FightUnitAction.Move)
            _currentSprites = _moveSprites.Skip(((int)CurrentFightUnit.Direction - 1) * 4).Take(4).ToArray();
        if (CurrentFightUnit.Action == FightUnitAction.Attack)
            _currentSprites = _attackSprites.Skip(((int)CurrentFightUnit.Direction - 1) * 4).Take(4).ToArray();
        _unitImage.sprite = _currentSprites[0];
        _unitImage.SetNativeSize();
    }

    public void Show(FightUnit unit)
    {
        gameObject.SetActive(true);
        CurrentFightUnit = unit;
        ResourceHelper.GetFightUnitImages(unit, out _moveSprites, out _attackSprites);
        transform.localPosition = FightFieldLogic.GetFightFieldPosition(unit.Location);
        _star.gameObject.SetActive(unit.Type == FightUnitType.General);
        _prepare.gameObject.SetActive(false);
        _changeAnimation();
        var isAi = unit.Army.BattleArmy.Corps.IsAI;
        _amount.color = isAi ? Color.red : Color.blue;
        // The amount badge is mirrored by side: on the right for AI units and on the left for the
        // player's units.
        var x = Mathf.Abs(_amountBack.localPosition.x);
        _amountBack.localPosition = new Vector2(isAi ? x : -x, _amountBack.localPosition.y);
    }

    private void _attack()
    {
        FightUnitLogic.AttackTarget(CurrentFightUnit);
        _done();
    }

    private void _fire()
    {
        // A shot costs arrow gold. Without it the turn just ends. With it, _done(false) ends the
        // action without scheduling, and the arrow calls _next when its flight finishes.
        if (FightUnitLogic.SpendArrowGold(CurrentFightUnit))
        {
            _done(false);
            _audio.PlayOneShot(ObneLix.Load<AudioClip>("Sound/FightFire"));
            var arrow = ObneLix.Instantiate<GameObject>("Fight/FightArrow", transform.parent);
            arrow.GetComponent<BulletController>().FireArrow(CurrentFightUnit, _next);
        }
        else
        {
            _done();
        }
    }

    private void _cast()
    {
        // The flag is cleared first so each Casting request fires exactly one bomb.
        CurrentFightUnit.Casting = false;
        _audio.PlayOneShot(ObneLix.Load<AudioClip>("Sound/FightFire"));
        var bomb = ObneLix.Instantiate<GameObject>("Fight/FightBomb", transform.parent);
        bomb.GetComponent<BulletController>().FireBomb(CurrentFightUnit);
    }

    private void _done(bool autonext = true, bool nowait = false)
    {
        // This guard keeps repeat calls from scheduling the next unit twice.
        if (CurrentFightUnit.InAction)
        {
            CurrentFightUnit.InAction = false;
            CurrentFightUnit.Action = FightUnitAction.Idle;
            if (autonext)
            {
                // AI units, and calls with nowait, use the AI gap. The player's gap shrinks by 0.2
                // for each FightSpeed step; FightSpeed 2 gives FIGHT_UNIT_GAP_TIME_PLAYER minus
                // 0.4.
                var time = nowait || CurrentFightUnit.Army.BattleArmy.Corps.IsAI ? GameParams.FIGHT_UNIT_GAP_TIME_AI : GameParams.FIGHT_UNIT_GAP_TIME_PLAYER - GameInstance.FightSpeed * 2 * 0.1f;
                // The wait runs on the fight, not on this unit: a unit that falls to its own blow's
                // recoil is hidden next frame, which would stop its coroutine and the turn chain.
                ObneLix.Invoke(FightScene.FightCtrl, _next, time);
            }
        }
    }

    private void _next()
    {
        FightLogic.ActionNextUnit();
    }

    private void _destroy()
    {
        IsDead = true;
        // A unit that leaves during its own turn hands the turn on at once, with no gap, so the
        // fight keeps going.
        if (CurrentFightUnit.InAction)
        {
            CurrentFightUnit.InAction = false;
            _next();
        }
        gameObject.SetActive(false);
    }
}
