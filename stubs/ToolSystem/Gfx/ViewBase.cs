// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): ViewBase, a node of a layout's view tree
// and its animation, visibility, colour and position. Nothing is drawn. A view belongs to an object of the
// engine's tree; its ID is that object's name without the " (ViewType)" the layout tool appends. A named
// animation lasts AnimSeconds of simulated time; a frame animation lasts its frames at FramesPerSecond.
// A "go, stop" animation plays go once and then holds stop; a loop never ends.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace ToolSystem.Gfx
{
    public abstract class ViewBase
    {
        /// <summary>How long a named animation plays, in simulated seconds.</summary>
        public const float AnimSeconds = 0.5f;
        /// <summary>The layout tool's frame rate, for the frame animations.</summary>
        public const int FramesPerSecond = 30;

        internal readonly GameObject m_Owner;
        readonly ViewTransformData m_Transform;
        Color m_Color = Color.white;

        string m_Go = "", m_Stop = "";
        int m_FromFrame, m_ToFrame;
        bool m_ByFrame, m_Loop;
        float m_Start, m_Length;

        internal ViewBase(GameObject owner)
        {
            m_Owner = owner;
            m_Transform = new ViewTransformData(owner);
            var graphic = owner != null ? owner.GetComponent<Graphic>() : null;
            if (graphic != null) m_Color = graphic.color;
        }

        /// <summary>The view's name in the layout: the object's name without " (ViewType)" or "(Clone)".</summary>
        public string ID => m_Owner == null ? "" : Regex.Replace(m_Owner.name, @"(\(Clone\))+$|\s*\([A-Za-z]+\)(\(Clone\))*$", "");

        /// <summary>Whether the view is shown. Only kept: the stand-in draws nothing.</summary>
        public bool enabled { get; set; } = true;

        /// <summary>The view's colour; it is handed on to the graphics (Text, Image, RawImage) of the view's object.</summary>
        public Color Col
        {
            get => m_Color;
            set
            {
                m_Color = value;
                if (m_Owner != null)
                    foreach (var g in m_Owner.GetComponents<Graphic>()) g.color = value;
            }
        }

        public void SetColor(Color color) => Col = color;

        /// <summary>The view's placement; X and Y are the anchored position of the view's object.</summary>
        public ViewTransformData TransformData => m_Transform;
        public float X { get => m_Transform.X; set => m_Transform.X = value; }
        public float Y { get => m_Transform.Y; set => m_Transform.Y = value; }

        /// <summary>The animation shown now: the "go" part while it plays, then the "stop" part (null for a frame animation).</summary>
        public string AnimName => m_ByFrame ? null : Elapsed() < m_Length ? m_Go : m_Stop;
        /// <summary>The frame shown now, for a frame animation.</summary>
        public int AnimFrame
        {
            get
            {
                if (!m_ByFrame) return 0;
                int span = m_ToFrame - m_FromFrame;
                int done = (int)Math.Round(Elapsed() * FramesPerSecond);
                if (m_Loop) return span == 0 ? m_FromFrame : m_FromFrame + Math.Sign(span) * (done % (Math.Abs(span) + 1));
                return Math.Abs(done) >= Math.Abs(span) ? m_ToFrame : m_FromFrame + Math.Sign(span) * done;
            }
        }

        /// <summary>Plays the animation once and holds its end.</summary>
        public void StartAnimGoStop(string name) => StartAnimGoStop(name, name);
        /// <summary>Plays go once, then holds stop.</summary>
        public void StartAnimGoStop(string go, string stop) => Begin(go, stop, false);
        /// <summary>Plays go once, then loops loop until another animation starts.</summary>
        public void StartAnimLoop(string go, string loop) => Begin(go, loop, true);
        /// <summary>Plays the view's default animation once.</summary>
        public void StartAnimDefault() => StartAnimGoStop("default");
        /// <summary>Plays the frames from..to once and holds the last.</summary>
        public void StartAnimGoStopFrame(int from, int to) => BeginFrames(from, to, false);
        /// <summary>Plays the frames from..to over and over.</summary>
        public void StartAnimLoopFrame(int from, int to) => BeginFrames(from, to, true);

        /// <summary>True while an animation plays: a one-shot for its length, a loop always.</summary>
        public bool IsPlaying() => m_Loop || Elapsed() < m_Length;

        void Begin(string go, string stop, bool loop)
        {
            m_Go = go ?? "";
            m_Stop = stop ?? "";
            m_ByFrame = false;
            m_Loop = loop;
            m_Start = Time.time;
            m_Length = AnimSeconds;
        }

        void BeginFrames(int from, int to, bool loop)
        {
            m_ByFrame = true;
            m_FromFrame = from;
            m_ToFrame = to;
            m_Loop = loop;
            m_Start = Time.time;
            m_Length = Math.Abs(to - from) / (float)FramesPerSecond;
        }

        /// <summary>Seconds since the animation started, rounded so that 30 frames make exactly one second.</summary>
        float Elapsed() => (float)Math.Round(Time.time - m_Start, 4);
    }

    /// <summary>A view's placement. X and Y are the anchored position of the view's object (kept here when it has
    /// none); the centre (pivot) and the move offset are only kept.</summary>
    public sealed class ViewTransformData
    {
        readonly GameObject m_Owner;
        float m_X, m_Y;

        internal ViewTransformData(GameObject owner) { m_Owner = owner; }

        RectTransform Rect => m_Owner != null ? m_Owner.transform as RectTransform : null;

        public float X
        {
            get => Rect != null ? Rect.anchoredPosition.x : m_X;
            set { m_X = value; if (Rect != null) Rect.anchoredPosition = new Vector2(value, Rect.anchoredPosition.y); }
        }
        public float Y
        {
            get => Rect != null ? Rect.anchoredPosition.y : m_Y;
            set { m_Y = value; if (Rect != null) Rect.anchoredPosition = new Vector2(Rect.anchoredPosition.x, value); }
        }
        public float CenterX { get; set; }
        public float CenterY { get; set; }
        public float MoveX { get; set; }
        public float MoveY { get; set; }
    }
}
