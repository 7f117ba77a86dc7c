// Stand-in for the FairyGUI UI library: a tree of UI objects with their texts, icons, controllers
// and event listeners, rows built for a list from its default item, and a popup menu. Nothing is
// drawn; the host prints the tree and fires the events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback1(EventContext context);
    public delegate void ListItemRenderer(int index, GObject item);

    public class EventContext
    {
        public object sender;
        public object data;
    }

    public class EventListener
    {
        private readonly GObject owner;
        private readonly List<EventCallback1> calls = new List<EventCallback1>();

        public EventListener(GObject owner)
        {
            this.owner = owner;
        }

        // A handler added twice is called twice.
        public void Add(EventCallback1 callback) => calls.Add(callback);
        public void Remove(EventCallback1 callback) => calls.Remove(callback);

        public void Call(object data = null)
        {
            var context = new EventContext { sender = owner, data = data };
            foreach (var c in calls.ToArray())
                c(context);
        }
    }

    public class GObject
    {
        public string name;
        public object data;
        public object data2;
        public bool visible = true;
        public string tooltips;
        public GComponent parent { get; internal set; }
        public virtual string icon { get; set; }
        public virtual string text { get; set; }
        public EventListener onClick { get; }
        public EventListener onRightClick { get; }
        public EventListener onRollOver { get; }
        public EventListener onRollOut { get; }

        public GObject()
        {
            onClick = new EventListener(this);
            onRightClick = new EventListener(this);
            onRollOver = new EventListener(this);
            onRollOut = new EventListener(this);
        }
    }

    public class GTextField : GObject
    {
    }

    public class GLoader : GObject
    {
        public Color color = Color.white;
    }

    public class GImage : GObject
    {
        public float fillAmount;
    }

    public class Controller
    {
        public string name;
        public string selectedPage;

        public void SetSelectedPage(string page) => selectedPage = page;
    }

    public class GComponent : GObject
    {
        private readonly List<GObject> children = new List<GObject>();
        public readonly List<Controller> Controllers = new List<Controller>();

        public int numChildren => children.Count;

        public GObject AddChild(GObject child)
        {
            child.parent?.RemoveChild(child);
            children.Add(child);
            child.parent = this;
            return child;
        }

        public void RemoveChild(GObject child)
        {
            if (children.Remove(child))
                child.parent = null;
        }

        public void RemoveChildren()
        {
            while (numChildren > 0)
                RemoveChild(children[0]);
        }

        public GObject GetChild(string name) => children.Find(c => c.name == name);
        public GObject GetChildAt(int index) => children[index];
        public int GetChildIndex(GObject child) => children.IndexOf(child);

        public Controller AddController(string name)
        {
            var c = new Controller { name = name };
            Controllers.Add(c);
            return c;
        }
    }

    public class GButton : GComponent
    {
        public bool selected;

        public string title
        {
            get => text;
            set => text = value;
        }

        // The icon goes to the child loader named "icon" when the button has one.
        public override string icon
        {
            get => GetChild("icon") is GLoader l ? l.icon : base.icon;
            set
            {
                if (GetChild("icon") is GLoader l)
                    l.icon = value;
                else
                    base.icon = value;
            }
        }
    }

    public class GList : GComponent
    {
        public ListItemRenderer itemRenderer;
        /// <summary>
        /// A factory that builds each row, unlike FairyGUI, where defaultItem is a resource URL
        /// string.
        /// </summary>
        public Func<GObject> defaultItem;
        public int columnGap;

        // Setting the count adds rows from the default item or drops the last ones, then renders
        // every row.
        public int numItems
        {
            get => numChildren;
            set
            {
                while (numChildren < value)
                    AddChild(defaultItem());
                while (numChildren > value)
                    RemoveChild(GetChildAt(numChildren - 1));
                for (int i = 0; i < value; i++)
                    itemRenderer?.Invoke(i, GetChildAt(i));
            }
        }
    }

    public class GRoot : GComponent
    {
        public static GRoot inst { get; } = new GRoot { name = "root" };
    }

    public class Window : GComponent
    {
        public bool isShowing => parent != null;

        public void Show() => GRoot.inst.AddChild(this);
        public void Hide() => parent?.RemoveChild(this);
    }

    public class PopupMenu
    {
        private readonly GComponent contentPane = new GComponent { name = "PopupMenu" };

        // A click on an item closes the menu and calls back with the item as data.
        public GButton AddItem(string caption, EventCallback1 callback)
        {
            var item = new GButton { name = caption, title = caption };
            item.onClick.Add(context =>
            {
                contentPane.parent?.RemoveChild(contentPane);
                callback(new EventContext { sender = contentPane, data = item });
            });
            contentPane.AddChild(item);
            return item;
        }

        /// <summary>
        /// Adds the menu to the root with no position, and only an item click closes it. In
        /// FairyGUI, PopupMenu.Show opens a popup at the mouse that closes on a click elsewhere.
        /// </summary>
        public void Show() => GRoot.inst.AddChild(contentPane);
    }
}
