/*
 * Slides a GameObject's local position between Original and Destination: Show activates it and
 * moves it in, while Hide moves it back and deactivates it on arrival. Start places it at
 * Original.
 */
using UnityEngine;

public class WindowMove: MonoBehaviour
{
    public Vector2 Destination;
    public float MoveSpeed = 10;
    public Vector2 Original;

    private float _speedFactor = 40;
    private MoveMode _moveMode = MoveMode.None;
    
    // Use this for initialization
    void Start ()
    {
        this.transform.localPosition = Original;
    }
    
    // Update is called once per frame
    void Update ()
    {
        // Distance per frame is MoveSpeed×deltaTime×40; at MoveSpeed 10 and 60 frames per second,
        // that is about 6.7 units.
        var step = MoveSpeed * Time.deltaTime * _speedFactor;
        
        if (_moveMode == MoveMode.MoveIn) {
            // Within 0.1 of the goal the position snaps there; the targets are Vector2, so the
            // assigned local z becomes 0.
            if (Vector3.Distance(this.transform.localPosition, Destination) <= 0.1f) {
                this.transform.localPosition = Destination;
                _moveMode = MoveMode.None;
            } else {
                this.transform.localPosition = Vector2.MoveTowards(this.transform.localPosition, Destination, step);
            }
        }
        
        if (_moveMode == MoveMode.MoveOut) {
            if (Vector3.Distance(this.transform.localPosition, Original) <= 0.1f) {
                this.gameObject.SetActive(false);
                _moveMode = MoveMode.None;
            } else {
                 this.transform.localPosition = Vector2.MoveTowards(this.transform.localPosition, Original, step);
            }
        }
    }
    
    public void Show()
    {
        // Show does nothing on an already active object, and Hide does nothing on an inactive one.
        if (!this.gameObject.activeSelf) {
            this.gameObject.SetActive(true);
            this._moveMode = MoveMode.MoveIn;
        }
    }
    
    public void Hide()
    {
        if (this.gameObject.activeSelf) {
            this._moveMode = MoveMode.MoveOut;
        }
    }
    
    private enum MoveMode
    {
        None,
        MoveIn,
        MoveOut
    }
}
