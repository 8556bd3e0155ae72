/*
 * Keeps a static registry of enabled UI elements, each tagged with a string id, so the tutorial
 * can find them. Components join when enabled and leave when disabled, and Assign tags an object
 * at runtime, adding the component if it is missing. Find returns the first registered, active
 * element with the id whose desktop window is not covered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FixOS.UI
{
    public class TutorialTarget : MonoBehaviour
    {
        private static readonly List<TutorialTarget> _active = new List<TutorialTarget>();

        [SerializeField] private string _id;

        public RectTransform Rect => (RectTransform)transform;

        public static void Assign(GameObject node, string id)
        {
            var target = node.GetComponent<TutorialTarget>();
            if (target == null)
            {
                target = node.AddComponent<TutorialTarget>();
            }
            target._id = id;
        }

        private void OnEnable()
        {
            if (!_active.Contains(this))
            {
                _active.Add(this);
            }
        }

        private void OnDisable()
        {
            _active.Remove(this);
        }

        public static RectTransform Find(string id)
        {
            foreach (var target in _active)
            {
                // The null check also drops destroyed components, which Unity treats as equal to
                // null.
                if (target != null && target._id == id && target.gameObject.activeInHierarchy)
                {
                    var window = target.GetComponentInParent<FixOS.Desktop.DesktopWindow>();
                    if (window != null)
                    {
                        var siblings = window.transform.parent;
                        var covered = false;
                        // A window counts as covered if any later sibling is active, since later
                        // siblings draw on top; such a match is skipped and the search goes on
                        // with other elements of the same id. Elements outside any window are
                        // never skipped.
                        for (var i = window.transform.GetSiblingIndex() + 1; i < siblings.childCount; i++)
                        {
                            if (siblings.GetChild(i).gameObject.activeInHierarchy)
                            {
                                covered = true;
                                break;
                            }
                        }
                        if (covered)
                        {
                            continue;
                        }
                    }
                    return target.Rect;
                }
            }
            return null;
        }
    }
}
