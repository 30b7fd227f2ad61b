// Stand-in for UnityEngine.GameObject (Unity is not available here).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private List<Component> components = new List<Component>();
        private Transform transformComponent;
        private bool selfActive = true;
        internal bool isPrefabAsset;

        /// <summary>
        /// Any int is accepted as the layer in this stub, unlike Unity, which only accepts layers 0
        /// to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject(string name)
        {
            this.name = name;
            transformComponent = new Transform();
            Attach(transformComponent);
        }

        public Transform transform => transformComponent;

        public bool activeSelf => selfActive;

        public bool activeInHierarchy
        {
            get
            {
                // A destroyed object reads as inactive in this stub, unlike Unity, which throws
                // MissingReferenceException when a destroyed GameObject is used.
                if (isDestroyed || !selfActive || isPrefabAsset) return false;
                var parent = transformComponent.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // A destroyed object ignores SetActive here, unlike Unity, which throws
            // MissingReferenceException for a destroyed GameObject.
            if (isDestroyed || selfActive == value) return;
            bool before = activeInHierarchy;
            selfActive = value;
            bool after = activeInHierarchy;
            if (before != after) HierarchyActivationChanged(after);
        }

        // Runs OnEnable/OnDisable (and a first Awake) down the part of the hierarchy that changed.
        internal void HierarchyActivationChanged(bool nowActive)
        {
            foreach (var c in components.ToArray())
            {
                if (c.isDestroyed) continue;
                if (nowActive) c.OnBecameActive();
                else c.OnBecameInactive();
            }
            foreach (var child in transformComponent.ChildList.ToArray())
                if (!child.isDestroyed && child.gameObject.selfActive)
                    child.gameObject.HierarchyActivationChanged(nowActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // A destroyed object gets null from AddComponent in this stub, unlike Unity, which
            // throws MissingReferenceException.
            if (isDestroyed) return null;
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            component.OnAdded();
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObjectRef = this;
            components.Add(component);
        }

        internal void Detach(Component component) => components.Remove(component);

        internal int IndexOfComponent(Component component) => components.IndexOf(component);

        internal Component ComponentAt(int index) => index >= 0 && index < components.Count ? components[index] : null;

        public T GetComponent<T>() => (T)(object)FindComponent(typeof(T));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            CollectOwn(typeof(T), list);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => (T)(object)FindInChildren(typeof(T), false);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(typeof(T), includeInactive, list);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transformComponent; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.FindComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default;
        }

        private Component FindComponent(Type type)
        {
            foreach (var c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        private void CollectOwn<T>(Type type, List<T> list)
        {
            foreach (var c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
        }

        private Component FindInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var own = FindComponent(type);
            if (own != null) return own;
            foreach (var child in transformComponent.ChildList)
            {
                var found = child.gameObject.FindInChildren(type, includeInactive);
                if (found != null) return found;
            }
            return null;
        }

        private void CollectInChildren<T>(Type type, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !activeInHierarchy) return;
            CollectOwn(type, list);
            foreach (var child in transformComponent.ChildList)
                child.gameObject.CollectInChildren(type, includeInactive, list);
        }

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            bool wasActive = activeInHierarchy;
            if (wasActive)
                foreach (var c in components.ToArray())
                    if (!c.isDestroyed) c.OnBecameInactive();
            foreach (var child in transformComponent.ChildList.ToArray())
                child.gameObject.DestroyNow();
            foreach (var c in components.ToArray())
                if (!c.isDestroyed) c.OnDestroyedWithObject();
            foreach (var c in components.ToArray())
                c.MarkDestroyed();
            transformComponent.DetachFromParent();
            MarkDestroyed();
        }

        internal override bool ReadBundleProperties(BundleEntry entry)
        {
            layer = entry.GetInt("layer", 0);
            return true;
        }

        // Clones a GameObject with its child hierarchy and components, remaps internal references,
        // then wakes the clone's behaviours.
        internal static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var clone = CloneNode(original, map);
            clone.name = original.name + "(Clone)";
            clone.isPrefabAsset = false;

            var src = original.transformComponent;
            var t = clone.transformComponent;
            if (parent == null)
            {
                t.SetLocalRaw(src.position, src.rotation, src.lossyScale);
            }
            else if (worldPositionStays)
            {
                t.SetLocalRaw(src.position, src.rotation, src.lossyScale);
                t.SetParent(parent, true);
            }
            else
            {
                t.SetLocalRaw(src.localPosition, src.localRotation, src.localScale);
                t.SetParent(parent, false);
            }

            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform))
                    RemapFields(c, map);

            if (clone.activeInHierarchy) clone.HierarchyActivationChanged(true);
            return clone;
        }

        private static GameObject CloneNode(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = (GameObject)original.CloneObject();
            map[original] = clone;
            clone.components = new List<Component>();
            foreach (var c in original.components)
            {
                if (c.isDestroyed) continue;
                var cc = (Component)c.CloneObject();
                map[c] = cc;
                clone.Attach(cc);
                if (c == original.transformComponent) clone.transformComponent = (Transform)cc;
            }
            foreach (var child in original.transformComponent.ChildList)
            {
                if (child.isDestroyed) continue;
                var childClone = CloneNode(child.gameObject, map);
                childClone.transformComponent.AttachToParentRaw(clone.transformComponent);
            }
            return clone;
        }

        private static void RemapFields(Component component, Dictionary<Object, Object> map)
        {
            for (var type = component.GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly && field.FieldType.IsValueType) continue;
                    var value = field.GetValue(component);
                    if (value == null) continue;
                    if (value is Object o)
                    {
                        if (map.TryGetValue(o, out var mapped)) field.SetValue(component, mapped);
                    }
                    else if (value is Array array && !field.FieldType.IsValueType)
                    {
                        var copy = (Array)array.Clone();
                        var elementType = array.GetType().GetElementType();
                        if (typeof(Object).IsAssignableFrom(elementType))
                            for (int i = 0; i < copy.Length; i++)
                                if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m)) copy.SetValue(m, i);
                        // Serialized structs (e.g. name-transform pairs) have their references remapped too.
                        if (elementType.IsValueType && !elementType.IsPrimitive && !elementType.IsEnum)
                            for (int i = 0; i < copy.Length; i++)
                            {
                                object element = copy.GetValue(i);
                                foreach (var member in elementType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                                    if (member.GetValue(element) is Object e && map.TryGetValue(e, out var m)) member.SetValue(element, m);
                                copy.SetValue(element, i);
                            }
                        field.SetValue(component, copy);
                    }
                    else if (value is System.Collections.IList list && value.GetType().IsGenericType
                             && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                        foreach (var item in list)
                            copy.Add(item is Object e && map.TryGetValue(e, out var m) ? m : item);
                        field.SetValue(component, copy);
                    }
                }
            }
        }
    }
}
