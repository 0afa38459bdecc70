/*
 * Drives a global fade opacity, CrossFadeOpacity, through static DOTween calls. FadeIn tweens it
 * to 0 and FadeOut tweens it to 1. A call made while the same fade is running only adds its
 * callback, and all callbacks go to FadesHelper together when the fade ends. CrossFade fades out,
 * hands the caller a continuation, and fades back in when that continuation runs.
 */
using UnityEngine;
using UnityEngine.Scripting;
using System.Collections.Generic;
using DG.Tweening;

public static class Fades
{
	private static FadesHelper Helper
	{
		get
		{
			if (_helper == null)
			{
				_helper = new GameObject("_FadesHelper").AddComponent<FadesHelper>();
			}
			return Fades._helper;
		}
	}

	public static void FadeIn(float time = 1f, TweenCallback callback = null, bool showUi = false)
	{
        // displayUI is set on every call, even when a running fade absorbs this one, so the last
        // caller's value wins.
        displayUI = showUi;
        if (callback != null)
        {
            _fadeInCallbacks.Add(callback);
        }
		if (!_fadingIn)
		{
            _fadingIn = true;
            DoFade(0f, time, delegate ()
            {
                _fadingIn = false;
                if (OnDidFadein != null)
                {
                    OnDidFadein();
                }
                // Callbacks go to the helper, which runs them in its next Update rather than
                // inside the tween callback.
                Helper.LaunchCallback(_fadeInCallbacks);
                _fadeInCallbacks.Clear();
            });
		}
    }

    public static void FadeOut(float time, TweenCallback callback = null, bool showUi = false)
	{
		displayUI = showUi;
		if (callback != null)
        {
            _fadeOutCallbacks.Add(callback);
        }
		if (OnWillFadeOut != null)
		{
			OnWillFadeOut();
		}
		if (!_fadingOut)
		{
            _fadingOut = true;
            DoFade(1f, time, delegate ()
            {
                // A full collection is forced at the fully faded moment, with the collector
                // switched on just for that call and disabled again afterwards.
                GarbageCollector.GCMode = GarbageCollector.Mode.Enabled;
                System.GC.Collect();
                GarbageCollector.GCMode = GarbageCollector.Mode.Disabled;
                _fadingOut = false;
                Helper.LaunchCallback(_fadeOutCallbacks);
                _fadeOutCallbacks.Clear();
            });
		}
	}

	public static void CrossFade(float time, System.Action<System.Action> action, bool showUi = false)
	{
		displayUI = showUi;
		if (OnWillFadeOut != null)
		{
			OnWillFadeOut();
		}
		DoFade(1f, time, delegate()
		{
			if (action != null)
            {
                // The action must invoke the delegate it receives, or the screen stays faded out.
                action(delegate ()
                {
                    DoFade(0f, time, delegate ()
                    {
                        if (OnDidFadein != null)
                        {
                            OnDidFadein();
                        }
                    });
                });
			}
            else
            {
                DoFade(0f, time, delegate ()
                {
                    if (OnDidFadein != null)
                    {
                        OnDidFadein();
                    }
                });
            }
        });
	}

	private static void DoFade(float value, float time, TweenCallback callback = null)
	{
		// With zero time or the target already reached, the value is set and the callback runs at
		// once, within the calling frame.
		if (time == 0f || CrossFadeOpacity.Value == value)
		{
            CrossFadeOpacity.Value = value;
			if (callback != null)
			{
				callback();
			}
			return;
		}

        Sequence seq = DOTween.Sequence();
        seq.Append(DOTween.To(() => CrossFadeOpacity.Value, (x) => CrossFadeOpacity.Value = x, value, time));
        seq.AppendCallback(callback);
    }

    private static FadesHelper _helper;
    public static event System.Action OnWillFadeOut;
    public static event System.Action OnDidFadein;
    public static PropertyControllerFloat CrossFadeOpacity = new PropertyControllerFloat();
    private static List<TweenCallback> _fadeOutCallbacks = new List<TweenCallback>();
    private static List<TweenCallback> _fadeInCallbacks = new List<TweenCallback>();
	private static bool _fadingOut = false;
    private static bool _fadingIn = false;
    public static bool displayUI = false;

}
