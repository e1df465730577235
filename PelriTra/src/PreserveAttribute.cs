/*
 * Attribute with two public boolean flags and no behaviour of its own.
 */
using System;

namespace PelriTra
{
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
