/*
 * Bit-mask tests on LinkCommStates values: Is needs every tested bit set, Not needs none of them
 * set, Contains needs at least one.
 */
namespace Telbetec.RalriNex
{
    /// <summary>
    /// A zero testedValue makes Is and Not both true and Contains false.
    /// </summary>
    internal static class LinkCommStatesExtension
    {   public static bool Is(this LinkCommStates currentState, LinkCommStates testedValue)
        {   return (currentState & testedValue) == testedValue;
        }
        public static bool Not(this LinkCommStates currentState, LinkCommStates testedValue)
        {   return (currentState & testedValue) == 0;
        }
        public static bool Contains(this LinkCommStates currentState, LinkCommStates testedValue)
        {   return (currentState & testedValue) != 0;
        }
    }
}
