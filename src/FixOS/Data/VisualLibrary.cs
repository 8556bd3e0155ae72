/*
 * Asset that maps string ids to sprites through an array filled in the Inspector.
 */
using System;
using UnityEngine;

namespace FixOS.Data
{
    [CreateAssetMenu(fileName = "VisualLibrary", menuName = "FixOS/Visual Library")]
    public class VisualLibrary : ScriptableObject
    {
        [Serializable]
        private class Entry
        {
            [SerializeField] private string _id;
            [SerializeField] private Sprite _sprite;

            public string Id => _id;
            public Sprite Sprite => _sprite;
        }

        [SerializeField] private Entry[] _entries;

        /// <summary>
        /// Linear search that returns the sprite of the first entry whose id matches exactly. It
        /// returns null when the array is missing or nothing matches, and also when the first match
        /// has no sprite, since the search stops there.
        /// </summary>
        public Sprite Get(string id)
        {
            if (_entries == null)
            {
                return null;
            }

            foreach (var entry in _entries)
            {
                if (entry != null && entry.Id == id)
                {
                    return entry.Sprite;
                }
            }

            return null;
        }
    }
}
