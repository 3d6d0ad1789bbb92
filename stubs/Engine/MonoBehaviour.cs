// Stand-in for the engine's MonoBehaviour: the base of game scripts, which receive messages (Awake, Start,
// Update, ...) from the frame loop and can run coroutines.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool onEnableCalled;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, 0);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Coroutines.Start(this, (IEnumerator)m.Invoke(this, null), methodName);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.root == routine);

        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.methodName == methodName);

        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);
    }
}
