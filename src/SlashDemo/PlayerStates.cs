/*
 * Defines the set of states a player can be in.
 */
using System;

namespace SlashDemo
{
    [Serializable]
    public enum PlayerStates
    {
        Human,
        Ghost,
        Death,
    }
}
