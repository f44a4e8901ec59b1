/*
 * Factors and symbols for showing results in a chosen force and length unit. Each factor
 * multiplies a value in the library's internal units (N, N/mm, N/mm²) to give it in the chosen
 * units; moments per length (N·mm/mm = N) use the force factor. Symbols are composed from the
 * unit names ("kN*m", "kN/m"); pressures use the pascal names (N/mm² = MPa, kN/m² = kPa).
 */
using System;

namespace FEMur.Common.Units
{
    /// <summary>
    /// Conversion from internal units (N, mm) to display units.
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>Size of one <paramref name="unit"/> in N.</summary>
        private static double Newtons(ForceUnit unit) => unit switch
        {
            ForceUnit.N => 1.0,
            ForceUnit.kN => 1000.0,
            _ => throw new ArgumentOutOfRangeException(nameof(unit)),
        };

        /// <summary>Size of one <paramref name="unit"/> in mm.</summary>
        private static double Millimetres(LengthUnit unit) => unit switch
        {
            LengthUnit.mm => 1.0,
            LengthUnit.m => 1000.0,
            _ => throw new ArgumentOutOfRangeException(nameof(unit)),
        };

        /// <summary>Multiplier from N to <paramref name="forceUnit"/>.</summary>
        public static double GetForceConversionFactor(ForceUnit forceUnit)
            => 1.0 / Newtons(forceUnit);

        /// <summary>Multiplier from N·mm to force unit times length unit.</summary>
        public static double GetMomentConversionFactor(ForceUnit forceUnit, LengthUnit lengthUnit)
            => 1.0 / (Newtons(forceUnit) * Millimetres(lengthUnit));

        /// <summary>Multiplier from N/mm² to force unit per length unit squared.</summary>
        public static double GetPressureConversionFactor(ForceUnit forceUnit, LengthUnit lengthUnit)
        {
            double l = Millimetres(lengthUnit);
            return l * l / Newtons(forceUnit);
        }

        /// <summary>Multiplier from N/mm to force unit per length unit.</summary>
        public static double GetDistributedLoadConversionFactor(ForceUnit forceUnit, LengthUnit lengthUnit)
            => Millimetres(lengthUnit) / Newtons(forceUnit);

        /// <summary>Symbol of <paramref name="lengthUnit"/> ("mm", "m").</summary>
        public static string GetLengthUnitSymbol(LengthUnit lengthUnit) => lengthUnit.ToString();

        /// <summary>Moment symbol, e.g. "kN*m".</summary>
        public static string GetMomentUnitSymbol(ForceUnit forceUnit, LengthUnit lengthUnit)
            => $"{forceUnit}*{GetLengthUnitSymbol(lengthUnit)}";

        /// <summary>Pressure symbol in pascals: N/mm² = "MPa", N/m² = "Pa", kN/mm² = "GPa", kN/m² = "kPa".</summary>
        public static string GetPressureUnitSymbol(ForceUnit forceUnit, LengthUnit lengthUnit)
        {
            return (forceUnit, lengthUnit) switch
            {
                (ForceUnit.N, LengthUnit.mm) => "MPa",
                (ForceUnit.N, LengthUnit.m) => "Pa",
                (ForceUnit.kN, LengthUnit.mm) => "GPa",
                (ForceUnit.kN, LengthUnit.m) => "kPa",
                _ => throw new ArgumentOutOfRangeException(nameof(forceUnit)),
            };
        }

        /// <summary>Distributed-load symbol, e.g. "kN/m".</summary>
        public static string GetDistributedLoadUnitSymbol(ForceUnit forceUnit, LengthUnit lengthUnit)
            => $"{forceUnit}/{GetLengthUnitSymbol(lengthUnit)}";
    }
}
