/*
 * Serializable records that pair binding names with sprites, grouped under a device name so the
 * inspector can fill them in.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

using UnityEngine.UI;

namespace Common
{
    [Serializable]
    public struct BindingIcon 
    {
        public string bindName;
        public Sprite bindIcon;
    }

    [Serializable]
    public struct DeviceIconMap
    {
        public string deviceName;
        public BindingIcon[] bindIcons;
    }
}
