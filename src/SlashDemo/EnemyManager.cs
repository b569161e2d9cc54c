/*
 * Defines the enemy kinds and the states an enemy can be in.
 */
using System;

namespace SlashDemo
{ 
    [Serializable]
    public enum EnemyType
    {
        Man,
        Woman
    }

    [Serializable]
    public enum EnemyStates
    {
        Idle,
        Chase,
        Attacking,
        Death
    }
}
