// Stand-in for the Unity editor's part: prefabs made in code, their serialized links filled the way the editor would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// A prefab is a root with one component; each serialized link to a component becomes a child
    /// object named after the field (without "m_") that holds that component, but a link named
    /// ...Prefab, which becomes a prefab of its own. A button gets a label, a screen gets a
    /// canvas, art gets a blank placeholder. A part's own controls and texts are its own.
    /// </summary>
    public static class Prefabs
    {
        const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static T Create<T>(string aName) where T : Component
        {
            return (T)Create(typeof(T), aName);
        }

        public static Component Create(Type aType, string aName)
        {
            GameObject lRoot = GameObject.CreatePrefab(aName, typeof(RectTransform));
            lRoot.AddComponent<Canvas>();
            Component lComponent = lRoot.AddComponent(aType);
            Fill(lComponent, lRoot, 0);
            return lComponent;
        }

        /// <summary>
        /// Fills the empty serialized links of a component; deeper components link to what the
        /// prefab already holds before a new child is made.
        /// </summary>
        public static void Fill(Component aComponent, GameObject aRoot, int aDepth)
        {
            for (Type lType = aComponent.GetType(); lType != null && lType.Assembly != typeof(Component).Assembly; lType = lType.BaseType)
            {
                foreach (FieldInfo lField in lType.GetFields(FIELDS))
                {
                    if (lField.IsStatic || lField.IsInitOnly || !(lField.IsPublic || lField.IsDefined(typeof(SerializeField), true)))
                        continue;
                    object lValue = lField.GetValue(aComponent);
                    if (lValue != null && !(lValue is UnityEngine.Object lObject && !lObject))
                        continue;
                    object lLink = MakeLink(lField.FieldType, lField.Name.StartsWith("m_") ? lField.Name.Substring(2) : lField.Name, aComponent, aRoot, aDepth);
                    if (lLink != null)
                        lField.SetValue(aComponent, lLink);
                }
            }
        }

        static object MakeLink(Type aType, string aName, Component aOwner, GameObject aRoot, int aDepth)
        {
            if (aType == typeof(Sprite))
                return new Sprite(aName);
            if (aType == typeof(GameObject))
                return Child(aName, aOwner).gameObject;
            if (aType == typeof(TMP_Text))
                aType = typeof(TextMeshProUGUI);
            if (!typeof(Component).IsAssignableFrom(aType) || aType.IsAbstract || aDepth > 3)
                return null;
            if (aName.EndsWith("Prefab"))
                return Create(aType, aName);
            if (aDepth > 0 && !typeof(Selectable).IsAssignableFrom(aType) && !typeof(TMP_Text).IsAssignableFrom(aType))
            {
                Component lExisting = aRoot.GetComponentsInChildren<Component>().FirstOrDefault(c => c.GetType() == aType);
                if (lExisting != null)
                    return lExisting;
            }
            Transform lChild = Child(aName, aOwner);
            if (aType == typeof(RectTransform))
                return lChild;
            Component lLink = lChild.gameObject.AddComponent(aType);
            if (lLink is Button)
                Child("Label", lLink).gameObject.AddComponent<TextMeshProUGUI>();
            Fill(lLink, aRoot, aDepth + 1);
            return lLink;
        }

        internal static Transform Child(string aName, Component aParent)
        {
            var lChild = new GameObject(aName, typeof(RectTransform));
            lChild.transform.SetParent(aParent.transform);
            return lChild.transform;
        }

        /// <summary>
        /// Sets a serialized field, private ones too, as the editor's inspector would.
        /// </summary>
        public static void Set(object aTarget, string aField, object aValue)
        {
            for (Type lType = aTarget.GetType(); lType != null; lType = lType.BaseType)
            {
                FieldInfo lField = lType.GetField(aField, FIELDS);
                if (lField != null)
                {
                    lField.SetValue(aTarget, aValue);
                    return;
                }
            }
            throw new ArgumentException(aTarget.GetType().Name + " has no field " + aField);
        }
    }
}
