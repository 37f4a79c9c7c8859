// Stand-in for the game's Zorro.Core library: the scene singleton and the singleton asset.
using UnityEngine;

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }
        protected virtual void Awake() => Instance = (T)this;
    }

    public class SingletonAsset<T> : ScriptableObject where T : SingletonAsset<T>, new()
    {
        private static T instance;
        public static T Instance => instance ??= CreateInstance<T>();
    }
}
