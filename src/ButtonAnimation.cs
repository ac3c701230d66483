/*
 * Scales and fades a UI button in response to pointer events and to fade calls from other code.
 * Pointer handlers only choose a targetScale as a multiple of initialScale. Update eases the
 * current scale toward that target each frame, at ClickSpeed while pressed and HoverSpeed
 * otherwise. FadeIn and FadeOut set flags that hand each frame to the matching fade step instead,
 * so pointer easing pauses until the fade ends. A fade-in starts from the state FadeInPrep sets
 * up: alpha zero and a shrunken button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Button animation component that provides hover, click and fade animations.
/// Supports animation settings and automatic initial scale resolution.
/// </summary>
public class ButtonAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [Header("References")]
    public RectTransform rectTransform;
    public CanvasGroup canvasGroup;
    
    [Header("Hover")]
    public bool HoverAnimation = true;
    public float HoverSpeed = 4f;
    public float HoverScale = 1.1f;
    
    [Header("Click")]
    public bool ClickAnimation = true;
    public float ClickSpeed = 8f;
    public float ClickScale = 0.9f;

    protected float fadeOutDuration = 0.5f;
    protected float fadeInDuration = 0.5f;
    
    /// <summary>
    /// Every target is a multiple of this scale. For example, a rest scale of 1 becomes 1.1 on
    /// hover and 0.9 on press with the default settings.
    /// </summary>
    protected Vector3 initialScale;
    protected Vector3 targetScale;
    protected bool isHovered = false;
    protected bool isPressed = false;
    protected bool isFadingOut = false;
    protected bool isFadingIn = false;

    // Awake, not Start: a button first shown by SetActive gets OnEnable (and FadeInPrep) before
    // Start, which would otherwise scale it from a zero initialScale.
    protected void Awake()
    {
        initialScale = rectTransform.localScale;
        targetScale = initialScale;
    }

    /// <summary>
    /// Clears pointer state and restores full opacity and input, so a button re-enabled mid-press
    /// or after a fade-out starts plain; a later FadeInPrep then overrides the alpha.
    /// </summary>
    protected void OnEnable()
    {
        isHovered = false;
        isPressed = false;
        targetScale = initialScale;
        
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
    }

    protected void Update()
    {
        if (isFadingIn)
        {
            FadeInUpdate();
            return;
        }

        if (isFadingOut)
        {
            FadeOutUpdate();
            return;
        }
            
        float lerpSpeed = isPressed ? ClickSpeed : HoverSpeed;
        // The lerp factor is frame time times speed, so at 60 fps HoverSpeed 4 closes about 7% of
        // the remaining gap per frame, an approach that slows as it nears the target.
        rectTransform.localScale = Vector3.Lerp(rectTransform.localScale, targetScale, Time.deltaTime * lerpSpeed);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
        if (!isPressed && HoverAnimation)
        {
            targetScale = initialScale * HoverScale;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;
        // While pressed, leaving keeps the click target; OnPointerUp later chooses the size from
        // isHovered.
        if (!isPressed)
        {
            targetScale = initialScale;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isPressed = true;
        if (ClickAnimation)
        {
            targetScale = initialScale * ClickScale;
        }
    }
    
    public void OnPointerUp(PointerEventData eventData)
    {
        isPressed = false;
        targetScale = isHovered && HoverAnimation ? initialScale * HoverScale : initialScale;
    }
    
    public void FadeInPrep()
    {
        if (canvasGroup == null) return;
        
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        rectTransform.localScale = initialScale * 0.75f;
        targetScale = initialScale;
    }

    public void FadeIn(float fadeDuration = 1f)
    {
        isFadingIn = true;
        isFadingOut = false;
        fadeInDuration = fadeDuration;
    }
    
    protected void FadeInUpdate()
    {
        // Dividing by the duration makes alpha change by 1 over fadeInDuration seconds. With 0.5 s
        // and 0.016 s frames, alpha rises 0.032 per frame and reaches 1 after about 31 frames,
        // while scale eases at twice that factor.
        float deltaTime = Time.deltaTime / fadeInDuration;
        
        rectTransform.localScale = Vector3.Lerp(rectTransform.localScale, initialScale, deltaTime * 2f);

        if (canvasGroup != null)
        {
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, 1f, deltaTime);
            
            if (canvasGroup.alpha >= 1f)
            {
                isFadingIn = false;
            }
        }
        else
        {
            // Without a CanvasGroup there is no alpha to wait on, so the fade ends after one scale
            // step.
            isFadingIn = false;
        }
    }

    public void FadeOut(float fadeDuration = 1f)
    {
        isFadingOut = true;
        isFadingIn = false;
        fadeOutDuration = fadeDuration;
    }

    protected void FadeOutUpdate()
    {
        float deltaTime = Time.deltaTime / fadeOutDuration;

        // The 1.2 target stays in targetScale after the fade ends, so Update keeps growing the
        // button toward it until a pointer event or OnEnable resets the target.
        targetScale = initialScale * 1.2f;
        rectTransform.localScale = Vector3.Lerp(rectTransform.localScale, targetScale, deltaTime * 2f);

        if (canvasGroup != null)
        {
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, 0f, deltaTime);
            
            if (canvasGroup.alpha <= 0f)
            {
                isFadingOut = false;
            }
        }
        else
        {
            isFadingOut = false;
        }
    }
}
