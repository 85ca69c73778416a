/*
 * Plays one general's duel turn on screen. PerformCommand has this side's UI speak an opening
 * line, then _startCommand branches into a walk-forward attack, an induce attempt, a flee attempt
 * or a surrender. While _acting is set, Update runs a small DuelAction state machine (Forward →
 * Attack → Back, or Flee), and Invoke-timed _attack and _endAttack apply the damage through
 * CoreMethod and start the walk back. Each command path finishes, directly or through a dialogue
 * callback, in _nextTurn, which hands control to DuelScene. Start caches both generals and the
 * opposing controllers, so Duel.Current and DuelScene.Init must be ready first.
 */
using Game;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;

/// <summary>
/// 单挑武将控制器
/// </summary>
public class DuelGeneralController : MonoBehaviour
{
    #region 参数

    /// <summary>
    /// 战斗单位
    /// </summary>
    public DuelSide Side;

    /// <summary>
    /// 移动距离
    /// </summary>
    public float MoveOffset;

    /// <summary>
    /// 必杀效果
    /// </summary>
    public GameObject CriticalEffect;

    /// <summary>
    /// World units per second, used for forward, back and flee walks.
    /// </summary>
    private float _moveSpeed = 50f;
    private Vector3 _orginalPosition;
    private Vector3 _destination;
    private Vector3 _fleePosition;

    private bool _acting;
    private DuelGeneralController.DuelAction _action;
    private Animator _animator;
    private DuelCommand _command;

    #endregion

    #region 私有变量

    //自己阵营UI控制器
    private DuelGeneralUIController _myGeneralUICtrl;
    //敌对阵营UI控制器
    private DuelGeneralUIController _opGeneralUICtrl;
    //敌对武将控制器
    private DuelGeneralController _opGeneralCtrl;

    //自己武将
    private DuelGeneral _myGeneral;
    //敌对武将
    private DuelGeneral _opGeneral;

    #endregion

    #region Unity 方法

    private void Start()
    {
        _animator = base.GetComponent<Animator>();

        _orginalPosition = this.transform.position;
        // At x = 0 with MoveOffset 3, the attack point is x = 3 and the flee point is x = −3. A
        // negative MoveOffset swaps the two directions.
        _destination = this.transform.position + Vector3.right * MoveOffset;
        _fleePosition = this.transform.position - Vector3.right * MoveOffset;
        _acting = false;
        _action = DuelAction.None;

        // Off until a Ctritical attack turns it on; _attack turns it off again when the hit lands.
        CriticalEffect.SetActive(false);

        var opSide = Duel.GetOpponentSide(this.Side);
        _myGeneral = Duel.Current.GetGeneralBySide(this.Side);
        _opGeneral = Duel.Current.GetGeneralBySide(opSide);
        _opGeneralCtrl = DuelScene.GetGeneralControllerBySide(opSide);
        _opGeneralUICtrl = DuelScene.GetGeneralUIControllerBySide(opSide);
        _myGeneralUICtrl = DuelScene.GetGeneralUIControllerBySide(this.Side);
    }

    private void Update()
    {
        if (!_acting)
            return;

        switch (_action)
        {
            case DuelAction.Forward:
                _animator.SetFloat("moveSpeed", 0.3f);
                transform.position = Vector3.MoveTowards(transform.position, _destination, _moveSpeed * Time.deltaTime);

                // On arrival the state switches to Attack, and the swing starts on the next frame.
                if (Vector3.Distance(transform.position, _destination) < 0.001f)
                {
                    _action = DuelAction.Attack;
                }

                break;

            case DuelAction.Attack:
                ObneLix.PlaySound(this.gameObject, "Sound/Soar");

                string motion = "attack01";
                // hitDelay is the delay before the hit lands and backDelay the delay before
                // walking back. The hit always comes first: 1.3 < 2 and 1.5 < 2.5.
                float backDelay = 2;
                float hitDelay = 1.3f;

                // Heavy and Ctritical swing with longer timings than a normal attack.
                if (_command == DuelCommand.Heavy) 
                {
                    motion = "attack03";
                    backDelay = 2.5f;
                    hitDelay = 1.5f;
                }
                if (_command == DuelCommand.Ctritical) 
                {
                    motion = "attack02";
                    backDelay = 2.5f;
                    hitDelay = 1.5f;
                    CriticalEffect.SetActive(true);
                }

                _animator.SetFloat("moveSpeed", 0f);
                _animator.SetTrigger(motion);
                // The Attack case runs for a single frame. Resetting to None stops the sound and
                // triggers from repeating while the two Invokes are pending. _acting stays true,
                // so the later switch to Back is picked up.
                _action = DuelAction.None;
                
                // For a normal attack, the hit resolves at 1.3 s and the walk back starts at 2 s.
                Invoke("_attack", hitDelay);
                Invoke("_endAttack", backDelay);

                break;
            case DuelAction.Back:
                _animator.SetFloat("moveSpeed", 0.3f);
                transform.position = Vector3.MoveTowards(transform.position, _orginalPosition, _moveSpeed * Time.deltaTime);

                // Arriving home within 0.01 units ends the turn through _end.
                if (Vector3.Distance(transform.position, _orginalPosition) < 0.01f)
                {
                    _end();
                }

                break;
            case DuelAction.Flee:
                _animator.SetFloat("moveSpeed", 0.3f);
                transform.position = Vector3.MoveTowards(transform.position, _fleePosition, _moveSpeed * Time.deltaTime);

                if (Vector3.Distance(transform.position, _fleePosition) < 0.01f)
                {
                    _fleed();
                }

                break;
        }
    }
    #endregion

    /// <summary>
    /// 执行指令
    /// </summary>
    /// <param name="command"></param>
    public void PerformCommand(int command)
    {
        // Hiding the command panel keeps the player from issuing another command mid-action.
        DuelScene.UI_Skills.gameObject.SetActive(false);

        // DuelScene passes the AI's command cast to int.
        _command = (DuelCommand)command;
        // The opponent's sex description is used as the form of address at the start of the Induce
        // and Surround lines.
        var description = _opGeneral.General.Data.Sex.GetDescription();

        // Each line passes _startCommand as the callback run when the speech ends; a value outside
        // these six cases speaks nothing and starts nothing.
        switch (_command)
        {
            case DuelCommand.Attack:
                _myGeneralUICtrl.Talk("今日就让你见识一下我{MYNAME}之武艺,吃我一击!", _startCommand);
                break;
            case DuelCommand.Heavy:
                _myGeneralUICtrl.Talk("今日不施展下我之绝招,不知道我{MYNAME}的厉害!", _startCommand);
                break;
            case DuelCommand.Ctritical:
                _myGeneralUICtrl.Talk("今日你我势不两立,吃我{MYNAME}的最后一招!", _startCommand);
                break;
            case DuelCommand.Induce:
                _myGeneralUICtrl.Talk(description + "稍安勿躁,听我{MYNAME}一言......", _startCommand);
                break;
            case DuelCommand.Flee:
                _myGeneralUICtrl.Talk("{OPNAME}果然名不虚传,我今日非你敌手,后会有期!", _startCommand);
                break;
            case DuelCommand.Surround:
                _myGeneralUICtrl.Talk(description + "且慢动手，{MYNAME}有要事相商......!", _startCommand);
                break;
        }
    }

    #region 单挑开始

    /// <summary>
    /// 开始指令
    /// </summary>
    private void _startCommand()
    {
        // Induce speaks a second line before _induce resolves the attempt.
        if (_command == DuelCommand.Induce)
            _myGeneralUICtrl.Talk(_opGeneral.General.Data.Sex.GetDescription() + "乃当世豪杰,何不与我{MYNAME}共保明主!", _induce);
        else if (_command == DuelCommand.Flee)
        {
            // For an AI-controlled general the human decides: yes lets it go without a roll, no
            // makes it roll through TryFlee. A non-AI general always rolls.
            if (_myGeneral.General.IsAI)
            {
                UIHelper.ShowConfirmBox("你是否放任该武将逃走?", Flee, TryFlee);
            }
            else
                TryFlee();
        }
        else if (_command == DuelCommand.Surround)
        {
            if (_myGeneral.General.IsAI)
            {
                // For an AI-controlled general, accepting captures it and refusing boosts its hit
                // rates. A non-AI general surrenders directly.
                UIHelper.ShowConfirmBox("你是否接受该武将的投降?", Surround, RefuseSurround);
            }
            else
                Surround();
        }
        else
            Forward();
    }

    /// <summary>
    /// 尝试逃跑
    /// </summary>
    private void TryFlee()
    {
        CoreMethod.Duel_Flee(_myGeneral, _opGeneral);
        // The outcome is read from _myGeneral.Status after Duel_Flee. On failure the opponent
        // taunts and the turn passes.
        if (_myGeneral.Status == FightUnitStatus.Flee)
            Flee();
        else
            _opGeneralUICtrl.Talk("有我{MYNAME}在此,岂容你说走就走!", _nextTurn);
    }

    /// <summary>
    /// 开始前进攻击
    /// </summary>
    private void Forward()
    {
        _action = DuelAction.Forward;
        _acting = true;
        // run only plays the horse sound; Update does the actual movement.
        run();
    }

    /// <summary>
    /// 武将攻击
    /// </summary>
    private void _attack()
    {
        CriticalEffect.SetActive(false);

        int damage, back;
        // A true result means a hit for damage, and false means the opponent blocks. ShowHurt runs
        // either way so the bar reflects stamina. A non-zero back is counter-damage dealt to this
        // general.
        var result = CoreMethod.Duel_GetDamage(_myGeneral, _opGeneral, _command, out damage, out back);

        Debug.LogFormat("{0} 向 {1} 发起 {2} 攻击 , 造成伤害 {3} ,反伤 {4}",
            _myGeneral.General.Data.Name, _opGeneral.General.Data.Name, _command, damage, back);

        if (result)
        {
            ObneLix.PlaySound(this.gameObject, "Sound/Hit");
            _opGeneralCtrl.Hurt(damage);
            _opGeneralUICtrl.ShowHurt();
        }
        else
        {
            _opGeneralCtrl.Block();
            _opGeneralUICtrl.ShowHurt();
        }

        if (back != 0)
        {
            this.Hurt(back);
            _myGeneralUICtrl.ShowHurt();
        }
    }

    /// <summary>
    /// 结束攻击
    /// </summary>
    private void _endAttack()
    {
        // Turns to face home before Update walks the general back.
        this.transform.LookAt(_orginalPosition);
        _action = DuelAction.Back;
    }

    /// <summary>
    /// 结束攻击并返回
    /// </summary>
    private void _return()
    {
        // Same as _endAttack, plus the horse sound.
        this.transform.LookAt(_orginalPosition);
        _action = DuelAction.Back;

        run();
    }

    /// <summary>
    /// 单挑结束
    /// </summary>
    private void _end()
    {
        _action = DuelAction.None;
        _animator.SetFloat("moveSpeed", 0f);
        // Facing the destination again leaves the general facing the opponent between turns.
        this.transform.LookAt(_destination);
        _acting = false;

        // The 1.5 s pause lets the animation settle before the next side acts.
        this.Invoke("_nextTurn", 1.5f);
    }

    /// <summary>
    /// 招降对方
    /// </summary>
    private void _induce()
    {
        float rate;
        var status = CoreMethod.Duel_Induce(_myGeneral, _opGeneral, out rate);

        // Duel_Induce returns the opponent's resulting status, and Active means the attempt
        // failed.
        if (status != FightUnitStatus.Active)
        {
            _opGeneral.Status = status;
            // A fleeing opponent walks off through its own controller, whose _fleed advances the
            // turn. Any other new status advances it here at once.
            if (status == FightUnitStatus.Flee)
            {
                _opGeneralCtrl.Flee();
            }
            else
                _nextTurn();
        }
        else
        {
            _opGeneralUICtrl.Talk("区区妄言,就想说我{MYNAME},实乃痴心妄想!", _nextTurn);
        }
    }

    /// <summary>
    /// 武将投降
    /// </summary>
    private void Surround()
    {
        // After the turn advances, DuelScene ends the duel if Duel.Current reports IsOver.
        _myGeneral.Status = FightUnitStatus.Capture;
        _nextTurn();
    }

    /// <summary>
    /// 拒绝投降
    /// </summary>
    private void RefuseSurround()
    {
        // A refused surrender adds 20 to this general's hit rate for every entry in
        // CommandDamageRate.
        foreach (var rate in _myGeneral.CommandDamageRate.Values)
        {
            rate.AttackHitRate += 20;
        }

        _opGeneralUICtrl.Talk("呸! 我堂堂上国岂能接纳你这种无能鼠辈!", _nextTurn);
    }

    /// <summary>
    /// 逃跑
    /// </summary>
    public void Flee()
    {
        // The status is set before the walk-off, so it already holds while the general is still on
        // screen.
        _myGeneral.Status = FightUnitStatus.Flee;

        this.transform.LookAt(_fleePosition);
        _action = DuelAction.Flee;
        _acting = true;

        run();
    }

    /// <summary>
    /// 逃跑完毕
    /// </summary>
    private void _fleed()
    {
        _action = DuelAction.None;
        _animator.SetFloat("moveSpeed", 0f);
        _acting = false;

        // Both flee paths end here after the walk to the flee point.
        this._nextTurn();
    }

    /// <summary>
    /// 下一回合
    /// </summary>
    private void _nextTurn()
    {
        DuelScene.NextTurn();
    }

    #endregion

    #region 动画

    /// <summary>
    /// 跑
    /// </summary>
    private void run()
    {
        ObneLix.PlaySound(this.gameObject, "Sound/Horse");
    }

    /// <summary>
    /// 受伤
    /// </summary>
    public void Hurt(int damage)
    {
        // Zero damage, as from a block, skips the hurt animation, but MakeDamage is still called.
        if (damage > 0)
        {
            _animator.SetTrigger("hurt");
        }

        _myGeneral.MakeDamage(damage);
    }

    /// <summary>
    /// 格挡
    /// </summary>
    public void Block()
    {
        ObneLix.PlaySound(this.gameObject, "Sound/Block"); 
        _animator.SetTrigger("block");
    }

    /// <summary>
    /// 死亡
    /// </summary>
    public void Die()
    {
        _animator.SetTrigger("die");
    }
    #endregion

    /// <summary>
    /// 攻击状态
    /// </summary>
    private enum DuelAction
    {
        /// <summary>
        /// None is the idle state in which Update moves nothing.
        /// </summary>
        None, Forward, Attack, Back, Flee
    }
}
