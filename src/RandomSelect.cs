using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Weighted random choice: Add each option with its weight, DoSelect picks one.
/// </summary>
public class RandomSelect<T>
{
    List<T> items = new List<T>();
    List<float> weights = new List<float>();
    float total;

    public void Add(float weight, T item)
    {
        if (weight <= 0) { return; }
        items.Add(item);
        weights.Add(weight);
        total += weight;
    }

    /// <summary>
    /// default(T) when nothing was added.
    /// </summary>
    public T DoSelect()
    {
        if (items.Count == 0) { return default(T); }
        float roll = Random.Range(0f, total);
        for (int i = 0; i < items.Count; i++)
        {
            if (roll < weights[i]) { return items[i]; }
            roll -= weights[i];
        }
        return items[items.Count - 1];
    }
}
