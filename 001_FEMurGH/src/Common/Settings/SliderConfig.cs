using System.Collections.Generic;

namespace FEMurGH.Common.Settings
{
    // Per-slider customization (Min/Max/Decimals) chosen in the viewer's
    // "Slider Settings" window, keyed by the slider's pathway string.
    public class SliderConfig
    {
        public double Min;
        public double Max;
        public int Decimals;

        public SliderConfig(double min, double max, int decimals)
        {
            Min = min;
            Max = max;
            Decimals = decimals < 0 ? 0 : decimals;
        }
    }

    // Shared resolve + persistence for viewers that keep their own
    // Dictionary<string, SliderConfig>, stored as indexed "SliderKey{i}" / "SliderMin{i}" /
    // "SliderMax{i}" / "SliderDec{i}" items.
    public static class SliderConfigStore
    {
        // The configured range for a pathway, or the defaults if none is stored.
        public static SliderConfig GetOrDefault(IDictionary<string, SliderConfig> dict, string key,
            double defMin, double defMax, int defDecimals)
        {
            if (dict != null && key != null && dict.TryGetValue(key, out SliderConfig c) && c != null)
                return c;
            return new SliderConfig(defMin, defMax, defDecimals);
        }

        public static void Write(GH_IO.Serialization.GH_IWriter writer, IDictionary<string, SliderConfig> dict)
        {
            if (dict == null) return;
            writer.SetInt32("SliderConfigCount", dict.Count);
            int i = 0;
            foreach (var kv in dict)
            {
                writer.SetString("SliderKey" + i, kv.Key);
                writer.SetDouble("SliderMin" + i, kv.Value.Min);
                writer.SetDouble("SliderMax" + i, kv.Value.Max);
                writer.SetInt32("SliderDec" + i, kv.Value.Decimals);
                i++;
            }
        }

        public static void Read(GH_IO.Serialization.GH_IReader reader, IDictionary<string, SliderConfig> dict)
        {
            if (dict == null || !reader.ItemExists("SliderConfigCount")) return;
            dict.Clear();
            int n = reader.GetInt32("SliderConfigCount");
            for (int i = 0; i < n; i++)
            {
                if (!reader.ItemExists("SliderKey" + i)) continue;
                string key = reader.GetString("SliderKey" + i);
                double min = reader.GetDouble("SliderMin" + i);
                double max = reader.GetDouble("SliderMax" + i);
                int dec = reader.GetInt32("SliderDec" + i);
                if (!string.IsNullOrEmpty(key)) dict[key] = new SliderConfig(min, max, dec);
            }
        }
    }
}
