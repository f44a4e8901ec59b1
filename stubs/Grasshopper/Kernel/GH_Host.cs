/*
 * Stand-in for the host (Grasshopper): the small kernel services the plug-in reaches: the canvas fonts, the
 * component server (tab names, symbols and icons; names and symbols can be read back), the document (holding the
 * objects added to it), the assembly priority base, and the preview arguments handed to
 * DrawViewportWires/DrawViewportMeshes.
 */
using System.Collections.Generic;
using System.Drawing;
using Rhino.Display;

namespace Grasshopper.Kernel
{
    /// <summary>The fonts the canvas draws with.</summary>
    public static class GH_FontServer
    {
        /// <summary>The regular canvas font.</summary>
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular);

        /// <summary>The bold canvas font.</summary>
        public static Font StandardBold { get; } = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);

        /// <summary>The small canvas font.</summary>
        public static Font Small { get; } = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Regular);
    }

    /// <summary>Registry of the toolbar tabs.</summary>
    public class GH_ComponentServer
    {
        private readonly Dictionary<string, string> _shortNames = new Dictionary<string, string>();
        private readonly Dictionary<string, char> _symbols = new Dictionary<string, char>();
        private readonly Dictionary<string, Bitmap> _icons = new Dictionary<string, Bitmap>();

        /// <summary>Sets the icon of a tab.</summary>
        public void AddCategoryIcon(string name, Bitmap icon) => _icons[name] = icon;

        /// <summary>Sets the short name of a tab.</summary>
        public void AddCategoryShortName(string name, string shortname) => _shortNames[name] = shortname;

        /// <summary>Sets the one-letter symbol of a tab.</summary>
        public void AddCategorySymbolName(string name, char symbol) => _symbols[name] = symbol;

        /// <summary>The short name of a tab, or the name itself.</summary>
        public string GetCategoryShortName(string name) => _shortNames.TryGetValue(name, out string s) ? s : name;

        /// <summary>The symbol of a tab, or '\0'.</summary>
        public char GetCategorySymbolName(string name) => _symbols.TryGetValue(name, out char c) ? c : '\0';
    }

    /// <summary>A document; objects run without one unless added to it.</summary>
    public class GH_Document
    {
        /// <summary>Puts <paramref name="obj"/> into this document, so that its OnPingDocument finds it.</summary>
        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            ((GH_DocumentObject)obj)._document = this;
            return true;
        }

        /// <summary>Called before a scheduled solution starts.</summary>
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        /// <summary>Schedules a new solution; with no solver loop to wait for, the callback runs at once.</summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback) => callback?.Invoke(this);
    }

    /// <summary>Code a plug-in runs before its components load.</summary>
    public abstract class GH_AssemblyPriority
    {
        /// <summary>Runs the plug-in's start-up code.</summary>
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    /// <summary>The arguments of a preview draw.</summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        /// <summary>Arguments drawing with <paramref name="display"/> into <paramref name="viewport"/>.</summary>
        public GH_PreviewArgs(DisplayPipeline display, RhinoViewport viewport)
        {
            Display = display;
            Viewport = viewport;
        }

        public DisplayPipeline Display { get; }

        public RhinoViewport Viewport { get; }
    }
}
