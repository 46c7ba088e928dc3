using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scroll view whose rows come from two callbacks: OnGetItemCount gives the number of entries and
/// OnUpdateItem fills the row object of one entry. Rows are made from the item prefab as the count
/// grows and kept; rows past the count are hidden.
/// </summary>
public class DDDScrollView : MonoBehaviour
{
    [SerializeField] private UIScrollView m_ScrollView = null;
    [SerializeField] private UIGrid m_Grid = null;
    //아이템 프리팹 경로
    [SerializeField] private string m_ItemPath = string.Empty;

    public Action<int, GameObject> OnUpdateItem;
    public Func<int> OnGetItemCount;

    private List<DDDScrollViewItem> m_Items = new List<DDDScrollViewItem>();
    private int m_Count;

    public UIScrollView GetScrollView()
    {
        return m_ScrollView;
    }

    /// <summary>
    /// Fills the rows and moves the view back to the first one.
    /// </summary>
    public void Init()
    {
        Refresh2();

        if (m_ScrollView != null)
        {
            m_ScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Refills every row from the callbacks, keeping the view where it is.
    /// </summary>
    public void Refresh2()
    {
        m_Count = OnGetItemCount != null ? OnGetItemCount() : 0;
        GameObject content = m_Grid != null ? m_Grid.gameObject : gameObject;

        for (int i = m_Items.Count; i < m_Count; i++)
        {
            DDDScrollViewItem item = new DDDScrollViewItem();
            item.m_Index = i;
            item.m_GameObject = Global.Manager.Resource.LoadUiResource(m_ItemPath);
            Global.Manager.UI.Util.SetChild(content, item.m_GameObject);
            m_Items.Add(item);
        }

        for (int i = 0; i < m_Items.Count; i++)
        {
            GameObject go = m_Items[i].m_GameObject;
            go.SetActive(i < m_Count);

            if (i < m_Count && OnUpdateItem != null)
            {
                OnUpdateItem(m_Items[i].m_Index, go);
            }
        }

        if (m_Grid != null)
        {
            m_Grid.Reposition();
        }
    }

    /// <summary>
    /// The row showing the entry at index, or null when there is no such entry.
    /// </summary>
    public GameObject GetItem(int index)
    {
        if (index < 0 || index >= m_Count)
        {
            return null;
        }

        return m_Items[index].m_GameObject;
    }
}
