/*
 * Stand-in for the host (Grasshopper): the enumerations of the kernel that the plug-in names.
 */
using System;

namespace Grasshopper.Kernel
{
    /// <summary>Severity of a runtime message; higher values are more severe.</summary>
    public enum GH_RuntimeMessageLevel
    {
        /// <summary>A plain message with no severity.</summary>
        Blank = 0,
        /// <summary>A remark.</summary>
        Remark = 1,
        /// <summary>A warning (the component is drawn orange).</summary>
        Warning = 10,
        /// <summary>An error (the component is drawn red).</summary>
        Error = 20,
    }

    /// <summary>How a parameter's data is handed to SolveInstance.</summary>
    public enum GH_ParamAccess
    {
        /// <summary>One item per solve iteration.</summary>
        item = 0,
        /// <summary>The whole list in every iteration.</summary>
        list = 1,
        /// <summary>The whole data tree.</summary>
        tree = 2,
    }

    /// <summary>The side of a component a parameter sits on.</summary>
    public enum GH_ParameterSide
    {
        /// <summary>Left: inputs.</summary>
        Input = 0,
    }

    /// <summary>Where an object shows up in the toolbar panels.</summary>
    [Flags]
    public enum GH_Exposure
    {
        /// <summary>Not shown in the toolbar.</summary>
        hidden = -1,
        /// <summary>First panel section.</summary>
        primary = 2,
        /// <summary>Second panel section.</summary>
        secondary = 4,
        /// <summary>Third panel section.</summary>
        tertiary = 8,
    }

    /// <summary>Result of prompting the user for a parameter's persistent data.</summary>
    public enum GH_GetterResult
    {
        /// <summary>The prompt was cancelled; the data stays unchanged.</summary>
        cancel = 1,
    }

    /// <summary>What the host does after a plug-in's priority load.</summary>
    public enum GH_LoadingInstruction
    {
        /// <summary>Go on loading the plug-in.</summary>
        Proceed = 0,
    }

    /// <summary>Changes of a document's context that objects are told about.</summary>
    public enum GH_DocumentContext
    {
        /// <summary>The document was closed.</summary>
        Close = 2,
        /// <summary>The document stopped being the active one.</summary>
        Unloaded = 4,
        /// <summary>The document was locked.</summary>
        Lock = 5,
    }
}
