using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Recycling list for a scroll view: the children of this object are the pooled rows. The rows are
/// laid out one itemSize apart and bound to list entries through onInitializeItem; the first row
/// shows entry firstIndex, so moving the view moves firstIndex and rebinds the same rows.
/// </summary>
public class EFUIWrapContent : MonoBehaviour
{
    /// <summary>
    /// wrapIndex is the row's place among the children, realIndex the list entry it now shows.
    /// </summary>
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

    /// <summary>
    /// Distance between two rows, in pixels.
    /// </summary>
    public int itemSize = 100;

    /// <summary>
    /// Rows run left to right when set, top to bottom otherwise.
    /// </summary>
    public bool horizontal = false;

    public int minIndex = 0;
    public int maxIndex = 0;

    public OnInitializeItem onInitializeItem;

    private int firstIndex = 0;
    private List<Transform> rows = new List<Transform>();

    /// <summary>
    /// Overrides the previous range with entries 0 to count - 1.
    /// </summary>
    public void SetMinMaxIndex(int count)
    {
        minIndex = 0;
        maxIndex = count - 1;
    }

    /// <summary>
    /// Moves the view back to the first entry.
    /// </summary>
    public void ResetClipping()
    {
        MoveTo(minIndex);
    }

    /// <summary>
    /// Takes the current children as the rows, in sibling order, inactive ones included, then lays
    /// them out and binds each of them.
    /// </summary>
    public void SortBasedOnScrollMovement()
    {
        rows.Clear();
        for (int i = 0; i < transform.childCount; i++)
        {
            rows.Add(transform.GetChild(i));
        }

        WrapContent();
    }

    /// <summary>
    /// Moves the view so the entry at index sits in the middle row, as far as the range allows.
    /// While every entry has a row of its own the view stays put and nothing is rebound.
    /// </summary>
    public void SetFocusToCenter(int index)
    {
        int last = Mathf.Max(minIndex, maxIndex - rows.Count + 1);
        MoveTo(Mathf.Clamp(index - rows.Count / 2, minIndex, last));
    }

    private void MoveTo(int first)
    {
        if (first == firstIndex)
        {
            return;
        }

        firstIndex = first;
        WrapContent();
    }

    private void WrapContent()
    {
        for (int i = 0; i < rows.Count; i++)
        {
            if (rows[i] == null)
            {
                continue;
            }

            int realIndex = firstIndex + i;
            rows[i].localPosition = horizontal ? new Vector3(realIndex * itemSize, 0f, 0f) : new Vector3(0f, -realIndex * itemSize, 0f);

            if (onInitializeItem != null)
            {
                onInitializeItem(rows[i].gameObject, i, realIndex);
            }
        }
    }
}
