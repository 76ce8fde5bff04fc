using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses views made from one prefab: each call shows one view per item, making more as needed,
/// and hides the views left over.
/// </summary>
public class ObjectPool<T> where T : Component
{
    private readonly T prefab;
    private readonly Transform parent;
    private readonly List<T> views = new List<T>();

    public ObjectPool(T prefab, Transform parent)
    {
        this.prefab = prefab;
        this.parent = parent;
    }

    /// <summary>
    /// Pairs each item, in order, with an active view; the rest are deactivated once the items are
    /// all handed out.
    /// </summary>
    public IEnumerable<KeyValuePair<TItem, T>> ForEach<TItem>(IEnumerable<TItem> items)
    {
        int count = 0;
        foreach (var item in items)
        {
            if (count == views.Count)
            {
                views.Add(Object.Instantiate(prefab, parent));
            }
            views[count].gameObject.SetActive(true);
            yield return new KeyValuePair<TItem, T>(item, views[count]);
            count++;
        }
        for (int i = count; i < views.Count; i++)
        {
            views[i].gameObject.SetActive(false);
        }
    }
}
