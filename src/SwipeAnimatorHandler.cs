/*
 * Lets the user drag a card sideways while a swipe animation follows the drag: OnDrag moves the
 * card, and UpdateSwipeAnimation turns the horizontal distance into a paused normalized time of
 * the right or left state. On release, OnEndDrag either finishes the swipe from that point with
 * PlayAndResume and raises OnSwipeDetected with Right or Left, or rewinds it through
 * PlaySwipeDelta and DragEnd, which raise Cancel. The flags _isAnimating, _isThinking, _isHeld,
 * _swipeDetected and _isPush are shared by every handler and block input while an animation runs
 * or while thinking is set. PlaySwipeAnimation plays a full swipe without any drag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SwipeAnimatorHandler : MonoBehaviour, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    RectTransform _rectTransform;
    Vector2 _originalPosition;
    Quaternion _originalRotation;
    /// <summary>
    /// Gap between the card's anchored position and the pointer when the drag starts, so the card
    /// keeps its grab point instead of jumping under the pointer.
    /// </summary>
    Vector2 _offset;

    [SerializeField] Animator _swipeAnimator;
    /// <summary>
    /// Horizontal drag distance, in parent-local units, that maps to the full 0..1 range before it
    /// is scaled and capped.
    /// </summary>
    [SerializeField] float _disappearDistance = 600f;


    [SerializeField] string _swipeRightState = "SwipeRight";
    [SerializeField] string _swipeLeftState = "SwipeLeft";
    [SerializeField] string _idleState = "Idle";

    // スワイプ方向を定義
    public enum SwipeDirection { None, Left, Right ,Cancel}

    EventTrigger _eventTrigger;
    /// <summary>
    /// _lastNormalized and _lastDeltaX keep the last drag frame's values for OnEndDrag, and
    /// _previousNormalized keeps the frame before, which gives PlaySwipeDelta a per-frame change.
    /// </summary>
    float _lastNormalized = 0f;
    float _lastDeltaX  = 0f;
    float _previousNormalized = 0f;

    [SerializeField] Image _image;
    [SerializeField] Sprite[] _sprites;

    bool _isPush = false;
    bool _isAnimating = false;
    bool _isThinking = false;

    //押しっぱなしの壊れ防止
    bool _swipeDetected = false;
    /// <summary>
    /// Set when a committed swipe starts and cleared by PlayAndResume or DragEnd; OnDrag ignores
    /// input while it is set.
    /// </summary>
    bool _isHeld = false;

    //アニメーション発動値
    float animationOccurrenceValue = 0.5f;

    /// <summary>
    /// Listeners get None on every drag frame, Right or Left when a swipe commits, and Cancel when
    /// a committed swipe finishes or a drag is abandoned.
    /// </summary>
    public event Action<SwipeDirection> OnSwipeDetected;

    void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _eventTrigger = GetComponent<EventTrigger>();
        _originalPosition = _rectTransform.anchoredPosition;
        _originalRotation = _rectTransform.rotation;
        _image = GetComponent<Image>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (_isAnimating || _isThinking) return;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _rectTransform.parent as RectTransform, eventData.position, eventData.pressEventCamera, out var localPoint))
        {
            _offset = _rectTransform.anchoredPosition - localPoint;
            // The start position is captured again on each drag, so DragEnd and OnPointerUp return
            // the card to where this drag began.
            _originalPosition = _rectTransform.anchoredPosition;
        }
    }


    public void OnDrag(PointerEventData eventData)
    {
        if (_isAnimating || _swipeDetected || _isThinking || _isHeld) return;


        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _rectTransform.parent as RectTransform, eventData.position, eventData.pressEventCamera, out var localPoint))
        {
            _rectTransform.anchoredPosition = localPoint + _offset;

            float deltaX = _rectTransform.anchoredPosition.x - _originalPosition.x;

            // ドラッグフレーム開始 ― まず古い通知を必ず破棄
            OnSwipeDetected?.Invoke(SwipeDirection.None);
            UpdateSwipeAnimation(deltaX, eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (_isPush || _isAnimating || _isThinking) return;

        // normalized is capped at exactly animationOccurrenceValue, so this passes only once the
        // drag has reached the cap, which takes about 267 units with the default 600.
        if (_lastNormalized >= animationOccurrenceValue && !_isHeld)
        {
            _isHeld = true;
            _swipeDetected = true;       // ← 先にセット
            _isAnimating = true;         // ★ここで止めることで値が変わらなくなる

            // Input through the EventTrigger stays off until PlayAndResume turns it back on.
            _eventTrigger.enabled = false;



            // ここで正規化位置から続きを再生
            if (_lastDeltaX > 0)
            {
                // The coroutine runs up to its first wait before the event below fires, so the
                // animator is already playing when listeners receive Right.
                StartCoroutine(PlayAndResume(_swipeRightState, _lastNormalized));
                OnSwipeDetected?.Invoke(SwipeDirection.Right);
            }
            else
            {
                StartCoroutine(PlayAndResume(_swipeLeftState, _lastNormalized));
                OnSwipeDetected?.Invoke(SwipeDirection.Left);
            }
        }
        else //アニメーション発動前にボタンを離した場合
        {
            //速度から判定してアニメーションを計算

            if (_lastDeltaX > 0)
            {
                StartCoroutine(PlaySwipeDelta(_swipeRightState, _lastNormalized, _previousNormalized));
            }
            else if (_lastDeltaX < 0)
            {
                StartCoroutine(PlaySwipeDelta(_swipeLeftState, _lastNormalized, _previousNormalized));
            }
            else
            {
                DragEnd();
            }
        }

    }

    void UpdateSwipeAnimation(float deltaX, PointerEventData eventData)
    {
        if (_swipeDetected) return;

        _previousNormalized = _lastNormalized;
        
        // 0～1に正規化
        float normalized = Mathf.Pow(Mathf.Clamp01(Mathf.Abs(deltaX) / _disappearDistance),0.5f);
        // Example: deltaX 150 gives 150/600 = 0.25, whose square root is 0.5, times 0.75 = 0.375;
        // the cap of 0.5 is reached from about |deltaX| 267, since (267/600)^0.5 × 0.75 ≈ 0.5.
        normalized *= 0.75f;
        if(normalized >=  animationOccurrenceValue)
        {
            normalized = animationOccurrenceValue;
        }
        _lastNormalized = normalized;
        _lastDeltaX = deltaX;

        Debug.Log($"正規化：{_lastNormalized}");

        // A deltaX of exactly 0 takes the left branch. Sprite 1 marks a committed right swipe,
        // sprite 2 a committed left swipe, and sprite 0 the normal card.
        if (deltaX > 0)
        {
            _swipeAnimator.Play(_swipeRightState, 0, normalized);
            // Speed 0 freezes the state at the chosen normalized time, so the pose follows the
            // finger instead of playing on.
            _swipeAnimator.speed = 0;
            if(_lastNormalized >=  animationOccurrenceValue)
            {
                _image.sprite = _sprites[1];
            }
            else
            {
                _image.sprite = _sprites[0];
            } 
        }
        else
        {
            _swipeAnimator.Play(_swipeLeftState, 0, normalized);
            _swipeAnimator.speed = 0;
            if(_lastNormalized >=  animationOccurrenceValue)
            {
                _image.sprite = _sprites[2];
            }
            else
            {
                _image.sprite = _sprites[0];
            } 
        }
    }

    IEnumerator PlayAndResume(string stateName, float normalizedStart)
    {

        // ステートを現在の正規化位置から再生する
        _swipeAnimator.Play(stateName, 0, normalizedStart);

        // 今フレームでステートが切り替わるように speed を 1 に
        _swipeAnimator.speed = 1f;

        // クリップの残り時間だけ待つ
        var clipLength = GetAnimationClipLength(stateName);

        // Only the rest of the clip is waited for: a 1 s clip resumed at 0.5 waits 0.5 s.
        yield return new WaitForSeconds(clipLength * (1f - normalizedStart));
        Debug.Log("アニメーション終了からドラッグ解除処理");
        _isAnimating = false;  
        _swipeDetected = false;

        // アニメーション終了 — 通常テクスチャへ戻す
        _image.sprite = _sprites[0];

        _lastNormalized = 0f;
        _lastDeltaX = 0f;

        // Cancel marks the end of the committed swipe; the trigger and _isHeld are released last,
        // so a new drag starts only after this cleanup.
        OnSwipeDetected?.Invoke(SwipeDirection.Cancel);

        _eventTrigger.enabled = true;

        _isHeld = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (_isAnimating || _isThinking) return;

        // This only snaps the card and sprite back; _isHeld and the stored drag values are reset
        // by the end-drag path.
        _rectTransform.anchoredPosition = _originalPosition;
        Debug.Log("OnPointerUp 呼ばれた");
        _swipeAnimator.Play(_idleState, 0, 0f);
        _image.sprite = _sprites[0];
    }

    //Headerのボタンから呼び出す用
    public void PlaySwipeAnimation(bool isLearned)
    {
        if (isLearned)
        {
            // Uses the same sprites as a committed drag: 1 for learned (right) and 2 for not
            // learned (left).
            StartCoroutine(PlayAndResetAnimation(_swipeRightState, _sprites[1]));
        }
        else
        {
            StartCoroutine(PlayAndResetAnimation(_swipeLeftState, _sprites[2]));
        }
    }

    IEnumerator PlayAndResetAnimation(string stateName, Sprite sprite)
    {

        // A call made while a header swipe is still playing is ignored.
        if (_isPush) yield break;

        _isPush = true;
        _isAnimating = true;


        // IsReset is cleared here and set again by RevertDefaultPos; the card is not moved back
        // when this coroutine ends, and RevertDefaultPos does that.
        _swipeAnimator.SetBool("IsReset", false);

        Debug.Log("再生ステート：" + stateName);

        _image.sprite = sprite;

        _swipeAnimator.speed = 1f;
        _swipeAnimator.Play(stateName);

        float clipLength = GetAnimationClipLength(stateName);

        // Waits for the whole clip, because this animation starts from the state's beginning
        // rather than from a drag position.
        yield return new WaitForSeconds(clipLength);

        _isPush = false;
        _isAnimating = false;
        _swipeDetected = false;
        if (_sprites.Length > 0)
        {
            _image.sprite = _sprites[0];
        }
        Debug.Log("アニメーション終了");
    }

    public void RevertDefaultPos()
    {
        _swipeAnimator.SetBool("IsReset", true);
        _swipeAnimator.Play(_idleState, 0, 0f);
        _rectTransform.anchoredPosition = _originalPosition;
        _rectTransform.rotation = _originalRotation;
    }

    public bool IsCardAnimation()
    {
        return _isAnimating;
    }

    /// <summary>
    /// Matches clip names against the state name, so it finds a length only when the clip has the
    /// same name as the state, and returns 0.5 s otherwise.
    /// </summary>
    float GetAnimationClipLength(string stateName)
    {
        // RuntimeAnimatorController から、指定した名前のクリップを探し
        // その Length を返す
        var controller = _swipeAnimator.runtimeAnimatorController;
        foreach (var clip in controller.animationClips)
        {
            if (clip.name == stateName)
            {
                // クリップの総再生時間（秒単位）
                return clip.length;
            }
        }
        // 見つからなければ安全な既定値を返す
        return 0.5f;
    }

    public void SetIsThinking(bool setBool)
    {
        // While this is true, the drag, end-drag and pointer-up handlers return at once.
        _isThinking = setBool;
    }

    /// <summary>
    /// Shared end of an abandoned drag: it clears the stored drag values, returns to idle at the
    /// position where the drag began, restores speed 1 and raises Cancel.
    /// </summary>
    void DragEnd()
    {
        _image.sprite = _sprites[0];
        _lastNormalized = 0f;
        _lastDeltaX = 0f;

        _swipeAnimator.Play(_idleState, 0, 0f);
        _rectTransform.anchoredPosition = _originalPosition;
        _swipeAnimator.speed = 1f; // 念のため
        OnSwipeDetected?.Invoke(SwipeDirection.Cancel);

        _isHeld = false;
    }

    IEnumerator PlaySwipeDelta(string stateName, float lastNormalized,float previousNormalized)
    {
        // Extrapolates by half of the last frame's change: last 0.4 and previous 0.3 give 0.05, so
        // the rewind starts from 0.45.
        float deltaNormalized = (lastNormalized - previousNormalized) * 0.5f;
        Debug.Log($"移動量差分：{deltaNormalized}");
        float startNorm = lastNormalized;
        float endTime = Mathf.Clamp01(startNorm + deltaNormalized);

        // 巻き戻しにかける時間（秒）
        float rewindDuration = 0.05f;
        float startTimestamp = Time.time;

        // Lerp で endTime → 0 に戻していく
        while (true)
        {
            // t goes from 0 to 1 over 0.05 s of game time; the loop body runs once before the
            // first check and then once per frame.
            float t = Mathf.Clamp01((Time.time - startTimestamp) / rewindDuration);
            float currentNorm = Mathf.Lerp(endTime, 0f, t);
            _swipeAnimator.Play(stateName, 0, currentNorm);
            _swipeAnimator.speed = 0;
            if (t >= 1f) break;
            yield return null;
        }

        // 最後にきちんと 0f にしておく
        _swipeAnimator.Play(stateName, 0, 0f);
        _swipeAnimator.speed = 0;

        DragEnd();
    }
}
