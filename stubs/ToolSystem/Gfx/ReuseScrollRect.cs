// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): ReuseScrollRect, a list of items shown in
// a ScrollRectEx, one instance of the item prefab per item, stacked from the top of the scroll view's content.
// Items are added to the data first (AddItemDataOnly) and shown when AddItemUpData is called; ClearItemData
// empties the list and keeps the instances to reuse. Each instance's components that implement
// IReuseScrollItem receive their item's index and data when it is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ToolSystem.Gfx
{
    /// <summary>Implemented by a component of a ReuseScrollRect's item prefab to receive its item.</summary>
    public interface IReuseScrollItem
    {
        void SetItemData(int index, object data);
    }

    public class ReuseScrollRect : MonoBehaviour
    {
        public enum Direction
        {
            Vertical,
        }

        [NonSerialized] ScrollRectEx m_ScrollRect;
        [NonSerialized] GameObject m_ItemPrefab;
        [NonSerialized] readonly List<object> m_Items = new List<object>();
        [NonSerialized] readonly List<GameObject> m_Cells = new List<GameObject>();
        [NonSerialized] int m_Shown;

        public ScrollRectEx isScrollRectEx => m_ScrollRect;

        public void SetScrollRect(ScrollRectEx scrollRect, GameObject itemPrefab, Direction direction)
        {
            m_ScrollRect = scrollRect;
            m_ItemPrefab = itemPrefab;
        }

        public void AddItemDataOnly(object data) => m_Items.Add(data);

        /// <summary>Shows the items added since the last call, below those already shown, and sizes the content to hold them all.</summary>
        public void AddItemUpData()
        {
            var content = m_ScrollRect != null ? m_ScrollRect.content : null;
            if (content == null || m_ItemPrefab == null) return;
            float height = ItemHeight();
            for (int i = m_Shown; i < m_Items.Count; i++)
            {
                GameObject cell;
                if (i < m_Cells.Count)
                {
                    cell = m_Cells[i];
                    cell.SetActive(true);
                }
                else
                {
                    cell = Instantiate(m_ItemPrefab, content);
                    m_Cells.Add(cell);
                }
                var rect = cell.transform as RectTransform;
                if (rect != null) rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -i * height);
                foreach (var item in cell.GetComponents<IReuseScrollItem>()) item.SetItemData(i, m_Items[i]);
            }
            m_Shown = m_Items.Count;
            content.sizeDelta = new Vector2(content.sizeDelta.x, m_Items.Count * height);
        }

        /// <summary>Empties the list; the instances are hidden and reused for the next items.</summary>
        public void ClearItemData()
        {
            m_Items.Clear();
            m_Shown = 0;
            m_Cells.RemoveAll(c => c == null);
            foreach (var cell in m_Cells) cell.SetActive(false);
            if (m_ScrollRect != null && m_ScrollRect.content != null) m_ScrollRect.content.sizeDelta = new Vector2(m_ScrollRect.content.sizeDelta.x, 0f);
        }

        float ItemHeight() => m_ItemPrefab.transform is RectTransform r ? r.sizeDelta.y : 0f;
    }
}
