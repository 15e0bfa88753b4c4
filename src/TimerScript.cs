/*
 * Counts down from SetTime and shows progress on a masked gauge. Update lowers _counter only in
 * PLAY, and when it reaches zero it stops and calls OnTimerEnd once. Every frame, in any state,
 * Update also widens the RectMask2D right padding by the elapsed fraction and switches the gauge
 * textures once _counter is at or below ChangeTime. StartTimer, Pause and TimerReset set the
 * state, and Start finds the gauge child that Update and ChangeGaugeTextur rely on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TimerScript : MonoBehaviour
{
    private enum STATE { STOP, PLAY, PAUSE }
    public delegate void TimerDelegate();


    public float ElapsedTime
    {
        // Seconds already used: SetTime 60 with 15 seconds left gives 45.
        get { return SetTime - _counter; }
    }
    public float SetTime;

    [SerializeField]
    private float ChangeTime;

    [SerializeField]
    private RectMask2D MaskCommponent;
    [SerializeField] private List<Texture> NormalTextures;
    [SerializeField] private List<Texture> LessTextures;

    public TimerDelegate OnTimerEnd;

    private float _counter;
    private RectTransform _gauge;
    private float _maskWidth = 648f;

    private STATE _state;

    // Start is called before the first frame update
    void Start()
    {
        _gauge = transform.Find("gauge").GetComponent<RectTransform>();
        // The width read from the gauge replaces the default of 648.
        _maskWidth = _gauge.sizeDelta.x;

        if (!MaskCommponent)
        {
            MaskCommponent = _gauge.GetComponent<RectMask2D>();
        }
        TimerReset();//タイマー処理が終了している
    }

    // Update is called once per frame
    void Update()
    {
        if (_state == STATE.PLAY)
        {
            _counter -= Time.deltaTime;

            if (_counter <= 0.0f)
            {
                //終了

                _state = STATE.STOP;
                if (OnTimerEnd != null) OnTimerEnd();
            }
        }
        // Elapsed fraction: SetTime 60 with 15 seconds left gives 0.75, so padding.z hides 0.75 of
        // the gauge width from the right.
        float ratio = 1 - _counter / SetTime;

        // _counter can drop below zero on the last frame; at or below zero the gauge is shown
        // full, which also replaces the 0/0 result when SetTime is 0.
        ratio = _counter <= 0 ? 1.0f : ratio;

        Vector4 padding = MaskCommponent.padding;
        padding.z = _maskWidth * ratio;

        MaskCommponent.padding = padding;

        ChangeGaugeTextur(_counter <= ChangeTime);
    }

    public void TimerReset()
    {
        _counter = SetTime;
        ChangeGaugeTextur(_counter <= ChangeTime);
        _state = STATE.STOP;
    }

    public void Pause()
    {
        _state = STATE.PAUSE;
    }

    public void StartTimer()
    {
        // From STOP the timer restarts at full time, from PAUSE it resumes with the time that was
        // left, and in PLAY the call does nothing.
        switch (_state)
        {
            case STATE.PLAY:
                break;
            case STATE.STOP:
                _counter = SetTime; //タイマーセット
                _state = STATE.PLAY; //ステート変更
                break;
            case STATE.PAUSE:
                _state = STATE.PLAY;
                break;
        }
    }

    private void ChangeGaugeTextur(bool less)
    {
        List<Texture> textures = less ? LessTextures : NormalTextures;
        for (int i = 0; i < _gauge.childCount; i++)
        {
            RawImage raw = _gauge.GetChild(i).GetComponent<RawImage>();
            string name = raw.name;
            // Children named l or r get textures[0] and all others get textures[1], so every child
            // needs a RawImage, and the chosen list needs both entries when both kinds of child
            // exist.
            if (name == "l" || name == "r") raw.texture = textures[0];
            else raw.texture = textures[1];
        }
    }
}
