/*
 * Animates a UI graphic each frame while Show is set. Type picks whether alpha or RGB moves
 * between the color captured in Awake and TargetColor. Loop makes each finished phase switch to
 * its opposite instead of stopping at None. A positive LoopTime caps the run, after which the
 * original color returns and Show turns off. ShowEffect restarts the timer but keeps the current
 * Type.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MaskableGraphic))]
public class UIGraphicEffect : MonoBehaviour
{
    private MaskableGraphic _graphic;
    public bool Show;
    public bool Loop;
    public float EffectSpeed = 1.0f;
    public Color TargetColor;
    public float LoopTime;
    public UIEffectType Type;
    /// <summary>
    /// Captured once in Awake, so the graphic's color at that moment becomes the base that every
    /// fade returns to.
    /// </summary>
    private Color _originalColor;
    private float _loopTimer;
     

    void Awake ()
    {
        _graphic = GetComponent<MaskableGraphic> ();
        _originalColor = _graphic.color;
    }
    
    // Use this for initialization
    void OnEnable ()
    {
        _loopTimer = 0;
    }
    
    // Update is called once per frame
    void Update ()
    {
        if (!Show) {
            return;
        }
        
        if (Type == UIEffectType.FadeIn) {
            // EffectSpeed is in color units per second: at 1, alpha goes from 0 to 1 in about one
            // second; FadeIn moves back toward the original alpha while keeping the original RGB.
            float a = Mathf.MoveTowards (_graphic.color.a, _originalColor.a, EffectSpeed * Time.deltaTime);
            _graphic.color = new Color (_originalColor.r, _originalColor.g, _originalColor.b, a);
            
            if (a >= _originalColor.a) {
                Type = Loop ? UIEffectType.FadeOut : UIEffectType.None;
            }
        } else if (Type == UIEffectType.FadeOut) {
            // FadeOut heads for TargetColor's alpha only; TargetColor's RGB is not used in the
            // alpha modes.
            float a = Mathf.MoveTowards (_graphic.color.a, TargetColor.a, EffectSpeed * Time.deltaTime);
            _graphic.color = new Color (_originalColor.r, _originalColor.g, _originalColor.b, a);
            
            if (a <= TargetColor.a) {
                Type = Loop ? UIEffectType.FadeIn : UIEffectType.None;
            }
        } else if (Type == UIEffectType.FadeInColor) {
            float r = Mathf.MoveTowards (_graphic.color.r, TargetColor.r, EffectSpeed * Time.deltaTime);
            float g = Mathf.MoveTowards (_graphic.color.g, TargetColor.g, EffectSpeed * Time.deltaTime);
            float b = Mathf.MoveTowards (_graphic.color.b, TargetColor.b, EffectSpeed * Time.deltaTime);
            _graphic.color = new Color (r, g, b, _originalColor.a);
            
            // Exact equality of the RGB works because MoveTowards lands exactly on the target once
            // within one step; the alpha stays the original one, so it is not compared.
            if (r == TargetColor.r && g == TargetColor.g && b == TargetColor.b) {
                Type = Loop ? UIEffectType.FadeOutColor : UIEffectType.None;
            }
        } else if (Type == UIEffectType.FadeOutColor) {
            float r = Mathf.MoveTowards (_graphic.color.r, _originalColor.r, EffectSpeed * Time.deltaTime);
            float g = Mathf.MoveTowards (_graphic.color.g, _originalColor.g, EffectSpeed * Time.deltaTime);
            float b = Mathf.MoveTowards (_graphic.color.b, _originalColor.b, EffectSpeed * Time.deltaTime);
            _graphic.color = new Color (r, g, b, _originalColor.a);
            
            if (_graphic.color.Equals (_originalColor)) {
                Type = Loop ? UIEffectType.FadeInColor : UIEffectType.None;
            }
        }
        
        // The timer counts only while a phase is running, so a non-looping effect that has reached
        // None never times out; Type is not reset on timeout.
        if (Type != UIEffectType.None && LoopTime > 0) {
            _loopTimer += Time.deltaTime;
            if (_loopTimer > LoopTime) {
                _graphic.color = _originalColor;
                Show = false;
            }
        }
    }

    /// <summary>
    /// Type is left as it is, so after a non-looping effect ends at None, the caller must set Type
    /// again for anything to animate.
    /// </summary>
    public void ShowEffect()
    {
        Show = true;
        _loopTimer = 0;
    }
    
    public enum UIEffectType
    {
        None,
        FadeIn,
        FadeOut,
        FadeInColor,
        FadeOutColor
    }
}
