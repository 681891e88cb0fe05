/*
 * Computes 64-bit SipHash-2-4 values over the UTF-8 bytes of a string, with names joined by dots.
 */
using System;
using System.Text;
using HashDepot;

namespace Telvalor.Techno.Shared;

public static class SipHash
{
    /// <summary>
    /// Example: ("pump", "speed") hashes the string "pump.speed". Because names are joined with
    /// dots, ("a.b", "c") and ("a", "b.c") give the same hash.
    /// </summary>
    public static ulong Hash(string objectName, string variableName) 
        => Hash($"{objectName}.{variableName}");

    public static ulong Hash(string s)
    {
        var variableSpan = s.AsSpan();
        var neededBytes = Encoding.UTF8.GetByteCount(variableSpan);
        // Inputs up to 256 UTF-8 bytes are encoded on the stack. Longer ones get a heap array,
        // which keeps stack use bounded.
        Span<byte> variableBytes = neededBytes <= MaxStackAllocSize
            ? stackalloc byte[neededBytes]
            : new byte[neededBytes];
        Encoding.UTF8.GetBytes(variableSpan, variableBytes);
        // Every hash uses the same fixed key, so values stay the same across calls and processes.
        return SipHash24.Hash64(variableBytes, ZeroKey);
    }

    public static ulong Hash(string objectName, string variableName, string attrName)
        => Hash($"{objectName}.{variableName}.{attrName}");

    private const int MaxStackAllocSize = 256;
    private static readonly byte[] ZeroKey = new byte[16];
}
