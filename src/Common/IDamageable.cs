/*
 * Contracts for objects that take damage from an origin point and announce it, respond to hover
 * and selection, or run a primary action.
 */
using System;
using UnityEngine;

namespace Common
{
    public interface IDamageable
    {
        void TakeDamage(float amount, Vector3 origin);
        event Action<float, Vector3> DamageEvent;
    }

    public interface IInteractable
    {
        void Hover(bool isHovered);
        void Select();
    }
    
    public interface IPrimaryAction
    {
        void ExecuteAction();
        
        event Action PrimaryActionEvent;
    }
}
