/*
 * Moves a UI Image projectile from an attacking unit to a fixed field position, cycling four
 * sprite frames as it goes, then resolves the hit on arrival. FireArrow or FireBomb fills the
 * shared state (type, attacker, target position, frames) and activates the object. Update advances
 * it only while the fight status is Fight, and calls _finalize once it is within one unit of the
 * target. Arrows damage the attacker's target, destroy themselves and then run the optional
 * callback. Bombs aim two cells ahead of the attacker, show an explosion child and are destroyed
 * two seconds later.
 */
using Game;
using Game.Data;
using Game.Logic;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class BulletController : MonoBehaviour 
{
    #region 参数

    /// <summary>
    /// 动画帧率
    /// </summary>
    public float AnimationSpeed = 5f;
    /// <summary>
    /// 移动速度
    /// </summary>
    public float MoveSpeed = 150f;

    #endregion

    #region 私有变量

    private Image _arrowImage;
    private float _animationCounter;
    private Sprite[] _currentSprites;
    private System.Action _callback;

    //子弹类型
    private BulletType _type
    { get; set; }

    /// <summary>
    /// 攻击者
    /// </summary>
    private FightUnit _attacker
    { get; set; }

    /// <summary>
    /// 目标坐标
    /// </summary>
    private Vector2 _targetPostion
    { get; set; }

    /// <summary>
    /// Gates Update. The Fire methods set it, and _finalize clears it first, so a bomb kept alive
    /// for its two-second explosion does not resolve its hit again on later frames.
    /// </summary>
    private bool _active;

    #endregion

    #region Unity方法

    private void Awake()
    {
        _arrowImage = base.GetComponent<Image>();
        // The projectile stays hidden and idle until a Fire method activates it.
        base.gameObject.SetActive(false);
        _active = false;
    }

    private void Update()
    {
        // Outside the Fight status the projectile freezes in place and its animation stops.
        if (_attacker != null && _active && FightLogic.Current.Status == FightStatus.Fight)
        {
            _animationCounter += Time.deltaTime * AnimationSpeed;
            // The counter grows by AnimationSpeed per second, so at 5 the frame index advances
            // every 0.2 s.
            int currentFrame = Mathf.FloorToInt(_animationCounter);

            // With four frames, a counter of 4.3 gives frame 4, which wraps back to frame 0 and
            // drops the 0.3 remainder.
            if (currentFrame >= _currentSprites.Length)
            {
                currentFrame = 0;
                _animationCounter = 0;
            }

            _arrowImage.sprite = _currentSprites[currentFrame];
            // The speed scales with FightSpeed; for example, FightSpeed 2 gives 150 × (1 + 0.5) =
            // 225 units per second.
            base.transform.localPosition = Vector2.MoveTowards(base.transform.localPosition, _targetPostion, MoveSpeed * (1f + GameInstance.FightSpeed * 0.25f) * Time.deltaTime);

            if (Vector2.Distance(base.transform.localPosition, _targetPostion) < 1f)
            {
                _finalize();
            }
        }
    }

    #endregion

    #region 发射箭矢

    /// <summary>
    /// 发射箭矢
    /// </summary>
    /// <param name="attacker"></param>
    public void FireArrow(FightUnit attacker, Action callback)
    {
        base.gameObject.SetActive(true);
        _active = true;
        _callback = callback;
        _type = BulletType.Arrow;
        _attacker = attacker;

        base.transform.localPosition = attacker.Location.GetFightFieldPosition();
        // The target is taken once, at firing time, so the arrow flies to where the target stood
        // then and does not follow it.
        _targetPostion = _attacker.TargetUnit.Location.GetFightFieldPosition();

        var images = ObneLix.LoadAll<Sprite>("Fight/Units/" + (FightArmyLogic.HasStrategy(attacker.Army, FightStrategy.FireArrow) ? "FireArrow" : "Arrow"));
        // The sheet holds four frames per direction, and the enum starts at 1, so Direction 2
        // skips 4 and takes frames 4–7. The FireArrow sheet is used when the army has the
        // FireArrow strategy.
        _currentSprites = images.Skip(((int)attacker.Direction - 1) * 4).Take(4).ToArray();
    }

    /// <summary>
    /// 投掷火药
    /// </summary>
    /// <param name="attacker"></param>
    public void FireBomb(FightUnit attacker)
    {
        base.gameObject.SetActive(true);
        _active = true;
        _type = BulletType.Bomb;
        _attacker = attacker;

        base.transform.localPosition = attacker.Location.GetFightFieldPosition();
        var direction = FightArmyLogic.GetForwardDirection(attacker.Army);
        // Two cells to the left when the army's forward direction is Left; every other direction
        // aims two cells to the right.
        _targetPostion = (_attacker.Location + ((direction == FightUnitDirection.Left) ? Point.Left : Point.Right) * 2).GetFightFieldPosition();

        var images = ObneLix.LoadAll<Sprite>("Fight/Units/Bomb");
        // Frames are picked by the army's forward direction, not by the unit's own Direction as
        // arrows do.
        _currentSprites = images.Skip(((int)direction - 1) * 4).Take(4).ToArray();
    }

    #endregion

    /// <summary>
    /// 终止
    /// </summary>
    private void _finalize()
    {
        _active = false;
        switch (_type)
        {
            case BulletType.Arrow:
                // Damage is applied before destruction. Destroy only takes effect at the end of
                // the frame, so the callback below still runs.
                _attacker.AttackTarget();
                DestroyObject(base.gameObject);
                if (_callback != null)
                    _callback();
                break;

            case BulletType.Bomb:
                // Fully transparent hides the bomb sprite while the Explode child plays; the
                // object lingers two seconds so the explosion can show.
                _arrowImage.color = new Color(0, 0, 0, 0);
                base.transform.Find("Explode").gameObject.SetActive(true);

                _attacker.BombTarget();
                DestroyObject(base.gameObject, 2f);
                break;
        }
    }

    /// <summary>
    /// 子弹类型
    /// </summary>
    private enum BulletType
    {
        /// <summary>
        /// Bomb takes the value 2.
        /// </summary>
        Arrow = 1, Bomb
    }
}
