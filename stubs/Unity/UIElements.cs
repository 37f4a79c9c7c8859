// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): a UIDocument shows the tree that its
// VisualTreeAsset builds from UXML (element type, name, label, text). Nothing is drawn; fields keep
// their values and, as in Unity, notify their callbacks of a change only while their document has
// PanelSettings (is on a panel).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        public string name;
        public bool visible = true;
        public bool enabledSelf { get; private set; } = true;
        public VisualElement parent { get; private set; }
        internal UIDocument document;
        internal bool onPanel => parent?.onPanel ?? document?.panelSettings != null;
        private readonly List<VisualElement> children = new();

        /// <summary>
        /// The child stays in any previous parent's list, whereas Unity's Add takes it out of its
        /// old hierarchy first.
        /// </summary>
        public void Add(VisualElement child)
        {
            child.parent = this;
            children.Add(child);
        }
        public void SetEnabled(bool value) => enabledSelf = value;

        private IEnumerable<VisualElement> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);
        public T Q<T>(string name = null) where T : VisualElement => Query<T>(name).ToList().FirstOrDefault();
        public UQueryBuilder<T> Query<T>(string name = null) where T : VisualElement =>
            new(Tree().OfType<T>().Where(e => name == null || e.name == name));
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly IEnumerable<T> found;
        public UQueryBuilder(IEnumerable<T> found) { this.found = found; }
        public List<T> ToList() => found.ToList();
    }

    public class ChangeEvent<T>
    {
        public T previousValue { get; init; }
        public T newValue { get; init; }
    }

    public class BaseField<T> : VisualElement
    {
        public string label;
        private T _value;
        private readonly List<Action<ChangeEvent<T>>> callbacks = new();

        public T value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                var evt = new ChangeEvent<T> { previousValue = _value, newValue = value };
                _value = value;
                if (onPanel)
                    foreach (var c in callbacks.ToArray()) c(evt);
            }
        }
        public void SetValueWithoutNotify(T newValue) => _value = newValue;
        public bool RegisterValueChangedCallback(Action<ChangeEvent<T>> callback)
        {
            callbacks.Add(callback);
            return true;
        }
    }

    public class Toggle : BaseField<bool> { }
    public class IntegerField : BaseField<int> { }
    public class DropdownField : BaseField<string>
    {
        public List<string> choices = new();
    }

    public class Button : VisualElement
    {
        public string text;
        public event Action clicked;
        /// <summary>Stand-in helper for a pointer click on the button.</summary>
        public void Click() => clicked?.Invoke();
    }

    public class Tab : VisualElement
    {
        public string label;
    }

    public class TabView : VisualElement
    {
        private Tab _activeTab;
        public Tab activeTab { get => _activeTab ?? Q<Tab>(); set => _activeTab = value; }
    }

    public class VisualTreeAsset : Object
    {
        private readonly XElement document;
        public VisualTreeAsset(string uxml) { document = XElement.Parse(uxml); }

        public VisualElement Instantiate() => Build(document);

        private static VisualElement Build(XElement x)
        {
            var type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + x.Name.LocalName);
            var e = type == null || !typeof(VisualElement).IsAssignableFrom(type) ? new VisualElement() : (VisualElement)Activator.CreateInstance(type);
            // Only name, label and text are read from the attributes; Unity also applies others,
            // such as class, style and a field's value.
            e.name = (string)x.Attribute("name");
            foreach (var attribute in new[] { "label", "text" })
                e.GetType().GetField(attribute)?.SetValue(e, (string)x.Attribute(attribute));
            foreach (var child in x.Elements()) e.Add(Build(child));
            return e;
        }
    }

    public class PanelSettings : ScriptableObject { }

    public class UIDocument : MonoBehaviour
    {
        public VisualTreeAsset visualTreeAsset;
        public PanelSettings panelSettings;
        private VisualElement root;
        /// <summary>As in Unity, enabling the document builds its tree anew.</summary>
        private void OnEnable() => root = null;
        public VisualElement rootVisualElement
        {
            get
            {
                if (root == null)
                {
                    root = visualTreeAsset?.Instantiate() ?? new VisualElement();
                    root.document = this;
                }
                return root;
            }
        }
    }
}
