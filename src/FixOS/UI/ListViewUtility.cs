/*
 * Clear returns pooled rows to their pool and destroys any row that has none. Create gets or adds
 * a ListItemPool on the parent, rents a row and appends it to the caller's list. A view keeps one
 * list and clears it before creating the next set of rows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FixOS.UI
{
    /// <summary>Clears and instantiates the prefab rows used by data-driven applications.</summary>
    public static class ListViewUtility
    {
        public static void Clear(List<ListItemView> rows)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                // Rows already destroyed compare equal to null under Unity and are skipped.
                if (rows[i] == null) continue;
                if (rows[i].Pool != null) rows[i].Pool.Return(rows[i]);
                else { rows[i].gameObject.SetActive(false); Object.Destroy(rows[i].gameObject); }
            }
            rows.Clear();
        }

        public static ListItemView Create(ListItemView prefab, Transform parent, List<ListItemView> rows)
        {
            // Returns null when the prefab or parent is missing, so callers must check the result.
            if (prefab == null || parent == null) return null;
            ListItemPool pool = parent.GetComponent<ListItemPool>();
            if (pool == null) pool = parent.gameObject.AddComponent<ListItemPool>();
            ListItemView row = pool.Rent(prefab);
            // Activation happens here because Return deactivates rows when it stores them.
            row.gameObject.SetActive(true);
            rows.Add(row);
            return row;
        }
    }
}
