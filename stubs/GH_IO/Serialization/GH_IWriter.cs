/*
 * Stand-in for the host (GH_IO, Grasshopper's archive library): the writer and reader interfaces through
 * which document objects and goo save and restore their state.
 * Only the members that the plug-in, the example and the tests call.
 */
namespace GH_IO.Serialization
{
    /// <summary>Write access to one chunk of an archive: named (optionally indexed) items and child chunks.</summary>
    public interface GH_IWriter
    {
        /// <summary>Adds a child chunk and returns it for writing.</summary>
        GH_IWriter CreateChunk(string name);

        /// <summary>Stores a boolean item.</summary>
        void SetBoolean(string itemName, bool itemValue);

        /// <summary>Stores an indexed boolean item.</summary>
        void SetBoolean(string itemName, int itemIndex, bool itemValue);

        /// <summary>Stores an integer item.</summary>
        void SetInt32(string itemName, int itemValue);

        /// <summary>Stores an indexed integer item.</summary>
        void SetInt32(string itemName, int itemIndex, int itemValue);

        /// <summary>Stores a floating-point item.</summary>
        void SetDouble(string itemName, double itemValue);

        /// <summary>Stores an indexed floating-point item.</summary>
        void SetDouble(string itemName, int itemIndex, double itemValue);

        /// <summary>Stores a text item.</summary>
        void SetString(string itemName, string itemValue);

        /// <summary>Stores an indexed text item.</summary>
        void SetString(string itemName, int itemIndex, string itemValue);
    }

    /// <summary>Read access to one chunk of an archive.</summary>
    public interface GH_IReader
    {
        /// <summary>The first child chunk of that name, or null when there is none.</summary>
        GH_IReader FindChunk(string name);

        /// <summary>True when an item of that name (without index) was written.</summary>
        bool ItemExists(string itemName);

        /// <summary>Reads a boolean item; throws when it is absent.</summary>
        bool GetBoolean(string itemName);

        /// <summary>Reads an indexed boolean item.</summary>
        bool GetBoolean(string itemName, int itemIndex);

        /// <summary>Reads an integer item.</summary>
        int GetInt32(string itemName);

        /// <summary>Reads an indexed integer item.</summary>
        int GetInt32(string itemName, int itemIndex);

        /// <summary>Reads a floating-point item.</summary>
        double GetDouble(string itemName);

        /// <summary>Reads an indexed floating-point item.</summary>
        double GetDouble(string itemName, int itemIndex);

        /// <summary>Reads a text item.</summary>
        string GetString(string itemName);

        /// <summary>Reads an indexed text item.</summary>
        string GetString(string itemName, int itemIndex);

        /// <summary>Reads a text item into <paramref name="value"/> when it exists; false (value unchanged) otherwise.</summary>
        bool TryGetString(string itemName, ref string value);
    }
}
