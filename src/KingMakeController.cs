/*
 * Drives the custom-king creation panel, which reads and writes the shared
 * CustomKingdomLogic.CustomInfo. OnEnable creates fresh custom info, syncs the sex toggles and
 * name field, builds the avatar grid, and rolls random properties. The toggle, avatar and name
 * handlers write straight into CustomInfo. LateUpdate mirrors the chosen avatar every frame and
 * enables Confirm only for a non-empty name that passes UIHelper.IsChinaString. Confirm hides the
 * panel and asks the sibling Select screen to redraw the custom kingdom.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Data;
using Game.Logic;

public class KingMakeController : MonoBehaviour
{
	/// <summary>
	/// Avatar grid layout: five faces per row, each cell 64 wide and 70 high.
	/// </summary>
	const int FACE_ROW_NUM = 5;
	const int FACE_WIDTH = 64;
	const int FACE_HEIGHT = 70;

	Transform _close;
	Transform _faceList;
	Transform _avatar;
	Transform _man;
	Transform _woman;
	Transform _stamina; 
	Transform _intelligence;
	Transform _force;
	Transform _morality;
	Transform _weaponType ;
	Transform _armyType;
	Transform _refresh;
	Transform _name;
	Transform _confirm;
	Transform _generals;
	Transform _city;

	private void Awake()
	{
		_close = transform.Find("Close");
		_faceList = transform.Find("FaceList");
		_avatar = transform.Find("Avatar");
		_man = transform.Find("Sex/Man");
		_woman = transform.Find("Sex/Woman");
		_stamina = transform.Find("Stamina");
		_intelligence = transform.Find("Intelligence");
		_force = transform.Find("Force");
		_morality = transform.Find("Morality");
		_weaponType = transform.Find("WeaponType");
		_armyType = transform.Find("ArmyType");
		_generals = transform.Find("Generals");
		_city = transform.Find("City");
		_refresh = transform.Find("Refresh");
		_name = transform.Find("Name/Input");
		_confirm = transform.Find("Confirm");

		// Close only hides the panel; CustomInfo keeps its current values.
		_close.GetComponent<Button>().onClick.AddListener(() =>
		{
			gameObject.SetActive(false);
		});

		_refresh.GetComponent<Button>().onClick.AddListener(RereshProperties);
		_confirm.GetComponent<Button>().onClick.AddListener(Confirm);
		_man.GetComponent<Toggle>().onValueChanged.AddListener(ChangeSexToMan);
		_woman.GetComponent<Toggle>().onValueChanged.AddListener(ChangeSexToWoman);
		_name.GetComponent<InputField>().onValueChanged.AddListener(ChangeName);
		// Listeners are attached once here, and the panel then hides itself; it is opened later by
		// Select's CustomKing button.
		gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		// Confirm stays disabled until LateUpdate has checked the name.
		transform.localPosition = Vector2.zero;
		_confirm.GetComponent<Button>().interactable = false;
		CustomKingdomLogic.CreateCustomInfo();
		// Setting isOn fires onValueChanged when the value changes. That can run a sex handler,
		// which reloads the grid and picks that sex's first avatar.
		_man.GetComponent<Toggle>().isOn = (CustomKingdomLogic.CustomInfo.Sex == GeneralSex.Man);
		_woman.GetComponent<Toggle>().isOn = (CustomKingdomLogic.CustomInfo.Sex == GeneralSex.Woman);
		_name.GetComponent<InputField>().text = CustomKingdomLogic.CustomInfo.Name;
		LoadAvatarForSex(CustomKingdomLogic.CustomInfo.Sex);
		RereshProperties();
	}

	void LateUpdate()
	{
		if (CustomKingdomLogic.CustomInfo != null)
		{
			_avatar.GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(CustomKingdomLogic.CustomInfo.AvatarId);
			_confirm.GetComponent<Button>().interactable = !string.IsNullOrEmpty(CustomKingdomLogic.CustomInfo.Name) && UIHelper.IsChinaString(CustomKingdomLogic.CustomInfo.Name);
		}
	}

	void LoadAvatarForSex(GeneralSex sex)
	{
		// The first child of Content is the template for every cell. Deactivating it keeps the
		// destroy loop from removing it, so that loop only clears clones from earlier calls.
		var content = _faceList.Find("Viewport/Content");
		var firstItem = content.GetChild(0);
		firstItem.gameObject.SetActive(false);
		foreach (var child in content)
		{
			if ((child as Transform).gameObject.activeSelf)
			{
				Destroy((child as Transform).gameObject);
			}
		}

		int idStart = sex == GeneralSex.Man ? GameParams.GENERAL_CUSTOM_AVATAR_MAN_MIN : GameParams.GENERAL_CUSTOM_AVATAR_WOMAN_MIN;
		int idEnd = sex == GeneralSex.Man ? GameParams.GENERAL_CUSTOM_AVATAR_MAN_MAX : GameParams.GENERAL_CUSTOM_AVATAR_WOMAN_MAX;

		var pos = firstItem.localPosition;
		int j = 0;
		// The avatar id range is inclusive at both ends.
		for (int i = idStart; i <= idEnd; i++)
		{
			var item = Instantiate(firstItem);
			item.gameObject.SetActive(true);
			item.SetParent(content, false);
			// Cell j goes to column j % 5 and row j / 5. For example, j = 7 is placed 128 to the
			// right and 70 below the template.
			item.localPosition = new Vector2(pos.x + j % FACE_ROW_NUM * FACE_WIDTH, pos.y - (j / FACE_ROW_NUM)*FACE_HEIGHT);
			item.GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(i);
			// Copied into a local so each click handler keeps its own id instead of the loop
			// variable's final value.
			var currentAvatarId = i;
			item.GetComponent<Button>().onClick.AddListener(() =>
			{
				SelectAvatar(currentAvatarId);
			});
			j++;
		}

		var contentSize = content.GetComponent<RectTransform>().sizeDelta;
		// Integer division gives full rows only, plus 35 of padding. For 12 avatars, 2 × 70 + 35
		// gives 175.
		contentSize.y = (j / FACE_ROW_NUM)*FACE_HEIGHT + 35;
		content.GetComponent<RectTransform>().sizeDelta = contentSize;
	}

	void ChangeSexToMan(bool isOn)
	{
		// The handler ignores calls with false, so only the toggle being turned on changes the
		// sex.
		if (isOn)
		{
			CustomKingdomLogic.CustomInfo.Sex = GeneralSex.Man;
			LoadAvatarForSex(GeneralSex.Man);
			// Switching sex always resets the choice to that sex's first avatar id.
			SelectAvatar(GameParams.GENERAL_CUSTOM_AVATAR_MAN_MIN);
		}
	}

	void ChangeSexToWoman(bool isOn)
	{
		if (isOn)
		{
			CustomKingdomLogic.CustomInfo.Sex = GeneralSex.Woman;
			LoadAvatarForSex(GeneralSex.Woman);
			SelectAvatar(GameParams.GENERAL_CUSTOM_AVATAR_WOMAN_MIN);
		}
	}

	void SelectAvatar(int avatarId)
	{
		CustomKingdomLogic.CustomInfo.AvatarId = avatarId;
	}

	void ChangeName(string name)
	{
		// The name is stored trimmed, so the Confirm check in LateUpdate sees the trimmed value.
		CustomKingdomLogic.CustomInfo.Name = name.Trim();
	}

	void RereshProperties()
	{
		// Shuffle re-rolls CustomInfo before the labels are redrawn.
		CustomKingdomLogic.Shuffle();
		DisplayProperties();
	}

	void DisplayProperties()
	{
		_stamina.Find("Amount").GetComponent<Text>().text = UIHelper.FormatProperty(CustomKingdomLogic.CustomInfo.Stamina);
		_intelligence.Find("Amount").GetComponent<Text>().text = UIHelper.FormatProperty(CustomKingdomLogic.CustomInfo.Intelligence);
		_force.Find("Amount").GetComponent<Text>().text = UIHelper.FormatProperty(CustomKingdomLogic.CustomInfo.Force);
		_morality.Find("Amount").GetComponent<Text>().text = UIHelper.FormatProperty(CustomKingdomLogic.CustomInfo.Morality);
		// Weapon and army types show only the first character of their description.
		_weaponType.Find("Amount").GetComponent<Text>().text = CustomKingdomLogic.CustomInfo.WeaponType.GetDescription().Substring(0, 1);
		_armyType.Find("Amount").GetComponent<Text>().text = CustomKingdomLogic.CustomInfo.ArmyType.GetDescription().Substring(0, 1); 
		// Exactly two assistant general slots are filled, from the first two children of Generals.
		for (int i = 0; i < 2; i++)
		{
			_generals.GetChild(i).Find("Name").GetComponent<Text>().text = CustomKingdomLogic.AssitantGenerals[i].Name;
		}

		_city.Find("Name").GetComponent<Text>().text = CustomKingdomLogic.MainCity.Name;
	}

	void Confirm()
	{
		gameObject.SetActive(false);
		// The Select screen is found among the parent's children and redraws its panel from the
		// updated custom info.
		transform.parent.GetComponentInChildren<Select>().RefreshKingdom();
	}
}
