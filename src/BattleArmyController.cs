/*
 * Draws one army marker on the battle field from its BattleArmy. Start caches the child widgets
 * and the general's fixed data, and every LateUpdate redraws side, position, troops, selection and
 * debuff state, or hides the object once the army is not Active. Army must be set before Start,
 * which reads it without a null check.
 */
using Game;
using Game.Data;
using Game.Logic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BattleArmyController : MonoBehaviour
{
    public BattleArmy Army { get; set; }
    private Image _image;
    private Image _typeImage;
    private Image _select;
    private Image _attack;
    private Image _strategy;
    private Image _skillRange;
    private Text _txtName;
    private Text _txtArmy;
    private Text _strategyTurn;
    private BattleSide _currentSide;
    private int _showSkillRange;
    private Vector2 _size;

    // Use this for initialization
    void Start()
    {
        _initInfo();
    }

    private void LateUpdate()
    {
        if (Army != null)
        {
            if (Army.Status == BattleArmyStatus.Active)
            {
                _refreshStatus();
                _refreshinfo();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void _initInfo()
    {
        _image = GetComponent<Image>();
        _typeImage = transform.Find("imgType").GetComponent<Image>();
        _txtName = transform.Find("txtName").GetComponent<Text>();
        _txtArmy = transform.Find("txtArmy").GetComponent<Text>();
        _select = transform.Find("imgSelect").GetComponent<Image>();
        _attack = transform.Find("Attack").GetComponent<Image>();
        _strategy = transform.Find("Strategy").GetComponent<Image>();
        _skillRange = transform.Find("SkillRange").GetComponent<Image>();
        _strategyTurn = transform.Find("Strategy/Turn").GetComponent<Text>();
        _size = GetComponent<RectTransform>().sizeDelta;
        // Starting at None makes the first refresh load the side sprite, unless the corps side is
        // itself None.
        _currentSide = BattleSide.None;
        _typeImage.sprite = ResourceHelper.GetBattleImage("armytype" + (int)Army.General.Data.ArmyType);
        // Names of two characters or fewer get the larger font.
        _txtName.fontSize = Army.General.Data.Name.Length <= 2 ? 15 : 13;
        _txtName.text = Army.General.Data.Name;
        var general = Army.General.Data;
        if (general.Status == GeneralStatus.Hidden)
        {
            _image.color = Color.yellow;
        }
        var skills = general.Skills
            .Where(s => SkillLogic.CanUseByGeneral(s, general)).ToArray();
        // Keeps the largest range among the skills this general can use, or 0 when none qualify,
        // because Max would throw on an empty array.
        _showSkillRange = skills.Length == 0 ? 0 : skills.Max(s => SkillLogic.GetRange(s));
    }

    private void _refreshinfo()
    {
        // The sprite is swapped only when the side changes, which avoids a resource lookup every
        // frame.
        if (_currentSide != Army.Corps.Side)
        {
            _image.sprite = ResourceHelper.GetBattleImage(Army.Corps.Side == BattleSide.Defence ? "defencearmy" : "attackarmy");
            _currentSide = Army.Corps.Side;
        }
        _txtName.color = Army.IsLeader ? new Color(0.92f, 0.73f, 0f) : Color.white;
        transform.localPosition = BattleFieldLogic.GetBattleFieldPosition(Army.Location);
        // Shows the general's troops divided by GENERAL_UNIT_AMOUNT rather than the raw count.
        _txtArmy.text = (Army.General.Army/GameParams.GENERAL_UNIT_AMOUNT).ToString();
        var showSkillRange = _showSkillRange > 0 && Army.Selected;
        _skillRange.gameObject.SetActive(showSkillRange);
        if (showSkillRange)
        {
            // The overlay spans the range on each side plus the army's own cell, so a range of 2
            // gives 5 times the marker size.
            _skillRange.GetComponent<RectTransform>().sizeDelta = _size * (_showSkillRange * 2 + 1);
        }
    }

    private void _refreshStatus()
    {
        _attack.gameObject.SetActive(!Army.CanAttack);
        _select.gameObject.SetActive(Army.Selected || Army.Marked);
        // When an army is both selected and marked, the marked check runs second, so red wins over
        // green.
        if (Army.Selected)
        {
            _select.color = Color.green;
        }
        if (Army.Marked)
        {
            _select.color = Color.red;
        }
        // Only a Debuff delayed strategy is shown, with its icon and remaining turns. The icon
        // hides when there is none.
        var strategy = Army.GetDelayStrategy(BattleDelayStrategyType.Debuff);
        _strategy.gameObject.SetActive(strategy != null);
        if (strategy != null)
        {
            _strategy.sprite = ResourceHelper.GetBattleStrategyImage(strategy.Strategy);
            _strategyTurn.text = strategy.Turn.ToString();
        }
    }
}
