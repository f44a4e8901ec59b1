/*
 * Stand-in for the host (Grasshopper): the base classes of every canvas object. GH_InstanceDescription holds
 * names and the type identity; GH_DocumentObject adds attributes, icon, exposure, Write/Read of the names,
 * menu helpers, undo records (no-ops: the stand-in keeps no undo history) and the expire/document hooks;
 * GH_ActiveObject adds the lock flag, runtime messages and the CollectData/ComputeData steps of a solution.
 * An object sits in a document once GH_Document.AddObject put it there; OnPingDocument gives that document, else null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    /// <summary>Names, description, toolbar place and type identity of an object.</summary>
    public abstract class GH_InstanceDescription : IGH_InstanceDescription
    {
        /// <summary>Sets all names at once.</summary>
        protected GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public virtual Guid ComponentGuid => Guid.Empty;
    }

    /// <summary>Base of every object that can sit on the canvas.</summary>
    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        /// <summary>The canvas attributes; null until created.</summary>
        protected IGH_Attributes m_attributes;

        /// <summary>Sets all names at once.</summary>
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public IGH_Attributes Attributes
        {
            get
            {
                if (m_attributes == null) CreateAttributes();
                return m_attributes;
            }
            set => m_attributes = value;
        }

        /// <summary>Creates the default attributes; overrides assign their own to <see cref="m_attributes"/>.</summary>
        public virtual void CreateAttributes() { }

        /// <summary>The 24x24 toolbar and canvas icon.</summary>
        protected virtual Bitmap Icon => null;

        /// <summary>The icon, readable from outside (what the canvas draws).</summary>
        public Bitmap Icon_24x24 => Icon;

        /// <summary>Toolbar section the object shows up in.</summary>
        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>Writes the names; overrides add their own items and call this.</summary>
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            return true;
        }

        /// <summary>Restores the nickname when it was written.</summary>
        public virtual bool Read(GH_IReader reader)
        {
            string nick = NickName;
            if (reader.TryGetString("NickName", ref nick)) NickName = nick;
            return true;
        }

        /// <summary>Told when the document is opened, closed, locked ...</summary>
        public virtual void DocumentContextChanged(GH_Document document, GH_DocumentContext context) { }

        /// <summary>Told when the object is deleted from its document.</summary>
        public virtual void RemovedFromDocument(GH_Document document) { }

        /// <summary>Marks the solution stale (the stand-in has no document to re-solve; see GH_Component).</summary>
        public virtual void ExpireSolution(bool recompute) { }

        /// <summary>Marks the viewport preview stale (nothing is cached by the stand-in).</summary>
        public virtual void ExpirePreview(bool redraw) { }

        /// <summary>The document that <see cref="GH_Document.AddObject"/> put this object into.</summary>
        internal GH_Document _document;

        /// <summary>The document holding this object, or null.</summary>
        public GH_Document OnPingDocument() => _document;

        /// <summary>Records an undo step; the stand-in keeps no undo history.</summary>
        public Guid RecordUndoEvent(string undoName) => Guid.Empty;

        /// <summary>Adds the object's own items to its context menu.</summary>
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        /// <summary>Appends a menu item.</summary>
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) =>
            Menu_AppendItem(menu, text, click, enabled, false);

        /// <summary>Appends a menu item with a check mark state.</summary>
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        /// <summary>Appends a separator line.</summary>
        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }
    }

    /// <summary>A document object that takes part in solutions and carries runtime messages.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages =
            new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        /// <summary>Sets all names at once.</summary>
        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public bool Locked { get; set; }

        public GH_RuntimeMessageLevel RuntimeMessageLevel
        {
            get
            {
                var level = GH_RuntimeMessageLevel.Blank;
                foreach (var m in _messages)
                    if (m.Key > level) level = m.Key;
                return level;
            }
        }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            var message = new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text);
            if (!_messages.Contains(message)) _messages.Add(message);
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            _messages.FindAll(m => m.Key == level).ConvertAll(m => m.Value);

        public void ClearRuntimeMessages() => _messages.Clear();

        public virtual void CollectData() { }

        public virtual void ComputeData() { }
    }
}
