/*
 * Picks one added item at random with a chance proportional to its weight, by drawing a point
 * within the summed weight and walking the weights until the point is used up.
 */
using System.Collections.Generic;

namespace CalmeRel
{
    /// <summary>
    /// Weighted random pick among the added events.
    /// </summary>
    public class Dice<T>
    {
        private List<T> _items = new List<T>();
        private List<float> _weights = new List<float>();
        private float _totalWeight;

        public void AddEvent(T item, float weight)
        {
            // An event without weight can never come up.
            if (weight <= 0f)
            {
                return;
            }

            _items.Add(item);
            _weights.Add(weight);
            _totalWeight += weight;
        }

        public void Reset()
        {
            _items.Clear();
            _weights.Clear();
            _totalWeight = 0f;
        }

        public T ThrowDice()
        {
            if (_items.Count == 0)
            {
                return default(T);
            }

            // Weights 1 and 3 give a total of 4; a point of 2.5 drops to 1.5 after the first
            // weight and to -1.5 after the second, so the second item is picked, as for any point
            // from 1 up to 4.
            float point = UnityEngine.Random.Range(0f, _totalWeight);
            for (int n = 0; n < _items.Count; ++n)
            {
                point -= _weights[n];
                if (point < 0f)
                {
                    return _items[n];
                }
            }

            // The point was exactly the total.
            return _items[_items.Count - 1];
        }
    }
}
