/*
 * Drives the row of order buttons for a city as a menu with nested submenus. Show clears the
 * history and lays out the top orders. A click parses the order Id from the button's name and
 * either opens that order's sub-orders for the city or hands the order to
 * DominationController.StartOrder. Each layout is pushed on _orderStack, which BackOrder pops to
 * return to the previous level.
 */
using System.Collections;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OrderController : MonoBehaviour
{
    private City _city;

    /// <summary>
    /// Holds each GameOrder array that has been shown, with the one on screen on top.
    /// </summary>
    private Stack _orderStack;

    public Vector2 ShowPosition = new Vector2(0, -142);

    /// <summary>
    /// Button names are this prefix plus the order Id, which is the only link from a clicked button
    /// back to its order.
    /// </summary>
    private const string ORDER_PREFIX = "order";

    private GameObject[] _orderButtons;

    private void Awake()
    {
        _orderStack = new Stack();
    }

    public void EnterOrder()
    {
        // The clicked button is read from the event system, so this works only as a click handler;
        // a button named order12 yields Id 12.
        GameObject currentButton = EventSystem.current.currentSelectedGameObject;
        short orderId = short.Parse(currentButton.name.Substring(ORDER_PREFIX.Length));
        GameOrder order = Game.GameData.GetOrderById(orderId);
        GameOrder[] subOrders = CityLogic.GetSubOrdersByCity(_city, order);
        if (subOrders.Length > 0)
        {
            _updateButtons(subOrders);
        }
        else
        {
            GetComponentInParent<DominationController>().StartOrder(order);
        }
    }

    //如果没有上级菜单要关闭，返回true
    public bool BackOrder()
    {
        if (!gameObject.activeSelf)
        {
            return true;
        }
        // The top entry is the menu on screen, so it is dropped first. The entry under it is then
        // popped and pushed again by _updateButtons. With only the top menu stored, nothing
        // remains after the first pop, and true is returned so the caller can close things further
        // up.
        if (_orderStack.Count > 0)
        {
            _orderStack.Pop();
        }
        if (_orderStack.Count > 0)
        {
            _updateButtons((GameOrder[])_orderStack.Pop());
            return false;
        }
        return true;
    }

    private void _updateButtons(GameOrder[] orders)
    {
        // Old buttons are destroyed before the new row is built; the null check covers the first
        // call.
        for (int i = 0; _orderButtons != null && i < _orderButtons.Length; i++)
        {
            DestroyObject(_orderButtons[i]);
        }
        _orderButtons = new GameObject[orders.Length];
        for (int i = 0; i < orders.Length; i++)
        {
            // Buttons start at x = -208 and step 103 apart, so the third order sits at -208 + 206
            // = -2.
            GameObject orderButton = ObneLix.Instantiate<GameObject>(
                "Main/btnOrder",
                transform,
                new Vector2(-208 + (103 * i), 0),
                true,
                true);
            orderButton.GetComponent<Image>().sprite = ResourceHelper.GetOrderImage(orders[i]);
            orderButton.name = ORDER_PREFIX + orders[i].Id;
            orderButton.GetComponent<Button>().onClick.AddListener(EnterOrder);
            _orderButtons[i] = orderButton;
        }
        // Slides the panel in only when it is hidden, so moving between submenus keeps it in
        // place.
        if (!gameObject.activeSelf)
        {
            UIHelper.MoveIn(gameObject, ShowPosition, Vector2.up);
        }
        _orderStack.Push(orders);
    }

    public void Show(City city)
    {
        _city = city;
        DisableButtons(true);
        _orderStack.Clear();
        _updateButtons(GameData.GetTopOrders());
    }

    public void Hide()
    {
        UIHelper.MoveOut(gameObject, Vector2.down, true);
    }

    /// <summary>
    /// Sets interactable on every current button: the default false disables them and true enables
    /// them.
    /// </summary>
    public void DisableButtons(bool enable = false)
    {
        for (int i = 0; _orderButtons != null && i < _orderButtons.Length; i++)
        {
            _orderButtons[i].GetComponent<Button>().interactable = enable;
        }
    }
}
