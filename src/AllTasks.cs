/*
 * Builds a popup that lists every task of the current play. Awake finds the list's content holder,
 * keeps its first child as a hidden row template and makes Confirm destroy the whole panel. Show
 * slides the panel in, clones the template once per task and stacks the clones downward. It then
 * sets the content height to fit all rows.
 */
using Game;
using Game.Data;
using UnityEngine;
using UnityEngine.UI;

public class AllTasks : MonoBehaviour
{
    private Button _confirm;
    private Transform _content;
    private Transform _tempalte;

    private void Awake()
    {
        _content = this.transform.Find("ListView/Viewport/Content");
        // The first child of Content must already exist as the row layout, or GetChild(0) throws.
        _tempalte = _content.GetChild(0);

        _confirm = this.transform.Find("Confirm").GetComponent<Button>();

        _confirm.onClick.AddListener(() =>
        {
            GameObject.DestroyObject(this.gameObject);
        });

        // The template stays hidden; each clone is switched on separately once its fields are
        // filled.
        _tempalte.gameObject.SetActive(false);
    }

    public void Show()
    {
        UIHelper.MoveIn(this.gameObject, Vector2.zero, Vector2.down);

        Vector3 templatePos = _tempalte.localPosition;
        Vector2 templateSize = _tempalte.GetComponent<RectTransform>().sizeDelta;

        GameTask[] tasks = GameData.CurrentPlay.Tasks.ToArray();
        for (int i = 0; i < tasks.Length; i++)
        {
            GameTask task = tasks[i];
            Transform taskItem = Transform.Instantiate(_tempalte, _content);
            // Rows are spaced by the template height plus 3; with a height of 100, row 2 sits 206
            // below the template.
            taskItem.localPosition = new Vector2(templatePos.x, templatePos.y - (templateSize.y + 3) * i);
            taskItem.transform.Find("Image").GetComponent<Image>().sprite = ResourceHelper.GetTaskImage(task.Type);
            taskItem.transform.Find("Name/Text").GetComponent<Text>().text = UIHelper.FormatTextToRich(task.Name);
            // A RelatedCityId of 0 shows fixed text instead of a city lookup.
            taskItem.transform.Find("City/Text").GetComponent<Text>().text = task.RelatedCityId == 0 ? "任意" : GameData.GetCityById(task.RelatedCityId).Name;
            taskItem.transform.Find("Time/Text").GetComponent<Text>().text = task.EndTime == Game.Data.YearMonth.INFINITE ? "无限期" : task.EndTime.ToString();
            taskItem.transform.Find("Comments").GetComponent<Text>().text = UIHelper.FormatTextToRich(task.StartComment);
            taskItem.gameObject.SetActive(true);
        }

        Vector2 size = _content.GetComponent<RectTransform>().sizeDelta;
        // Four tasks with 100-high rows give a content height of 412, so the scroll area covers
        // every clone.
        size.y = tasks.Length * (templateSize.y + 3);
        _content.GetComponent<RectTransform>().sizeDelta = size;
    }
}
