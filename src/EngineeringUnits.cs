/*
 * Maps a raw reading onto an engineering-unit range by a named scaling mode, and swaps
 * out-of-range values for fixed caps.
 */
using System;

namespace Telvalor.Techno.Shared;

public static class EngineeringUnits
{
    public static double Scale(double value, string mode, double minValue, double maxValue, double minEu, double maxEu)
    {
        return mode switch
        {
            "linear" => (((value - minValue) / (maxValue - minValue)) * (maxEu - minEu)) + minEu,
            "sqrt" => value >= minValue ? (Math.Sqrt((value - minValue) / (maxValue - minValue)) * (maxEu - minEu)) + minEu : (Math.Sqrt(minValue) * (maxEu - minEu)) - minEu,
            _ => value,
        };
    }

    public static double Clamp(double value, double min, double max, double minCap, double maxCap)
    {
        // Out-of-range input returns the cap, not the bound, so minCap may differ from min.
        if (value < min) return minCap;
        if (value > max) return maxCap;

        return value;
    }
}
