/*
 * Wraps iTween calls as GameObject extension methods that build the iTween argument Hashtable from
 * typed parameters. Start, update and complete callbacks are not passed directly:
 * AttachiTween*Event stores them in three static dictionaries keyed by the object's instance ID.
 * The next wrapper call on that object copies any pending callbacks into its arguments and deletes
 * them, so a callback is attached before the tween call and used at most once. ClearAllEvents
 * drops one object's pending callbacks and Reset drops every object's. UI fades tween a temporary
 * black mask child rather than the object itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class iTweenHelper
{
    #region 静态类方法

    /// <summary>
    /// 查询是否有指定的动画动作
    /// </summary>
    public static bool HasiTween(this GameObject go, string actionName = null)
    {
        // A null or empty name counts every iTween on the object; otherwise only tweens matching
        // that name are counted.
        return string.IsNullOrEmpty(actionName) ? iTween.Count(go)>0 : iTween.Count(go, actionName)>0;
    }


    /// <summary>
    /// 关闭当前动画动作
    /// </summary>
    public static void StopiTween(this GameObject go, string actionName = null)
    {
        if (string.IsNullOrEmpty(actionName))
        {
            iTween.Stop(go);
        }
        else
        {
            iTween.Stop(go, actionName);
        }
    }


    /// <summary>
    /// 动画开始执行时间 
    /// 注意备份参数 
    /// </summary>
    public static void AttachiTweenStartEvent(this GameObject go, System.Action callback)
    {
        // Only one pending start callback is kept per object; a second call before any tween
        // replaces the first.
        var eve = new iTweenEvent() { EventAction = callback };
        _addEventCore(go, eve, _startEvents);
    }
    public static void AttachiTweenStartEvent(this GameObject go, System.Action<object> callback, object param)
    {
        // Later, a non-null Param is what selects this delegate form over EventAction when the
        // callback is copied into the tween arguments.
        var eve = new iTweenEvent() { EventActionWithParam = callback, Param = param };
        _addEventCore(go, eve, _startEvents);
    }
    /// <summary>
    /// 动画更新事件
    /// </summary>
    public static void AttachiTweenUpdateEvent(this GameObject go, System.Action callback)
    {
        var eve = new iTweenEvent() { EventAction = callback };
        _addEventCore(go, eve, _updateEvents);
    }
    public static void AttachiTweenUpdateEvent(this GameObject go, System.Action<object> callback, object param)
    {
        var eve = new iTweenEvent() { EventActionWithParam = callback, Param = param };
        _addEventCore(go, eve, _updateEvents);
    }
    /// <summary>
    /// 动画执行完成事件 [iTween的OnComplete会在回放时也执行.]
    /// </summary>
    public static void AttachiTweenCompleteEvent(this GameObject go, System.Action callback)
    {
        var eve = new iTweenEvent() { EventAction = callback };
        _addEventCore(go, eve, _completeEvents);
    }
    public static void AttachiTweenCompleteEvent(this GameObject go, System.Action<object> callback, object param)
    {
        var eve = new iTweenEvent() { EventActionWithParam = callback, Param = param };
        _addEventCore(go, eve, _completeEvents);
    }

    /// <summary>
    /// 清除所有事件
    /// </summary>
    public static void ClearAllEvents(this GameObject go)
    {
        // Removes only pending callbacks; ones already copied into a running tween still fire.
        int key = go.GetInstanceID();
        _startEvents.Remove(key);
        _updateEvents.Remove(key);
        _completeEvents.Remove(key);
    }
    /// <summary>
    /// 清除所有事件
    /// </summary>
    public static void Reset()
    {
        _startEvents.Clear();
        _updateEvents.Clear();
        _completeEvents.Clear();
    }

    /// <summary>
    /// Holds one pending callback in either its plain or parameter form, plus the parameter to
    /// pass.
    /// </summary>
    private class iTweenEvent
    {
        public System.Action EventAction;
        public System.Action<object> EventActionWithParam;
        public object Param;
    }
    /// <summary>
    /// Keyed by GetInstanceID, so entries last until a wrapper consumes them or they are cleared,
    /// even if the object is destroyed.
    /// </summary>
    private static Dictionary<int, iTweenEvent> _startEvents = new Dictionary<int, iTweenEvent>();
    private static Dictionary<int, iTweenEvent> _updateEvents = new Dictionary<int, iTweenEvent>();
    private static Dictionary<int, iTweenEvent> _completeEvents = new Dictionary<int, iTweenEvent>();

    private static void _addEventCore(GameObject go, iTweenEvent eve, Dictionary<int, iTweenEvent> dict)
    {
        // Overwrites rather than adds, keeping the one-callback-per-object-per-kind rule.
        int key = go.GetInstanceID();
        if (dict.ContainsKey(key))
            dict[key] = eve;
        else
            dict.Add(key, eve);
    }
    private static void _attachAllEvents(GameObject go, Hashtable args)
    {
        // Each helper handles one kind on its own, so any subset of the three pending callbacks
        // may be present.
        _attachStartEvent(go, args);
        _attachUpdateEvent(go, args);
        _attachCompleteEvent(go, args);
    }
    private static void _attachStartEvent(GameObject go, Hashtable args)
    {
        int key = go.GetInstanceID();
        if (_startEvents.ContainsKey(key))
        {
            var eve = _startEvents[key];
            // Hashtable.Add throws on an existing key, so both keys are removed first; a stored
            // callback therefore overrides one the caller put in args.
            args.Remove("onstart"); args.Remove("onstartparams");
            // A null Param means the plain overload was used, so no onstartparams is added.
            if (eve.Param == null)
                args.Add("onstart", eve.EventAction);
            else
            {
                args.Add("onstart", eve.EventActionWithParam);
                args.Add("onstartparams", eve.Param);
            }

            //信息使用后删除.
            _startEvents.Remove(key);
        }
    }
    private static void _attachUpdateEvent(GameObject go, Hashtable args)
    {
        int key = go.GetInstanceID();
        if (_updateEvents.ContainsKey(key))
        {
            var eve = _updateEvents[key];

            // Same override-then-add pattern as the start callback, but for onupdate and
            // onupdateparams.
            args.Remove("onupdate"); args.Remove("onupdateparams");
            if (eve.Param == null)
                args.Add("onupdate", eve.EventAction);
            else
            {
                args.Add("onupdate", eve.EventActionWithParam);
                args.Add("onupdateparams", eve.Param);
            }

            //信息使用后删除.
            _updateEvents.Remove(key);
        }
    }
    private static void _attachCompleteEvent(GameObject go, Hashtable args)
    {
        int key = go.GetInstanceID();
        if (_completeEvents.ContainsKey(key))
        {
            var eve = _completeEvents[key];

            // Same pattern for oncomplete; the callback is taken out here so it fires for one
            // tween only.
            args.Remove("oncomplete"); args.Remove("oncompleteparams");
            if (eve.Param == null)
                args.Add("oncomplete", eve.EventAction);
            else
            {
                args.Add("oncomplete", eve.EventActionWithParam);
                args.Add("oncompleteparams", eve.Param);
            }

            //信息使用后删除.
            _completeEvents.Remove(key);
        }
    }

    /// <summary>
    /// 准确的戈登飞
    /// </summary>
    public static void AccurateLob(this GameObject go, float lobHeight, float lobTime, Vector3 targetPosition)
    {
        // The peak is the midpoint raised by lobHeight: from (0,0,0) to (4,0,0) with height 2
        // gives (2,2,0).
        Vector3 peakPosition = (go.transform.position + targetPosition) / 2 + Vector3.up * lobHeight;
        // The rising half eases out so it slows near the peak.
        Hashtable upArgs = iTween.Hash("position", peakPosition, "time", lobTime / 2, "easetype", iTween.EaseType.easeOutQuad);
        // Only the start callback goes on the first leg; any pending update callback is not
        // consumed here and stays stored.
        _attachStartEvent(go, upArgs);
        iTween.MoveTo(go, upArgs);


        // Delayed by half the time so the falling leg begins when the rising leg ends; easeInCubic
        // makes it speed up toward the target.
        Hashtable downArgs = iTween.Hash("position", targetPosition, "time", lobTime / 2, "delay", lobTime / 2, "easetype", iTween.EaseType.easeInCubic);
        // The complete callback goes on the second leg, so it fires on landing rather than at the
        // peak.
        _attachCompleteEvent(go, downArgs);
        iTween.MoveTo(go, downArgs);
    }
    #endregion


    #region 移动相关

    /// <summary>
    /// 移动到指定目标(世界坐标)
    /// </summary>
    public static void MoveTo(this GameObject go, Vector3 targetPosition, float time = 1, float delay = 0, iTween.EaseType easetype = iTween.EaseType.easeInOutQuad)
    {
        // All three pending callback kinds are merged in before the tween starts.
        Hashtable args = iTween.Hash("position", targetPosition, "time", time, "delay", delay, "easetype", easetype);
        _attachAllEvents(go, args);
        iTween.MoveTo(go, args);
    }

    /// <summary>
    /// 从指定点移动到当前点 (世界坐标)
    /// </summary>
    public static void MoveFrom(this GameObject go, Vector3 startPosition, float time = 1, float delay = 0, iTween.EaseType easetype = iTween.EaseType.easeInOutQuad)
    {
        // MoveFrom jumps the object to startPosition and tweens it back to where it was.
        Hashtable args = iTween.Hash("position", startPosition, "time", time, "delay", delay, "easetype", easetype);
        _attachAllEvents(go, args);
        iTween.MoveFrom(go, args);
    }

    /// <summary>
    /// 沿路线移动 (世界坐标)
    /// </summary>
    public static void MoveByPath(this GameObject go, Vector3[] path, float time, bool orienttopath = true, float looktime = 0.6f, iTween.EaseType easetype = iTween.EaseType.linear)
    {
        // The path array is given under "path"; orienttopath turns the object along the route,
        // taking looktime to face each new direction.
        Hashtable args = iTween.Hash("path", path, "time", time, "orienttopath", orienttopath, "looktime", looktime, "easetype", easetype);
        _attachAllEvents(go, args);
        iTween.MoveTo(go, args);
    }


    /// <summary>
    /// 从当前位置按offset进行位移
    /// </summary>
    public static void MoveOffset(this GameObject go, Vector3 offset, float time, float delay, bool pingpong = false, iTween.EaseType easetype = iTween.EaseType.linear)
    {
        // Axis amounts go to MoveAdd, so they are added to the current position rather than used
        // as a target.
        Hashtable args = iTween.Hash("x", offset.x, "y", offset.y, "z", offset.z, "time", time, "delay", delay, "easetype", easetype);
        // Only when pingpong is set does a loop type go in; otherwise the tween runs once.
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        iTween.MoveAdd(go, args);
    }

    /// <summary>
    /// 移动到目标点 (本地坐标)
    /// </summary>
    public static void LocalMoveTo(this GameObject go, Vector3 targetPostion, float time = 0.6f, float delay = 0, bool pingpong = false, iTween.EaseType easetype = iTween.EaseType.easeOutCubic)
    {
        // "islocal" makes the target a localPosition, relative to the parent.
        Hashtable args = iTween.Hash("position", targetPostion, "time", time, "delay", delay, "islocal", true, "easetype", easetype);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        iTween.MoveTo(go, args);
    }

    /// <summary>
    /// 从这个点移动到当前点 (本地坐标)
    /// </summary>
    public static void LocalMoveFrom(this GameObject go, Vector3 targetPostion, float time = 0.6f, float delay = 0, bool pingpong = false, iTween.EaseType easetype = iTween.EaseType.easeOutCubic)
    {
        // Same local-space settings, but MoveFrom starts at the given point and returns to the
        // current local position.
        Hashtable args = iTween.Hash("position", targetPostion, "time", time, "delay", delay, "islocal", true, "easetype", easetype);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        iTween.MoveFrom(go, args);
    }

    #endregion


    #region 缩放相关

    /// <summary>
    /// 缩放到目标比例
    /// </summary>
    public static void ScaleTo(this GameObject go, Vector3 scale, float time = 0.6f, float delay = 0, bool pingpong = false, iTween.EaseType ease = iTween.EaseType.easeOutCubic)
    {
        // With pingpong the scale keeps going back and forth between the current and target scale.
        Hashtable args = iTween.Hash("scale", scale, "time", time, "delay", delay, "easetype", ease);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        iTween.ScaleTo(go, args);
    }

    /// <summary> 
    /// 从目标比例缩放到当前比例  
    /// </summary>
    public static void ScaleFrom(this GameObject go, Vector3 scale, float time = 0.6f, float delay = 0, bool pingpong = false, iTween.EaseType ease = iTween.EaseType.easeOutCubic)
    {
        // ScaleFrom sets the given scale first and tweens back to the object's current scale.
        Hashtable args = iTween.Hash("scale", scale, "time", time, "delay", delay, "easetype", ease);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        iTween.ScaleFrom(go, args);
    }
    #endregion


    #region 旋转相关

    /// <summary>
    /// 旋转到指定角度
    /// </summary>
    public static void RotateTo(this GameObject go, Vector3 rotation, float time = 0.6f, float delay = 0, bool loop = false, iTween.EaseType ease = iTween.EaseType.easeOutCubic)
    {
        // Rotation uses a plain loop rather than pingpong, restarting from the beginning each
        // cycle.
        Hashtable args = iTween.Hash("rotation", rotation, "time", time, "delay", delay, "easetype", ease);
        if (loop)
            args.Add("looptype", iTween.LoopType.loop);

        _attachAllEvents(go, args);
        iTween.RotateTo(go, args);
    }

    /// <summary>
    /// 从目标角度旋转到当前角度
    /// </summary>
    public static void RotateFrom(this GameObject go, Vector3 rotation, float time = 0.6f, float delay = 0, bool loop = false, iTween.EaseType ease = iTween.EaseType.easeOutCubic)
    {
        // RotateFrom snaps to the given angles and turns back to the current rotation.
        Hashtable args = iTween.Hash("rotation", rotation, "time", time, "delay", delay, "easetype", ease);
        if (loop)
            args.Add("looptype", iTween.LoopType.loop);

        _attachAllEvents(go, args);
        iTween.RotateFrom(go, args);
    }


    /// <summary>
    /// 围绕目标点震动
    /// </summary>
    public static void ShakePosition(this GameObject go, Vector3 shakeOffset, float time = 0.8f, float delay = 0)
    {
        // No ease type is set for the shake; iTween's default applies.
        Hashtable args = iTween.Hash("x", shakeOffset.x, "y", shakeOffset.y, "z", shakeOffset.z, "time", time, "delay", delay);
        _attachAllEvents(go, args);
        iTween.ShakePosition(go, args);
    }
    #endregion


    #region 淡入/淡出隐藏 相关

    /// <summary>
    /// UI界面淡入显示 
    /// </summary>
    public static void UIFadeIn(this GameObject go, float time = 0.6f, float delay = 0, bool pingpong = false)
    {
        // Fade-in tweens a black mask over the UI to alpha 0, and the mask is destroyed 0.1
        // seconds after the delay and fade time, once the fade is done.
        GameObject maskGo = _addUIMask(go, delay + time, true);
        // The tween runs on the mask, not on go, though the pending callbacks come from go's
        // entries.
        Hashtable args = iTween.Hash("alpha", 0, "time", time, "delay", delay);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        iTween.FadeTo(maskGo, args);
    }

    /// <summary>
    /// UI界面对浅消失渐变 
    /// </summary>
    public static void UIFadeOut(this GameObject go, float time = 0.6f, float delay = 0, bool pingpong = false)
    {
        // The mask is not auto-destroyed here, so the time passed in has no effect and the mask
        // stays after the fade.
        GameObject maskGo = _addUIMask(go, time, false);
        Hashtable args = iTween.Hash("alpha", 0, "time", time, "delay", delay);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        // FadeFrom starts the mask at alpha 0 and brings it back to its black colour, covering the
        // UI.
        iTween.FadeFrom(maskGo, args);
    }

    //辅助方法.
    private static GameObject _addUIMask(GameObject parent, float time, bool autoDestroy)
    {
        // Adding Image gives the mask a RectTransform, which later lines rely on.
        var maskGo = new GameObject("iTweenMask");
        maskGo.AddComponent(typeof(CanvasRenderer));
        maskGo.AddComponent(typeof(Image));
        maskGo.GetComponent<Image>().color = Color.black;

        // Passing false keeps the mask's local settings so it lines up inside the parent; the
        // parent must have a RectTransform for the size copy.
        maskGo.transform.SetParent(parent.transform, false);
        var rectTransform = parent.GetComponent<RectTransform>();
        maskGo.GetComponent<RectTransform>().sizeDelta = rectTransform.sizeDelta;

        // The extra 0.1 seconds lets the fade finish before the mask is removed.
        if (autoDestroy) Object.Destroy(maskGo, time + 0.1f);
        return maskGo;
    }

    /// <summary>
    /// 物体淡入显示  
    /// </summary>
    public static void FadeFrom(this GameObject go, float alpha = 0f, float time = 0.6f, float delay = 0, bool pingpong = false, bool includechildren = true)
    {
        // includechildren also fades child renderers, not just the object's own.
        Hashtable args = iTween.Hash("alpha", alpha, "time", time, "delay", delay, "includechildren", includechildren);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        // Starts at the given alpha and returns to the object's current alpha.
        iTween.FadeFrom(go, args); //Alpha在 iTween中只属于物体相关,与工程无关.
    }

    /// <summary>
    /// 物体淡入消失
    /// </summary>
    public static void FadeTo(this GameObject go, float alpha = 0f, float time = 0.6f, float delay = 0, bool pingpong = false, bool includechildren = true)
    {
        Hashtable args = iTween.Hash("alpha", alpha, "time", time, "delay", delay, "includechildren", includechildren);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        iTween.FadeTo(go, args);
    }
    /// <summary>
    /// 物体由颜色开变到原色 
    /// </summary>
    public static void FadeFromColor(this GameObject go, Color color, float time = 1.5f, float delay = 0)
    {
        // ColorFrom sets the given colour first and tweens back to the original colour.
        Hashtable args = iTween.Hash("color", color, "time", time, "delay", delay);
        _attachAllEvents(go, args);
        iTween.ColorFrom(go, args);
    }

    /// <summary>
    /// 物体由颜色开变到指定颜色 
    /// </summary>
    public static void FadeToColor(this GameObject go, Color color, float time = 1.5f, float delay = 0)
    {
        // Same arguments as ColorTo further down, except for the longer default time.
        Hashtable args = iTween.Hash("color", color, "time", time, "delay", delay);
        _attachAllEvents(go, args);
        iTween.ColorTo(go, args);
    }



    /// <summary>
    /// 摄像机屏幕渐入
    /// </summary>
    public static void CameraFadeIn(this GameObject go, float time = 1f, float delay = 0)
    {
        // iTween's camera fade needs its overlay made first; CameraFadeAdd does that before the
        // fade starts.
        iTween.CameraFadeAdd();
        // An amount of 1 is a fully covered screen; CameraFadeFrom starts there and clears it.
        Hashtable args = iTween.Hash("amount", 1f, "time", time, "delay", delay);
        _attachAllEvents(go, args);
        iTween.CameraFadeFrom(args);
    }

    /// <summary>
    /// 摄像机屏幕淡出 
    /// </summary>
    public static void CameraFadeOut(this GameObject go, float time = 1f, float delay = 0)
    {
        iTween.CameraFadeAdd();
        Hashtable args = iTween.Hash("amount", 1f, "time", time, "delay", delay);
        _attachAllEvents(go, args);
        // Goes toward full cover, darkening the screen over the given time.
        iTween.CameraFadeTo(args);
    }

    /// <summary>
    /// 到目标颜色 
    /// </summary>
    public static void ColorTo(this GameObject go, Color color, float time = 0.6f, float delay = 0, bool pingpong = false)
    {
        Hashtable args = iTween.Hash("color", color, "time", time, "delay", delay);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        iTween.ColorTo(go, args);
    }

    /// <summary>
    /// 原色到目标颜色色
    /// </summary>
    public static void ColorFrom(this GameObject go, Color color, float time = 0.6f, float delay = 0, bool pingpong = false)
    {
        Hashtable args = iTween.Hash("color", color, "time", time, "delay", delay);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        iTween.ColorFrom(go, args);
    }
    #endregion


    /// <summary>  
    ///  跟随目标 
    /// </summary>
    public static void FollowPosition(this GameObject go, Vector3 destination, float time = 1f)
    {
        // MoveUpdate is iTween's per-frame form, so no stored callbacks are merged in here and
        // none are used up.
        Hashtable args = iTween.Hash("position", destination, "time", time);
        //参数中必须有position,否则报错..
        iTween.MoveUpdate(go, args);
    }

    /// <summary>
    ///  跟随旋转
    /// </summary>
    public static void LookPosition(this GameObject go, Vector3 destination, float time = 2)
    {
        // Like FollowPosition, this skips the callback store; pending callbacks stay for the next
        // tween call.
        Hashtable args = iTween.Hash("looktarget", destination, "time", time);

        // 参数中必须有looktarget, 否则报错..
        iTween.LookUpdate(go, args);
    }
    /// <summary>
    /// 渐变声效 
    /// </summary>
    public static void PlayAudio(this GameObject go, AudioClip audio, float delay = 0, float volume = 1f, float pitch = 1f)
    {
        // Stab plays the clip once on the object, with optional delay, volume and pitch.
        Hashtable args = iTween.Hash("audioclip", audio, "delay", delay, "volume", volume, "pitch", pitch);
        _attachAllEvents(go, args);
        iTween.Stab(go, args);
    }


    #region 冲击位置/角度/比例

    /// <summary>
    /// 震动位置 
    /// </summary>
    public static void PunchPosition(this GameObject go, Vector3 offset, float time = 1, float delay = 0, bool loop = false)
    {
        // Space.Self makes the punch offset follow the object's own axes.
        Hashtable args = iTween.Hash("x", offset.x, "y", offset.y, "z", offset.z, "delay", delay, "time", time, "space", Space.Self);
        if (loop)
            args.Add("looptype", iTween.LoopType.loop);

        _attachAllEvents(go, args);
        iTween.PunchPosition(go, args);
    }

    /// <summary>
    /// 震动旋转 
    /// </summary>
    public static void PunchRotation(this GameObject go, Vector3 offset, float time = 1, float delay = 0, bool loop = false)
    {
        // Offsets are rotation amounts per axis, applied as a punch that settles back.
        Hashtable args = iTween.Hash("x", offset.x, "y", offset.y, "z", offset.z, "delay", delay, "time", time, "space", Space.Self);
        if (loop)
            args.Add("looptype", iTween.LoopType.loop);

        _attachAllEvents(go, args);
        iTween.PunchRotation(go, args);
    }

    /// <summary> 
    /// 震动缩放 
    /// </summary>
    public static void PunchScale(this GameObject go, Vector3 offset, float time = 1f, float delay = 0, bool loop = false)
    {
        // Punches the scale by the offset and settles back to the original scale.
        Hashtable args = iTween.Hash("x", offset.x, "y", offset.y, "z", offset.z, "delay", delay, "time", time, "space", Space.Self);
        if (loop)
            args.Add("looptype", iTween.LoopType.loop);

        _attachAllEvents(go, args);
        iTween.PunchScale(go, args);
    }
    #endregion

    #region 路线

    /// <summary>
    /// 按照路线依据百分比置入对象
    /// </summary>
    public static void PutOnPath(this GameObject go, Transform pathParent, float percent)
    {
        // The parent's children are used in sibling order as path nodes; percent 0 is the first
        // node and 1 the last.
        iTween.PutOnPath(go, pathParent.GetChildTransforms(), percent);
    }

    /// <summary>
    /// 获取路线点位
    /// </summary>
    public static Vector3 PointOnPath(Transform pathParent, float percent)
    {
        // Returns the point without moving anything; same node order as PutOnPath.
        return iTween.PointOnPath(pathParent.GetChildTransforms(), percent);
    }
    /// <summary>
    /// 获取子对象
    /// </summary>
    public static Transform[] GetChildTransforms(this Transform parent)
    {
        // An empty parent gives an empty array.
        Transform[] childs = new Transform[parent.childCount];
        for (int i = 0; i < parent.childCount; i++)
        {
            childs[i] = parent.GetChild(i);
        }
        return childs;
    }


    #endregion

    #region 弹簧

    /// <summary>
    /// 弹簧效果： [回调参数为from到to之间的当前值]
    /// </summary>
    public static void ValueTo(this GameObject go, System.Action<float> updateFunc, float from, float to, float time = 0.8f, float delay = 0, bool pingpong = false, iTween.EaseType easetype = iTween.EaseType.easeInOutExpo)
    {
        // updateFunc is placed under "onupdate", but a pending update callback on go replaces it
        // once _attachAllEvents runs.
        Hashtable args = iTween.Hash("time", time, "delay", delay, "from", from, "to", to, "easetype", easetype, "onupdate", updateFunc);
        if (pingpong)
            args.Add("looptype", iTween.LoopType.pingPong);

        _attachAllEvents(go, args);
        // With from 0 and to 10, updateFunc gets eased values from 0 to 10 over the time.
        iTween.ValueTo(go, args);
    }
    #endregion
}
