/*
 * Central input hub. It holds the shared InputActionAsset, binds named actions to callbacks
 * through static methods, and relays each press and release through static events that the control
 * legend listens to. It reads raw Input System events to switch between keyboard-and-mouse and
 * gamepad modes, showing or hiding the cursor and announcing the new device. Each instance also
 * finds damageable, primary-action and Stats objects in Awake, subscribes to them in OnEnable, and
 * starts a gamepad rumble coroutine when they fire. Teardown detaches all stored bindings,
 * disables those actions and clears the static table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace Common
{
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Starts true. It only changes on state events: a gamepad sets it to false, and a keyboard
        /// or mouse sets it to true.
        /// </summary>
        public static bool UsingKeyboardAndMouse { get; private set; } = true;
        
        public static event Action<InputDevice> InputDeviceChangedEvent;
        /// <summary>
        /// Static, so bindings outlive any single InputManager and are keyed by action name;
        /// rebinding a name detaches the earlier callbacks and replaces the stored entry.
        /// </summary>
        static readonly Dictionary<string, (InputAction, Action<InputAction.CallbackContext>, Action<InputAction.CallbackContext>, Action<InputAction.CallbackContext>)> BoundActions = new();

        /// <summary>
        /// Filled in Awake. OnEnable subscribes through these arrays, so Awake has to run first.
        /// </summary>
        IDamageable[] damageables;
        IPrimaryAction[] primaryActions;
        Stats[] stats;

        /// <summary>
        /// Each vector holds low motor, high motor and duration in seconds, as read by
        /// RumbleRoutine; all zeros gives no vibration.
        /// </summary>
        [SerializeField] Vector3 rumbleOnEnemyDamage = Vector3.zero;
        [SerializeField] Vector3 rumbleOnEnemyDeath = Vector3.zero;
        [SerializeField] Vector3 rumbleOnPlayerAction = Vector3.zero;

        [Header("References")]
        [SerializeField] InputActionAsset actionsReference;

        Coroutine rumbleCoroutine;
        /// <summary>
        /// Static so the static binding methods can reach it. It is set by the last Awake that had
        /// a reference assigned, and until then BindAction does nothing.
        /// </summary>
        static InputActionAsset _actions;

        public static event System.Action<InputAction> BindEvent;
        
        public static event Action<InputAction, bool> ActionTriggeredEvent;
        
        void Awake()
        {
            if (actionsReference)
            {
                _actions = actionsReference;
            }

            SearchForInterfaces();

            stats = FindObjectsByType<Stats>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        }

        void SearchForInterfaces()
        {
            // These searches only see active objects, while the Stats search in Awake also
            // includes inactive ones.
            damageables = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.InstanceID).OfType<IDamageable>().ToArray();
            primaryActions = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.InstanceID).OfType<IPrimaryAction>().ToArray();
        }
        
        void OnEnable()
        {
            // Keep track of the input device being used
            InputSystem.onEvent += OnInputEvent;

            // Listen for enemy damage
            foreach (var d in damageables)
                d.DamageEvent += EnemyDamageEvent;

            // Listen for player input events
            foreach (var playerAction in primaryActions)
                playerAction.PrimaryActionEvent += PlayerPrimaryActionEvent;

            // Listen for enemy death
            foreach (var enemyStats in stats)
                enemyStats.DeathEvent += EnemyDeathEvent;
        }

        void OnInputEvent(InputEventPtr eventPtr, InputDevice device)
        {
            // Ignore anything which is not a state event
            if (!eventPtr.IsA<StateEvent>() && !eventPtr.IsA<DeltaStateEvent>())
                return;
        
            // Figure out if the user is using keyboard & mouse, or gamepad
            var usingGamepad = device is Gamepad;
            var usingKeyboardMouse = device is Keyboard || device is Mouse;
            var wasUsingKeyboardAndMouse = UsingKeyboardAndMouse;
            // Devices other than gamepad, keyboard or mouse keep the current mode. For example, if
            // the mode was true and a gamepad event arrives, it becomes false, so the code below
            // hides the cursor and raises the change with that gamepad.
            UsingKeyboardAndMouse = (usingGamepad) ? false : (usingKeyboardMouse ? true : UsingKeyboardAndMouse);

            // Ignore if currently using the same input method
            if (wasUsingKeyboardAndMouse == UsingKeyboardAndMouse)
                return;

            Cursor.visible = UsingKeyboardAndMouse;
            
            // Switching input allows for
            // different UI, control prompts, and so on.
            InputDeviceChangedEvent?.Invoke(device);
        }
        
        /// <summary>
        /// Returns a display name for the first binding of the action that belongs to the device's
        /// scheme, using a substring test on the binding's groups. Returns null when no binding
        /// matches.
        /// </summary>
        public static string GetBindingNameForDevice(InputAction action, InputDevice device)
        {
            string schemeName = device is Gamepad ? "Gamepad" : "Keyboard&Mouse";

            string compositeRootName = null;

            foreach (var binding in action.bindings)
            {
                if (binding.isComposite)
                {
                    compositeRootName = binding.name; // Remember the root (e.g., "Keyboard")
                    continue;
                }

                if (binding.isPartOfComposite)
                {
                    if (string.IsNullOrEmpty(binding.groups) || !binding.groups.Contains(schemeName))
                        continue;

                    // A composite part in the scheme yields the name of the composite root seen
                    // before it. It falls back to the part's own name only if no composite root
                    // has been seen yet.
                    return compositeRootName ?? binding.name;
                }

                // Regular binding
                if (!string.IsNullOrEmpty(binding.groups) && binding.groups.Contains(schemeName))
                {
                    // Regular bindings give a readable control path without the device prefix;
                    // effectivePath reflects any binding override.
                    return InputControlPath.ToHumanReadableString(
                        binding.effectivePath,
                        InputControlPath.HumanReadableStringOptions.OmitDevice
                    );
                }
            }

            return null;
        }
        
        /// <summary>
        /// Maps a device to the scheme name used in binding groups; any other device gets null.
        /// </summary>
        static string GetSchemeName(InputDevice device) => device switch
        {
            Gamepad => "Gamepad",
            Keyboard or Mouse => "Keyboard&Mouse",
            _ => null
        };
        
        /// <summary>
        /// Linear search using InputBinding.Equals; returns -1 when the binding is absent.
        /// </summary>
        static int GetBindingIndex(InputAction action, InputBinding binding)
        {
            for (var i = 0; i < action.bindings.Count; ++i)
                if (action.bindings[i].Equals(binding))
                    return i;

            return -1;
        }

        static IEnumerator RumbleRoutine(Vector3 rumble)
        {
            // The rumble vector packs low-frequency motor, high-frequency motor and duration in
            // seconds into x, y and z.
            // A rumble stopped early by a newer one is reset here when the newer one does not play.
            if (UsingKeyboardAndMouse)
            {
                Gamepad.current?.SetMotorSpeeds(0, 0);
                yield break;
            }
            if (Gamepad.current == null) yield break;

            Gamepad.current.SetMotorSpeeds(rumble.x, rumble.y);

            // A realtime wait keeps the duration independent of Time.timeScale. For example, (0.3,
            // 0.8, 0.25) drives the motors at 0.3 and 0.8 for a quarter second.
            yield return new WaitForSecondsRealtime(rumble.z);

            // Gamepad.current is read again here, so after a device change the stop goes to
            // whichever pad is current now.
            Gamepad.current.SetMotorSpeeds(0, 0);
        }

        /// <summary>
        /// The callback is attached to both performed and canceled, so it must check the context to
        /// tell them apart. An unknown name or a missing asset returns without binding and without
        /// raising BindEvent.
        /// </summary>
        public static void BindAction(string actionName, Action<InputAction.CallbackContext> callback)
        {
            if (!TryGetInputAction(actionName, out var action)) return;

            if (BoundActions.TryGetValue(actionName, out var bound))
            {
                var (boundAction, boundCallback, onPerformed, onCanceled) = bound;
                boundAction.performed -= boundCallback;
                boundAction.canceled -= boundCallback;
                boundAction.performed -= onPerformed;
                boundAction.canceled -= onCanceled;
            }

            action.performed += callback;
            action.canceled += callback;
            action.Enable();

            // Raised on every call, including rebinding an existing name; the legend ignores names
            // it already has.
            BindEvent?.Invoke(action);
            
            // The relays capture the action and report true on performed and false on canceled.
            Action<InputAction.CallbackContext> performed = ctx => ActionTriggeredEvent?.Invoke(action, true);
            Action<InputAction.CallbackContext> canceled = ctx => ActionTriggeredEvent?.Invoke(action, false);
            action.performed += performed;
            action.canceled += canceled;

            // The same callbacks are stored so they can be detached and the action disabled on
            // teardown.
            BoundActions[actionName] = (action, callback, performed, canceled);
        }

        static bool TryGetInputAction(string actionName, out InputAction action)
        {
            action = GetInputAction(actionName);
            return action != null;
        }

        static InputAction GetInputAction(string actionName)
        {
            // FindAction returns null for an unknown name, and TryGetInputAction turns that into
            // false.
            return _actions ? _actions.FindAction(actionName) : null;
        }

        void EnemyDamageEvent(float amount, Vector3 origin)
        {
            // Only one rumble runs at a time: each event stops the previous coroutine and replaces
            // it.
            if (rumbleCoroutine != null)
                StopCoroutine(rumbleCoroutine);

            rumbleCoroutine = StartCoroutine(RumbleRoutine(rumbleOnEnemyDamage));
        }

        void PlayerPrimaryActionEvent()
        {
            if (rumbleCoroutine != null)
                StopCoroutine(rumbleCoroutine);

            rumbleCoroutine = StartCoroutine(RumbleRoutine(rumbleOnPlayerAction));
        }

        void EnemyDeathEvent()
        {
            if (rumbleCoroutine != null)
                StopCoroutine(rumbleCoroutine);

            rumbleCoroutine = StartCoroutine(RumbleRoutine(rumbleOnEnemyDeath));
        }

        void OnDisable()
        {
            UnsubscribeToEvents();
        }

        void OnDestroy()
        {
            if (Gamepad.current != null)
            {
                // Ensure vibration is stopped
                Gamepad.current.SetMotorSpeeds(0, 0);
            }
        
            UnsubscribeToEvents();
        }

        void UnsubscribeToEvents()
        {
            // Clearing the static table drops every binding, not just those made while this
            // instance existed. The actions stay disabled until BindAction is called again.
            foreach (var (_, (action, callback, performed, canceled)) in BoundActions)
            {
                action.performed -= callback;
                action.canceled -= callback;
                action.performed -= performed;
                action.canceled -= canceled;
                action.Disable();
            }

            BoundActions.Clear();
            
            // OnDisable and OnDestroy both run this. The second run finds an empty table, and
            // removing handlers that are no longer attached has no effect.
            InputSystem.onEvent -= OnInputEvent;

            foreach (var damageable in damageables)
                damageable.DamageEvent -= EnemyDamageEvent;

            foreach (var playerAction in primaryActions)
                playerAction.PrimaryActionEvent -= PlayerPrimaryActionEvent;

            foreach (var enemyStats in stats)
                enemyStats.DeathEvent -= EnemyDeathEvent;

            // See: https://docs.unity3d.com/Packages/com.unity.inputsystem@1.0/api/UnityEngine.InputSystem.InputSystem.html#UnityEngine_InputSystem_InputSystem_onEvent
        }

        public static void SetInputAvailability(bool state)
        {
            // Toggles the action set of every PlayerInput, inactive ones included; this is
            // independent of the actions that BindAction enables.
            var players = FindObjectsByType<PlayerInput>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            foreach (var player in players)
            {
                if (state)
                    player.actions.Enable();
                else
                    player.actions.Disable();
            }
        }
    }
}
