using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Binary heap of objects ordered by a comparer: Pop returns the element the comparer ranks
/// greatest (PathFinder's NodeComparer ranks the cheapest node greatest). Indexing and enumeration
/// go over the storage order, which is not sorted.
/// </summary>
public class Heap : IEnumerable
{
    private List<object> mItems = new List<object>();
    private IComparer mComparer;

    public Heap(IComparer comparer)
    {
        mComparer = comparer;
    }

    public int Count
    {
        get { return mItems.Count; }
    }

    public object this[int index]
    {
        get { return mItems[index]; }
    }

    public void Add(object item)
    {
        Push(item);
    }

    public void Push(object item)
    {
        mItems.Add(item);
        SiftUp(mItems.Count - 1);
    }

    /// <summary>
    /// Removes and returns the greatest element; null when empty.
    /// </summary>
    public object Pop()
    {
        if (mItems.Count == 0)
        {
            return null;
        }

        object top = mItems[0];
        RemoveAt(0);
        return top;
    }

    /// <summary>
    /// Removes the first element equal to item; a null or absent item changes nothing.
    /// </summary>
    public void Remove(object item)
    {
        if (item != null)
        {
            int index = IndexOfEquals(item);
            if (index != -1)
            {
                RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Index of the first element that Equals item, or -1.
    /// </summary>
    public int IndexOfEquals(object item)
    {
        for (int i = 0; i < mItems.Count; i++)
        {
            if (item.Equals(mItems[i]))
            {
                return i;
            }
        }
        return -1;
    }

    public void Clear()
    {
        mItems.Clear();
    }

    public IEnumerator GetEnumerator()
    {
        return mItems.GetEnumerator();
    }

    private void RemoveAt(int index)
    {
        int last = mItems.Count - 1;
        mItems[index] = mItems[last];
        mItems.RemoveAt(last);

        if (index < mItems.Count)
        {
            SiftDown(index);
            SiftUp(index);
        }
    }

    private void SiftUp(int index)
    {
        while (index > 0)
        {
            int parent = (index - 1) / 2;
            if (mComparer.Compare(mItems[index], mItems[parent]) <= 0)
            {
                break;
            }
            Swap(index, parent);
            index = parent;
        }
    }

    private void SiftDown(int index)
    {
        while (true)
        {
            int left = index * 2 + 1;
            int right = left + 1;
            int largest = index;

            if (left < mItems.Count && mComparer.Compare(mItems[left], mItems[largest]) > 0)
            {
                largest = left;
            }
            if (right < mItems.Count && mComparer.Compare(mItems[right], mItems[largest]) > 0)
            {
                largest = right;
            }
            if (largest == index)
            {
                break;
            }
            Swap(index, largest);
            index = largest;
        }
    }

    private void Swap(int a, int b)
    {
        object temp = mItems[a];
        mItems[a] = mItems[b];
        mItems[b] = temp;
    }
}
