/*
 * Shows a nine-slot save screen used for saving, loading or a report-style save. Show builds one
 * button per slot from the save files, marks the most recently written save as new, and wires
 * click and delete handlers. A slot click either hands the index to the callback given to Show,
 * asking first if a save exists, or loads that slot and fades to the main scene. Awake hides the
 * panel until Show runs, and Hide destroys the whole object.
 */
using Game;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 保存游戏或者读取游戏时候的存档界面
/// </summary>
public class SaveSelectController : MonoBehaviour
{
	/// <summary>
	/// 当save类型时候，保存游戏的回调函数
	/// </summary>
	System.Action<int> _handleSave;

	/// <summary>
	/// Set by Show. It decides which slots are clickable, whether the back and delete buttons
	/// appear, and which branch SelectSave takes.
	/// </summary>
	Usage _usage;

	const string SAVE_PREFIX = "save";

	public enum Usage
	{
		Save, Load, Report
	}

	public void Awake()
	{
		gameObject.SetActive(false);
	}

	void Start()
	{

	}

	void Update()
	{
		//如果要关闭UI
		if (Input.GetMouseButtonDown(1))
		{
			// Right click closes the screen only in Load or Report mode, so in Save mode it stays
			// open until a slot is saved.
			if (_usage == Usage.Load || _usage == Usage.Report)
			{
				Hide();
			}
		}
	}

	/// <summary>
	/// 显示页面
	/// </summary>
	/// <param name="usage"></param>
	public void Show(Usage usage, System.Action<int> click = null)
	{

		_usage = usage;
		_handleSave = click;

		gameObject.SetActive(true);
		transform.Find("btnBack").gameObject.SetActive(_usage == Usage.Load || _usage == Usage.Report);

		//起始位置
		Vector2 pos = new Vector2(0, 190);

		GameObject newestSave = null;
		System.DateTime newestSaveTime = System.DateTime.MinValue;

		//生成9个控制钮
		for (int i = 0; i < 9; i++)
		{
			// Copied per iteration so each click and delete lambda captures its own slot number.
			int index = i;

			bool exits = Game.GameData.SaveExits(index);
			FileInfo fileInfo = new FileInfo(Game.GameData.GetSaveIndexFilePath(index));

			//生成游戏按钮
			GameObject saveBtn = ObneLix.Instantiate<GameObject>("Title/btnSave", transform, new Vector3(pos.x, pos.y - 50 * index), true, true);
			saveBtn.name = SAVE_PREFIX + index;

            // In Save mode every slot is clickable, including empty ones. Otherwise only slots
            // with an existing save are clickable.
            saveBtn.GetComponent<Button>().interactable = (_usage == Usage.Save || exits);
            saveBtn.GetComponent<Button>().onClick.AddListener(() => { SelectSave(index); });

			//文本
			Text txt = saveBtn.GetComponentInChildren<Text>();
			if (exits)
			{
				//读取存档信息
				using (StreamReader file = fileInfo.OpenText())
				{
					txt.text = file.ReadToEnd();
				}

				//判断项目位置
				if (fileInfo.LastWriteTime > newestSaveTime)
				{
					// The comparison is strict, so when two saves have the same write time the
					// lower slot keeps the marker.
					newestSaveTime = fileInfo.LastWriteTime;
					newestSave = saveBtn;
				}
			}
			else
			{
				// Empty slots show a 1-based number, so index 0 reads "1. 无记录".
				txt.text = string.Format("{0}. {1}", index + 1, "无记录");
			}

			//最后一个UI特殊显示
			bool isAutoSaveSlot = (index == GameData.AUTO_SAVE_INDEX);
			if (isAutoSaveSlot)
			{
				saveBtn.GetComponent<Image>().color = ObneLix.HtmlColor("#DAB5B5D8");
				// Overrides the earlier interactable setting for the auto-save slot. It can never
				// be saved into, and it can be loaded only if a save exists.
				saveBtn.GetComponent<Button>().interactable = (_usage != Usage.Save && exits);
			}

			//如果存档，可以删除
			Button btnDelete = ObneLix.GetChildComponent<Button>(saveBtn.transform, "Delete");
			// Delete is offered only in Load mode, for existing saves that are not the auto-save
			// slot.
			btnDelete.gameObject.SetActive((_usage == SaveSelectController.Usage.Load && exits && !isAutoSaveSlot));
			btnDelete.onClick.AddListener(() => { DeleteSave(index, saveBtn); });

			//没有最新存档，就将隐藏new图片
			saveBtn.transform.Find("New").gameObject.SetActive(false);
		}

		//显示最新存档位置
		if (newestSave != null)
		{
            newestSave.transform.Find("New").gameObject.SetActive(true);
		}

    }

    /// <summary>
    /// 选择保存游戏，存档
    /// </summary>
    /// <param name="index"></param>
    void SelectSave(int index)
	{
		ObneLix.PlaySound(gameObject, "Sound/Enter");

		switch (_usage)
		{
			case SaveSelectController.Usage.Save:
			// Report shares the save path, so it also goes through _handleSave.
			case SaveSelectController.Usage.Report:
				
                //未解锁保存功能 #1027
                if (!AllProducts.Current.CheckFunction(ProductFunction.Save_Play))
                    break;

                //判断是否需要确认
                if (GameData.SaveExits(index))
				{
					// Save runs only if the player confirms the overwrite.
					UIHelper.ShowConfirmBox(string.Format("是否确认覆盖存档 #{0}?", (index + 1)), () => { Save(index); });
				}
				else
				{
					Save(index);
				}
				break;

			case SaveSelectController.Usage.Load:

				GameData.LoadGamePlay(index);
				
				// A failed load is detected by CurrentPlay being null after LoadGamePlay.
				if (GameData.CurrentPlay != null)
				{
					UIHelper.FadeOut("Main");
				}
				else
				{
					MessageBox.Current.Show("老存档不兼容或者尚未获取存档功能", 1.5f);
				}

				break;
		}
	}

	void Save(int index)
	{
        // Passes the slot index to the callback given to Show, then destroys the screen.
        _handleSave(index);
        Hide();
	}

	/// <summary>
	/// 删除存档
	/// </summary>
	void DeleteSave(int index, GameObject saveBtn)
	{
		UIHelper.ShowConfirmBoxInTop(string.Format("是否确认要删除#{0}存档", (index + 1)), () =>
		{
			GameData.DeleteSave(index);
			// Resets the button in place without rebuilding the list, leaving it disabled with no
			// new marker or delete button.
			saveBtn.GetComponentInChildren<Text>().text = "无记录";
			saveBtn.GetComponent<Button>().interactable = false;
			saveBtn.transform.Find("New").gameObject.SetActive(false);
			saveBtn.transform.Find("Delete").gameObject.SetActive(false);
		});
    }

	/// <summary>
	/// 隐藏
	/// </summary>
	public void Hide()
	{
		Destroy(gameObject);
	}
}
