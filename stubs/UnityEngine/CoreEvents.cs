// Plain stand-in for Unity events and scene management (UnityEngine.Events, UnityEngine.SceneManagement): listener lists, scene loads through EngineHost.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void RemoveListener(UnityAction call) => calls.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);

        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is defined; Unity's enum also has Additive.
    /// </summary>
    public enum LoadSceneMode
    {
        Single = 0
    }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static int sceneCountInBuildSettings => EngineHost.SceneCount;

        public static Scene GetActiveScene() => new Scene { buildIndex = EngineHost.activeScene };

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (!EngineHost.HasScene(sceneBuildIndex))
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " is not registered");
                return null;
            }
            var op = new AsyncOperation();
            // The scene loads all at once during the next Frame, after Update; Unity may spread an
            // async load across frames.
            EngineHost.QueueLoad(sceneBuildIndex, op);
            return op;
        }
    }
}
