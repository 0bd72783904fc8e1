/*
 * Drives a full-screen dimming Image that fades in and out through the static FadeIn and FadeOut
 * calls on one shared instance. Awake takes the alpha authored on the Image as the default opacity
 * and hides the image. FadeIn sets the target opacity and starts a coroutine that counts
 * outstanding fade-ins. Only the first fade-in animates, and only the fade-out that brings the
 * count back to zero animates away, but every call still runs its callback. When there is no
 * instance, or the static flag is off, the callback runs at once and nothing is counted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(Image))]
public sealed class HDShroudView : MonoBehaviour
{
    private const float FADE_DURATION = 0.25f;

    public static HDShroudView instance;
    private Image image;

    private float initialOpacity;

    private float opacity;

    private static bool shroudIsEnabled = true;
  
    private int references;

    void Awake()
    {
        // The first instance to wake becomes the one the static calls use; a later copy still sets
        // up its own image but is never driven by them.
        if (instance == null)
        {
            instance = this;
        }
    
        image = GetComponent<Image>();
        if (image != null)
        {
            // While the image is enabled it catches raycasts, so UI underneath the shroud cannot
            // be clicked.
            image.raycastTarget = true;
            // The authored alpha is used whenever FadeIn is given no opacity.
            this.opacity = this.initialOpacity = image.color.a;
            SetVisible(false);
        }
    }
    
    public static void FadeIn(TweenCallback onComplete = null, float? opacity = null)
    {
        if (instance != null)
        {
            instance.SetOpacity(opacity);
            instance.StartFade(true, onComplete);
        }
        else if (onComplete != null)
        {
            onComplete();
        }
    }
    
    public static void FadeOut(TweenCallback onComplete)
    {
        if (instance != null)
        {
            instance.StartFade(false, delegate
            {
                // Once the fade-out has finished, the opacity is reset so that a later FadeIn
                // without an argument returns to the default.
                instance.SetOpacity(instance.initialOpacity);
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }
        else if (onComplete != null)
        {
            onComplete();
        }
    }
    
    private void StartFade(bool inOrOut, TweenCallback onComplete)
    {
        if (shroudIsEnabled)
        {
            StartCoroutine(CoroutineFade(inOrOut, onComplete));
        }
        else if (onComplete != null)
        {
            onComplete();
        }
    }
    
    public bool GetVisible()
    {
        return this.image.enabled;
    }

    private void SetOpacity(float? newOpacity = null)
    {
        this.opacity = !newOpacity.HasValue ? this.initialOpacity : newOpacity.Value;
    }

    private void SetVisible(bool value = true)
    {
        if (this.image.enabled != value)
        {
            this.image.enabled = value;
        }
    }

    private IEnumerator CoroutineFade(bool inOrOut, TweenCallback onComplete)
    {
        // Fade-out decrements first so only the last outstanding fade-in actually animates the
        // shroud away; a fade-in is counted at once, so a fade-out during it sees its reference
        // and a second FadeIn meanwhile does not animate.
        if (!inOrOut)
        {
            this.references--;
        }
        else
        {
            this.references++;
        }
        // Count 1 after an increment means this is the first fade-in, and count 0 after a
        // decrement means this is the last fade-out. For example, two FadeIns leave the count at 1
        // and then 2, so only the first animates. Two FadeOuts then bring it to 1 and then 0, and
        // only the second fades the shroud away.
        if (this.references == (inOrOut ? 1 : 0))
        {
            this.SetVisible(true);
            var fadeOpacity = new System.Action<float>(delegate(float t)
            {
                var color = this.image.color;
                // Multiplying by 4 turns the 0 to 0.25 s of elapsed time into a 0 to 1 fraction of
                // the target opacity. With opacity 0.6 and t = 0.1, a fade-in gives 0.1 * 4 * 0.6
                // = 0.24 and a fade-out gives (0.25 - 0.1) * 4 * 0.6 = 0.36.
                color.a = (!inOrOut ? FADE_DURATION - t : t) * 4f * this.opacity;
                this.image.color = color;
            });
            float startedTime = Time.time;
            for (var t = 0f; t < FADE_DURATION; t = Time.time - startedTime)
            {
                fadeOpacity(t);
                yield return new WaitForEndOfFrame();
            }
            // The loop exits before t reaches the duration, so the exact end alpha is applied
            // here.
            fadeOpacity(FADE_DURATION);
            // After a fade-out the image is disabled, so it stops blocking raycasts.
            this.SetVisible(inOrOut);
        }
        // The callback runs whether or not this call animated, after the fade when it did.
        if (onComplete != null)
        {
            onComplete();
        }
    }
}
