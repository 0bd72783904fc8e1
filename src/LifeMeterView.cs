/*
 * Shows the countdown to the next life. It observes the life timer and the life count. When the
 * timer reports START, a coroutine redraws mm:ss once a second for 1800 s from the timer's start
 * time. Reaching five lives stops the countdown and clears the text. The coroutine runs on the
 * context view's MonoBehaviour, so stopping must also go through that view, and OnDestroy detaches
 * the observers and stops any running countdown.
 */
using System;
using System.Collections;
using UnityEngine;
using strange.extensions.mediation.impl;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using TMPro;

public sealed class LifeMeterView : View, ObserverInterface
{
    [SerializeField]
    TextMeshProUGUI txtTime;
    
    [Inject(ContextKeys.CONTEXT_VIEW)]
    public GameObject contextViewGameObject { get; set;}

    [Inject]
    public PlayerLifeTimer playerLifeTimer { get; set;}

    [Inject]
    public PlayerLife playerLife { get; set;}

    new ContextView contextView;

    bool unlimitedMode;

    Coroutine tickingCoroutine;

    bool isTimerEnd;

    void SetTimeText(string str = null)
    {
        this.txtTime.text = str;
    }

    protected override void Start()
    {
        // Countdown coroutines are started and stopped on this component, so it must be set before
        // any notification can start ticking.
        contextView = contextViewGameObject.GetComponent<ContextView>();

        // Attached before base.Start so timer and life notifications reach this view from the
        // start; detached in OnDestroy.
        this.playerLifeTimer.Attach(this);
        this.playerLife.Attach(this);

        base.Start();

        this.SetTimeText(null);
    }

    protected override void OnDestroy()
    {
        this.playerLifeTimer.Detach(this);
        this.playerLife.Detach(this);
        this.StopTicking();

        base.OnDestroy();
    }

    void ObserverInterface.Update(ObservationSubjectInterface theChangedSubject)
    {
        if (theChangedSubject == this.playerLifeTimer)
        {
            switch (playerLifeTimer.GetState())
            {

                case PlayerLifeTimer.State.START:
                    this.StartTicking(this.playerLifeTimer.GetLife(), this.playerLifeTimer.GetTime());
                    break;
            }
        }
        else if (theChangedSubject == this.playerLife)
        {
            Debug.Log("@@@> theChangedSubject == playerLife Update()");
            this.UpdateLife(this.playerLife.GetCount());
        }
    }

    void UpdateLife(int lifeCount)
    {
        // Five or more lives ends any running countdown.
        if (!this.unlimitedMode && lifeCount >= 5)
        {
            this.StopTicking();
        }
    }

    void StopTicking()
    {
        if (this.tickingCoroutine != null)
        {
            // This only acts when a countdown is running. It clears the text, drops the handle and
            // resets the end flag.
            Debug.Log("@@@> StopTicking()");
            this.contextView.StopCoroutine(this.tickingCoroutine);
            this.SetTimeText(string.Empty);
            this.tickingCoroutine = null;
            this.isTimerEnd = false;
        }
    }

    void StartTicking(int life, DateTime started)
    {
        Debug.Log("@@@> StartTicking() life = " + life);
        
        // With full lives, no new countdown starts. A coroutine that is still running sees the
        // flag on its next tick, breaks out, and skips playerLifeTimer.Stop.
        if (life >= 5)
        {
            this.isTimerEnd = true;
            return;
        }

        Debug.Log("@@@> Call StopTicking()");
        // Any previous countdown is stopped first, so only one coroutine writes the text.
        this.StopTicking();
        if (life >= 5)
        {
            this.SetTimeText(string.Empty);
        }
        else
        {
            this.isTimerEnd = false;
            this.tickingCoroutine = this.contextView.StartCoroutine(this.CoroutineTicking(1800, started));
        }
    }

    IEnumerator CoroutineTicking(int duration, DateTime started)
    {
        Debug.Log("@@@> CoroutineTicking()");

        double seconds;
        // Remaining time is 1800 minus the elapsed seconds plus 1. With 100.4 s elapsed it is
        // 1700.6, shown as 28:20. The +1 keeps 00:00 on screen until one second past the duration,
        // and the loop ends once the value goes negative.
        while ((seconds = duration - (DateTime.Now - started).TotalSeconds + 1) >= 0)
        {
            this.SetTimeText(string.Format("{0:D2}:{1:D2}", (int)seconds / 60, (int)seconds % 60));
            if (isTimerEnd)
            {
                break;
            }
            yield return new WaitForSeconds(1);
        }
        
        Debug.Log("@@@> CoroutineTicking() End ");

        this.txtTime.text = string.Empty;
        // Clearing the handle lets StopTicking treat the countdown as already finished.
        this.tickingCoroutine = null;

        // Only a countdown that ran out on its own tells the timer to stop; a break caused by full
        // lives does not.
        if (!isTimerEnd)
        {
            this.playerLifeTimer.Stop();
        }
    }
}
