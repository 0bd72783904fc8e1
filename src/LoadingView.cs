/*
 * Spinner overlay that persists across scene loads. The first instance survives the loads. A later
 * copy hands its scene's main camera to the surviving canvas and destroys itself. SetVisible
 * starts a coroutine that activates the backdrop and ring, fades the ring over 0.25 s in or 0.4 s
 * out, and deactivates both after hiding. Update spins the ring while it is visible.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.mediation.impl;

[RequireComponent(typeof(Canvas))]
public class LoadingView : MonoBehaviour 
{
    const float SHOWING_DURATION = 0.25f;

    const float HIDING_DURATION = 0.4f;

    public static LoadingView instance;

    [SerializeField]
    Image backdrop;

    [SerializeField]
    Image ring;
    Vector3 ringEulerAngles = Vector3.zero;

    Canvas canvas;

    bool isVisible;

    protected void Awake() {

        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);

            instance = this;

            canvas = GetComponent<Canvas>();

            // The starting visibility is read from the backdrop, so a SetVisible call that matches
            // the current state does nothing.
            isVisible = this.backdrop.gameObject.activeInHierarchy;
        }
        else
        {
            // The surviving canvas is pointed at the new scene's main camera before this duplicate
            // is removed.
            instance.canvas.worldCamera = Camera.main;
            Destroy(gameObject);
        }
    }

    protected void Start()
    {
        // Applies the last saved ring angle, which is zero for a fresh instance.
        this.ring.transform.eulerAngles = ringEulerAngles;
    }

    public static void SetVisible(bool value = true)
    {
        if (instance != null && instance.isVisible != value)
        {
            // A fade still running is stopped, so an older hide can't deactivate a later show.
            instance.StopAllCoroutines();
            instance.StartCoroutine(instance.CoroutineSettingVisible(value));
        }
    }

    IEnumerator CoroutineSettingVisible(bool value)
    {
        // The flag flips as soon as the coroutine starts, so Update spins the ring through the
        // fade-in and stops spinning as a fade-out begins.
        this.isVisible = value;

        if (value)
        {
            this.backdrop.gameObject.SetActive(true);
            this.ring.gameObject.SetActive(true);
        }

        var duration = !value ? HIDING_DURATION : SHOWING_DURATION;
        var started = Time.time;
        for (var t = 0f; t < duration; t = Time.time - started)
        {
            var color = Color.white;
            // Alpha is the elapsed fraction of the duration. For example, hiding at t = 0.1 of 0.4
            // s gives 1 - 0.25 = 0.75.
            color.a = !value ? 1f - t / duration : t / duration;
            this.ring.color = color;
            yield return new WaitForEndOfFrame();
        }

        // The loop exits early, so the exact final alpha is set here.
        this.ring.color = new Color(1f, 1f, 1f, !value ? 0 : 1);

        if (!value)
        {
            this.backdrop.gameObject.SetActive(false);
            this.ring.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (this.isVisible)
        {
            // Turns the ring 50 degrees per second about the z axis, scaled by frame time so the
            // speed does not depend on frame rate.
            this.ring.transform.Rotate(Vector3.back * 50 * Time.deltaTime);
            ringEulerAngles = this.ring.transform.eulerAngles;
        }
    }
}
