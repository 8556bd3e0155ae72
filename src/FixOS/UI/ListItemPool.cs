/*
 * Keeps inactive rows in stacks keyed by prefab instance id. Rent pops a stored row or
 * instantiates a new one under this transform, stamping it with this pool and key so that Return
 * pushes it back onto the same stack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FixOS.UI
{
    // Per-Transform pool for ListItemView prefabs.
    // Rows are reused instead of destroyed and re-instantiated on every refresh.
    [DisallowMultipleComponent]
    public sealed class ListItemPool : MonoBehaviour
    {
        private readonly Dictionary<int, Stack<ListItemView>> _available = new Dictionary<int, Stack<ListItemView>>();

        public ListItemView Rent(ListItemView prefab)
        {
            int key = prefab.GetInstanceID();
            if (!_available.TryGetValue(key, out Stack<ListItemView> stack))
            { _available[key] = stack = new Stack<ListItemView>(); }
            // A reused row stays inactive here; ListViewUtility.Create activates it after renting.
            ListItemView row = stack.Count > 0 ? stack.Pop() : Instantiate(prefab, transform);
            row.Pool = this;
            row.PoolKey = key;
            // Moving the row to the last sibling keeps rows in the order they were rented, even
            // when a popped row sat elsewhere in the hierarchy.
            row.transform.SetAsLastSibling();
            return row;
        }

        public void Return(ListItemView row)
        {
            row.ResetForPool();
            row.gameObject.SetActive(false);
            // Relies on Rent having created the stack for PoolKey, so only rows rented from this
            // pool can be returned to it.
            _available[row.PoolKey].Push(row);
        }
    }
}
