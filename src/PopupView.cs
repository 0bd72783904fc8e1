/*
 * Base class for sliding and scaling popups. init lays the popup out and pushes it onto the
 * injected popup stack. Show places the popup off-screen according to alignType and then either
 * slides it in after the shroud fades in, or scales it up from zero without the shroud. Hide moves
 * the popup out, fades the shroud out, destroys the object and then runs the callback. OnDestroy
 * pops the stack only when this popup is on top. AdjustLayout derives a uniform scale from the
 * tagged main canvas, and Show and Hide read that scale when computing their offsets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.mediation.impl;
using DG.Tweening;

[RequireComponent(typeof(RectTransform))]
public abstract class PopupView : View
{
    /// <summary>
    /// The align type picks the scale in AdjustLayout and the entry and exit moves in Show and
    /// Hide. GEM_SHOP has no branch in any of them.
    /// </summary>
    public enum AlignType
    {
        /// <summary>
        /// 据点中间.
        /// </summary>
        CENTER,
        /// <summary>
        /// 据点左边.
        /// </summary>
        LEFT,
        /// <summary>
        /// 据点右边.
        /// </summary>
        RIGHT,
        /// <summary>
        /// 据点两边.
        /// </summary>
        LEFT_AND_RIGHT,
        /// <summary>
        /// 水平水平拉伸 
        /// </summary>
        STRETCH_HORIZONTALLY,
        /// <summary>
        /// main view menu
        /// </summary>
        MAIN_MENU,
        /// <summary>
        /// GEM SHOP
        /// </summary>
        GEM_SHOP,
        ONE
    }


    public enum State
    {
        OPEN,
        CLOSED,
        BUSY
    }

    /// <summary>
    /// 动画时间_开门
    /// </summary>
    protected static float OPENING_DURATION = 0.5f;

    /// <summary>
    /// 动画时间_关门
    /// </summary>
    protected static float CLOSING_DURATION = 0.5f;

    /// <summary>
    /// 弹出窗口队列.
    /// </summary>
    [Inject]
    public Stack<PopupView> popups { get; set; }

    [SerializeField]
    AlignType alignType;

    /// <summary>
    /// 显示、关闭状态.
    /// </summary>
    protected State state;

    /// <summary>
    /// The main canvas.
    /// </summary>
    private Canvas mainCanvas;

    /// <summary>
    /// 方向状态.
    /// </summary>
    protected DeviceOrientation currentOrientation;

    /// <summary>
    /// 销毁状态.
    /// </summary>
    private bool isDestroying;

    /// <summary>
    /// Stored by SetOnCancel and passed to Hide by the parameterless OnCancel.
    /// </summary>
    private TweenCallback onCancel;

    GemMeterView gemMeterView;

    /// <summary>
    /// Init this instance.
    /// </summary>
    public virtual void init()
    {
        // AdjustLayout sets localScale, which Show and Hide multiply into their slide offsets, so
        // init should run before Show.
        this.AdjustLayout();
        currentOrientation = Input.deviceOrientation;

        gemMeterView = FindObjectOfType<GemMeterView>();

        // The popup goes onto the shared stack here; OnDestroy removes it only if it is still on
        // top.
        this.popups.Push(this);
    }

    protected override void Awake()
    {
        base.Awake();

        // Show, Hide and AdjustLayout all read mainCanvas, so a MainCanvas-tagged object must
        // exist in the scene.
        GameObject objMainCanvas = GameObject.FindGameObjectWithTag("MainCanvas");
        if (objMainCanvas != null)
            mainCanvas = objMainCanvas.GetComponent<Canvas>();
    }

    public virtual void OnCancel()
    {
        this.OnCancel(onCancel);
    }

    public virtual void OnCancel(TweenCallback callback)
    {
        this.Hide(callback);
    }

    //显示、关闭
    public virtual void Show(TweenCallback callback = null)
    {
        var rect = (this.transform as RectTransform).rect;
        var mainCanvasRect = this.mainCanvas.GetComponent<RectTransform>().rect;
        var scale = this.transform.localScale.y;

        // Pushes the popup one unit along z. Every branch below keeps that z.
        this.transform.localPosition = this.transform.localPosition + Vector3.forward;

        if (this.alignType == AlignType.CENTER || this.alignType == AlignType.ONE)
        {
            // CENTER and ONE start one canvas width to the left and overshoot into the centre.
            // Hide later sends them one width to the right.
            this.transform.localPosition = new Vector3(-mainCanvasRect.width * 1f, 0, this.transform.localPosition.z);
            SlideIn(new Vector3(0, 0, this.transform.localPosition.z), OPENING_DURATION, Ease.OutBack, callback);
        }
        else if (alignType == AlignType.LEFT)
        {
            // For a 1000-wide canvas and a 400-wide popup at scale 1, the popup starts at -1500 +
            // 200 = -1300 and ends at -500 + 200 = -300, where its left edge meets the canvas edge
            // at -500.
            this.transform.localPosition = new Vector3(-mainCanvasRect.width * 1.5f + rect.width * scale * 0.5f, 0, this.transform.localPosition.z);
            SlideIn(new Vector3(-mainCanvasRect.width * 0.5f + rect.width * scale * 0.5f, 0, this.transform.localPosition.z), OPENING_DURATION, Ease.OutSine, callback);
        }
        else if (alignType == AlignType.RIGHT)
        {
            this.transform.localPosition = new Vector3(mainCanvasRect.width * 1.5f - rect.width * scale * 0.5f, 0, this.transform.localPosition.z);
            SlideIn(new Vector3(mainCanvasRect.width * 0.5f - rect.width * scale * 0.5f, 0, this.transform.localPosition.z), OPENING_DURATION, Ease.OutSine, callback);
        }
        else if (alignType == AlignType.LEFT_AND_RIGHT)
        {
            this.transform.localPosition = new Vector3(0f, 0, this.transform.localPosition.z);
            var scaleBack = this.transform.localScale;
            // LEFT_AND_RIGHT grows from zero back to its laid-out scale at the centre, without a
            // shroud fade-in.
            this.transform.localScale = Vector3.zero;

            this.ScaleIn(scaleBack, OPENING_DURATION, Ease.OutBack, callback);
        }
        else if (alignType == AlignType.STRETCH_HORIZONTALLY)
        {
            // STRETCH_HORIZONTALLY sits 50 units below centre and grows from zero.
            this.transform.localPosition = new Vector3(0f, -50, this.transform.localPosition.z);
            var scaleBack = this.transform.localScale;
            this.transform.localScale = new Vector3(0f, 0f);

            this.ScaleIn(scaleBack, OPENING_DURATION, Ease.OutBack, callback);
        }
        else if (alignType == AlignType.MAIN_MENU)
        {
            // MAIN_MENU uses the LEFT x positions, and its y puts the popup's top edge at the
            // canvas top.
            this.transform.localPosition = new Vector3(-mainCanvasRect.width * 1.5f + rect.width * scale * 0.5f, mainCanvasRect.height * 0.5f - rect.height * scale * 0.5f, this.transform.localPosition.z);
            SlideIn(new Vector3(-mainCanvasRect.width * 0.5f + rect.width * scale * 0.5f, mainCanvasRect.height * 0.5f - rect.height * scale * 0.5f, this.transform.localPosition.z), OPENING_DURATION, Ease.OutSine, callback);
        }

        AudioManager.Play(SFX.Type.POPUP_IN);
    }

    protected void SlideIn(Vector3 endPosition, float duration, Ease easeType, TweenCallback callback)
    {
        // The slide waits for the shroud fade-in callback. With no shroud, or the shroud disabled,
        // it starts at once.
        HDShroudView.FadeIn(delegate()
        {
            this.transform.DOLocalMove(endPosition, duration, false).SetEase(easeType).OnComplete(callback);
        });
    }

    protected void ScaleIn(Vector3 toScale, float duration, Ease easeType, TweenCallback callback)
    {
        this.transform.DOScale(toScale, duration).SetEase(easeType).OnComplete(callback);
    }

    public virtual void Hide(TweenCallback callback = null)
    {
        var rect = (this.transform as RectTransform).rect;
        var mainCanvasRect = this.mainCanvas.GetComponent<RectTransform>().rect;
        // Hide reads x scale while Show reads y; AdjustLayout sets both to the same value.
        var scale = this.transform.localScale.x;

        if (alignType == AlignType.LEFT)
        {
            this.SlideOut(new Vector3(-mainCanvasRect.width * 1.5f + rect.width * scale * 0.5f, 0, this.transform.localPosition.z), CLOSING_DURATION, Ease.InSine, callback);
        }
        else if (alignType == AlignType.RIGHT)
        {
            this.SlideOut(new Vector3(mainCanvasRect.width * 1.5f - rect.width * scale * 0.5f, 0, this.transform.localPosition.z), CLOSING_DURATION, Ease.InSine, callback);
        }
        else if (alignType == AlignType.CENTER)
        {
            this.SlideOut(new Vector3(mainCanvasRect.width, 0, this.transform.localPosition.z), CLOSING_DURATION, Ease.InBack, callback);
        }
        else if (alignType == AlignType.ONE)
        {
            this.SlideOut(new Vector3(mainCanvasRect.width, 0, this.transform.localPosition.z), CLOSING_DURATION, Ease.InBack, callback);
        }
        else if (alignType == AlignType.LEFT_AND_RIGHT)
        {
            // LEFT_AND_RIGHT and STRETCH_HORIZONTALLY leave upward by one canvas height.
            this.SlideOut(new Vector3(0, mainCanvasRect.height, this.transform.localPosition.z), CLOSING_DURATION, Ease.InBack, callback);
        }
        else if (alignType == AlignType.STRETCH_HORIZONTALLY)
        {
            this.SlideOut(new Vector3(0, mainCanvasRect.height, this.transform.localPosition.z), CLOSING_DURATION, Ease.InBack, callback);
        }
        else if (alignType == AlignType.MAIN_MENU)
        {
            this.SlideOut(new Vector3(-mainCanvasRect.width * 1.5f + rect.width * scale * 0.5f, mainCanvasRect.height * 0.5f - rect.height * scale * 0.5f, this.transform.localPosition.z), CLOSING_DURATION, Ease.InSine, callback);
        }
        else
        {
            // Any other type, GEM_SHOP included, is destroyed at once, with no shroud fade-out,
            // and the callback is not run.
            Destroy(this.gameObject);
        }

        AudioManager.Play(SFX.Type.POPUP_OUT);
    }

    protected void SlideOut(Vector3 toPos, float duration, Ease easeType, TweenCallback callback = null)
    {
        // isDestroying is never reset, so once an exit has begun, further Hide or close calls do
        // nothing.
        if (!this.isDestroying)
        {
            this.isDestroying = true;
            var sequence = DOTween.Sequence();
            sequence.Append(
                this.transform.DOLocalMove(toPos, duration, false).SetEase(easeType));
            // Order: the move finishes, then the shroud fades out, then the object is destroyed,
            // and only after that does the caller's callback run.
            sequence.AppendCallback(delegate()
            {
                HDShroudView.FadeOut(delegate()
                {
                    Destroy(this.gameObject);
                    if (callback != null)
                        callback();
                });
            });
        }
    }

    protected void HidePopUpSimple(TweenCallback callback = null)
    {
        if (!this.isDestroying)
        {
            this.isDestroying = true;
            var sequence = DOTween.Sequence();
            // The sequence holds only the callback, so the shroud fade-out and destroy start
            // without any movement.
            sequence.AppendCallback(delegate()
            {
                HDShroudView.FadeOut(delegate()
                {
                    Destroy(this.gameObject);
                    if (callback != null)
                        callback();
                });
            });
        }
    }

    //计算界面大小. 不同分辨率下的大小变换.
    public virtual void UseLandscapeLayout()
    {
        this.AdjustLayout();
    }

    public virtual void UsePortraitLayout()
    {
        this.AdjustLayout();
    }

    public virtual void AdjustLayout()
    {
        //取大小
        var rect = (this.transform as RectTransform).rect;
        var mainCanvasRect = this.mainCanvas.GetComponent<RectTransform>().rect;
        // A zero-sized rect takes the canvas size instead, which keeps the divisions below from
        // dividing by zero.
        if (rect.size == Vector2.zero)
            rect.size = mainCanvasRect.size;

        var scale = 1f;
        if (alignType == AlignType.ONE)
        {
            scale = 1;
        }
        else if (alignType == AlignType.CENTER)
        {
            // CENTER fills 80% of the canvas height. For example, a canvas 1920 high and a popup
            // 1200 high give 1536 / 1200 = 1.28.
            scale = mainCanvasRect.height * 0.8f / rect.height;
        }
        else if (alignType == AlignType.LEFT || alignType == AlignType.RIGHT)
        {
            scale = mainCanvasRect.height / rect.height;
        }
        else if (alignType == AlignType.LEFT_AND_RIGHT)
        {
            // At least 400 units or 40% of the canvas height. On a 1920 × 1080 canvas with a popup
            // 300 high: max(400, 432) / 300 = 1.44. The canvas is then 1333.3 local units wide, so
            // a 900-wide background leaves sides 216.7 wide, placed at ±558.3.
            scale = Mathf.Max(400f, mainCanvasRect.height * 0.4f) / rect.height;
            var mainCanvasWidth = mainCanvasRect.width / scale;

            // Requires a child named "Background" that has "Left Side" and "Right Side" children.
            var background = this.transform.Find("Background").gameObject;
            var backgroundWidth = background.GetComponent<RectTransform>().rect.width;

            var leftSide = background.transform.Find("Left Side").gameObject;
            var rightSide = background.transform.Find("Right Side").gameObject;

            var sideWidth = (mainCanvasWidth - backgroundWidth) / 2;

            leftSide.GetComponent<RectTransform>().sizeDelta = new Vector2(sideWidth, rect.height);
            rightSide.GetComponent<RectTransform>().sizeDelta = new Vector2(sideWidth, rect.height);

            leftSide.transform.localPosition = new Vector3(-(backgroundWidth + sideWidth) * 0.5f, 0, 0);
            rightSide.transform.localPosition = new Vector3((backgroundWidth + sideWidth) * 0.5f, 0, 0);
        }
        else if (alignType == AlignType.STRETCH_HORIZONTALLY)
        {
            scale = Mathf.Max(400f, mainCanvasRect.height * 0.4f) / rect.height;
            // The scale is capped so the popup's width fits inside the canvas. The background is
            // then widened to the full canvas width in local units.
            scale = Mathf.Min(scale, mainCanvasRect.width / rect.width);
            var mainCanvasWidth = mainCanvasRect.width / scale;

            var background = this.transform.Find("Background").gameObject;
            background.GetComponent<RectTransform>().sizeDelta = new Vector2(mainCanvasWidth, rect.height);
        }
        else if (alignType == AlignType.MAIN_MENU)
        {
            // In landscape the main menu is drawn 1.5 times larger than the height fit.
            if (Utils.IsLandscape())
                scale = mainCanvasRect.height * 1f / rect.height * 1.5f;
            else
                scale = mainCanvasRect.height * 1f / rect.height;

            foreach (var scrollRect in this.transform.GetComponentsInChildren<ScrollRect>())
            {
                // Scroll viewports get the canvas height in local units, so after scaling they
                // span the full screen height.
                scrollRect.viewport.sizeDelta = new Vector2(scrollRect.viewport.sizeDelta.x, mainCanvasRect.height / scale);
            }
        }

        this.transform.localScale = Vector3.one * scale;
    }

    protected void SetGemMeterVisible(bool value = true)
    {
        if (this.gemMeterView != null)
        {
            this.gemMeterView.SetVisible(value);
        }
    }

    protected void GemMeterExecutePendingAnimationIfAny()
    {
        // Looks the gem meter up again if init found none, or if init has not run.
        if (gemMeterView == null)
        {
            this.gemMeterView = FindObjectOfType<GemMeterView>();
        }

        if (this.gemMeterView != null)
        {
            this.gemMeterView.ExecutePendingAnimationIfAny();
        }
    }

    protected override void OnDestroy()
    {
        // A popup destroyed while it is not on top leaves the stack unchanged.
        if (this.popups != null && this.popups.Count > 0 && this.popups.Peek() == this)
        {
            this.popups.Pop();
        }

        base.OnDestroy();
    }

    public void SetOnCancel(TweenCallback callback)
    {
        this.onCancel = callback;
    }
}
