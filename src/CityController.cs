/*
 * Draws one city marker on the campaign map and keeps it in step with the owning kingdom and the
 * current play. Every frame it animates the owner's flag, but only for the kingdom whose turn it
 * is. Every 0.5 seconds it refreshes the owner mask, the title initial, and the selection and
 * target highlights. Every 1.5 seconds it refreshes the waiting-general icon, the title colour and
 * the population-based scale. City must be assigned before the first Update, because Update reads
 * it with no null check.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using Game.Logic;
using Game;
using Game.Data;

public class CityController : MonoBehaviour
{

	public City City { get; set; }

	public bool IsSelectable { get; set; }

	public bool IsTarget { get; set; }

	Image _imgCity;
	Image _imgFlag;
	Image _imgMask;
	Image _general;
	Image _imgSelected;
	Text _titleText;
	Text _score;
	Text _id;
	Transform _glow;
	Transform _title;

	/// <summary>
	/// Static, so the flag sheet is loaded once and shared by every city marker.
	/// </summary>
	static Sprite[] _flags;
	float _flagAnimation;

	const int _flagAnimationNum = 4;
	int _flagKingdomNum;
	float _flagAnimationSpeed = 6f;
	float _checkTimer;
	const float CHECK_TIME = 1.5f;
	float _updateTimer;
	const float UPDATE_TIME = 0.5f;
	GamePlay _gamePlay;

	public void Awake()
	{
		// Only the first instance to wake loads the sprites; later instances reuse the static
		// array.
		if (_flags == null)
		{
			_flags = ObneLix.LoadAll<Sprite>("Scenario/KingdomFlags", false);
		}
		IsSelectable = false;
		
		_imgCity = transform.Find("imgCity").GetComponent<Image>();
		_imgFlag = transform.Find("imgFlag").GetComponent<Image>();
		_imgMask = transform.Find("imgCity/imgMask").GetComponent<Image>();
		_imgSelected = transform.Find("imgCity/imgSelected").GetComponent<Image>();
		
		// Starts an iTween scale animation on the selection marker toward 1.2 times its current
		// scale.
		iTweenHelper.ScaleTo(_imgSelected.gameObject, _imgSelected.transform.localScale * 1.2f, 0.5f, 0, true, iTween.EaseType.easeOutCubic);
		
		_glow = transform.Find("Glow");
		_title = transform.Find("Title");
		_titleText = _title.Find("Text").GetComponent<Text>();
		_score = transform.Find("txtScore").GetComponent<Text>();
		_id = transform.Find("Id").GetComponent<Text>();
		_general = transform.Find("General").GetComponent<Image>();

		// The sheet holds _flagAnimationNum frame blocks one after another. With 40 sprites, each
		// block has 10 kingdoms.
		_flagKingdomNum = _flags.Length / _flagAnimationNum;

		// Both timers start at their limit, so the first Update with a nonzero deltaTime passes
		// both thresholds and fills the UI at once.
		_checkTimer = CHECK_TIME;
		_updateTimer = UPDATE_TIME;
		_gamePlay = GameData.CurrentPlay;
	}

	void Update()
	{
		Kingdom kingdom = City.GetKingdom();
		if (kingdom != null)
		{
			bool isCurrentKingdom = (_gamePlay.CurrentKingdom == kingdom);

			_flagAnimation += _flagAnimationSpeed * Time.deltaTime;
			if (_flagAnimation > _flagAnimationNum)
			{
				_flagAnimation = 0;
			}

			// The modulo keeps the frame in 0..3 even when _flagAnimation equals exactly 4,
			// because the reset only fires above 4.
			int flagIndex = (int)_flagAnimation % _flagAnimationNum;

			_imgFlag.enabled = true;
			// Sprite index is kingdom slot plus frame times block size. With 10 kingdoms per
			// frame, FlagIndex 3 at frame 2 gives sprite 23. Kingdoms whose turn it is not show
			// frame 0 and do not animate.
			_imgFlag.sprite = isCurrentKingdom ? _flags[kingdom.FlagIndex + flagIndex * _flagKingdomNum] : _flags[kingdom.FlagIndex];
		}

		_updateTimer += Time.deltaTime;
		if (_updateTimer > UPDATE_TIME)
		{
			if (kingdom != null)
			{
				bool isPlayerKingdom = (_gamePlay.PlayerKingdom == kingdom);
				_imgMask.gameObject.SetActive(isPlayerKingdom);
				_title.gameObject.SetActive(true);
				// Shows only the first character of the king's name.
				_titleText.text = kingdom.GetKing().Name.Substring(0, 1);
			}
			else
			{
				_imgFlag.enabled = false;
				_imgMask.gameObject.SetActive(false);
				_title.gameObject.SetActive(false);
			}

			// IsSelectable and IsTarget are set from outside; they only show on screen at this
			// half-second refresh.
			_imgSelected.gameObject.SetActive(IsSelectable);
			_glow.gameObject.SetActive(IsTarget);
			_updateTimer = 0;
		}
		
		_checkTimer += Time.deltaTime;
		if (_checkTimer > CHECK_TIME)
		{
			// The icon shows when any active general in this city is dismissed, or is started with
			// the Any start method.
			bool isWaitingGeneral = GameData.GetActiveGenerals().Any(g =>
				g.CityId == City.Id
				&& (
			     (g.Status == GeneralStatus.Dismissed)
				|| (g.Status == GeneralStatus.Started && g.StartMothod == GeneralStartMethod.Any)));
			_general.gameObject.SetActive(isWaitingGeneral);

			_titleText.color = KingdomLogic.IsTarget(kingdom) ? Color.red : Color.white;

			_imgCity.transform.localScale = Vector3.one * GetCitySizeByPopulation();
			
			_checkTimer = 0;
		}
	}

	void LateUpdate()
	{
		_score.gameObject.SetActive(GameInstance.DebugMode);
		_id.gameObject.SetActive(GameInstance.DebugMode);
		if (GameInstance.DebugMode)
		{
			transform.Find("txtScore").GetComponent<Text>().text = string.Format("<color=red>{0}</color>/<color=orange>{1}</color>:<color=lime>{2}</color>", City.ForceScore, City.Gold, City.Food);
			_id.text = City.Id.ToString();
		}
	}

	static float[] _citySizes = new[] { 0.9f, 0.95f, 1f, 1.05f, 1.1f, 1.15f, 1.2f, 1.3f };

	/// <summary>
	/// Interpolates between entries of _citySizes, one entry per 20000 population. For 50000: level
	/// 2 gives 1.0, the remainder 10000 adds 0.05 × 0.5, so the result is 1.025. From 140000
	/// upward, level 7 gives a flat 1.3.
	/// </summary>
	float GetCitySizeByPopulation()
	{
		int populationEachLevel = 20000;
		int level = GameMath.Clamp(City.Population / populationEachLevel, 0, _citySizes.Length - 1);
		return _citySizes[level] + (level < _citySizes.Length - 1 ? (_citySizes[level + 1] - _citySizes[level])* (City.Population % populationEachLevel) / populationEachLevel : 0);
	}
}
