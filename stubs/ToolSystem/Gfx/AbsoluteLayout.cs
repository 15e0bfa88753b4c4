// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): AbsoluteLayout, a view holding child views.
// Its children are the views of the nearest objects below its own that carry a UguiInfoComponent, in the
// order of the engine's tree; the "All" calls reach the view and every view below it.
using System.Collections.Generic;
using UnityEngine;

namespace ToolSystem.Gfx
{
    public class AbsoluteLayout : ViewBase
    {
        internal AbsoluteLayout(GameObject owner) : base(owner) { }

        public int viewCount => Children().Count;
        public ViewBase this[int index] => Children()[index];

        public void StartAllAnimGoStop(string name) { foreach (var v in All()) v.StartAnimGoStop(name); }
        public void StartAllAnimGoStop(string go, string stop) { foreach (var v in All()) v.StartAnimGoStop(go, stop); }
        public void StartAllAnimLoop(string go, string loop) { foreach (var v in All()) v.StartAnimLoop(go, loop); }
        public void StartAllAnimGoStopFrame(int from, int to) { foreach (var v in All()) v.StartAnimGoStopFrame(from, to); }

        /// <summary>True while this view or any view below it plays.</summary>
        public bool IsPlayingAll()
        {
            foreach (var v in All()) if (v.IsPlaying()) return true;
            return false;
        }

        List<ViewBase> Children()
        {
            var found = new List<ViewBase>();
            if (m_Owner != null) Collect(m_Owner.transform, found);
            return found;
        }

        static void Collect(Transform parent, List<ViewBase> found)
        {
            foreach (Transform child in parent)
            {
                if (!child) continue;
                var info = child.GetComponent<UguiInfoComponent>();
                if (info != null) found.Add(info.View);
                else Collect(child, found);
            }
        }

        List<ViewBase> All()
        {
            var all = new List<ViewBase> { this };
            foreach (var child in Children())
            {
                if (child is AbsoluteLayout layout) all.AddRange(layout.All());
                else all.Add(child);
            }
            return all;
        }
    }
}
