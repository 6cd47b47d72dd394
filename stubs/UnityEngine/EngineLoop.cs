// Stand-in for Unity's player loop, which the host drives frame by frame: it wakes components,
// calls Start before their first frame and resumes coroutines. Game time moves a fixed step per
// frame, as with Unity's capture frame rate, so waits cost no real time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private const double FrameTime = 0.02;

        private static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        private static long frameCount;

        private static double time => frameCount * FrameTime;

        public static int routineCount => routines.Count;

        /// <summary>
        /// One frame: Start for the components that have not had it, then every routine whose wait
        /// is over, in the order they were started.
        /// </summary>
        public static void RunFrame()
        {
            frameCount++;
            Coroutine[] running = routines.ToArray();
            MonoBehaviour[] starting = toStart.ToArray();
            toStart.Clear();
            foreach (MonoBehaviour behaviour in starting)
            {
                if (!behaviour.gameObject.destroyed)
                {
                    Invoke(behaviour, "Start");
                }
            }
            foreach (Coroutine routine in running)
            {
                if (routine.stopped || routine.owner.gameObject.destroyed)
                {
                    StopCoroutine(routine);
                }
                else if (time >= routine.resumeTime)
                {
                    Step(routine);
                }
            }
        }

        /// <summary>
        /// Drops every routine and pending Start, as when the program ends.
        /// </summary>
        public static void Reset()
        {
            routines.Clear();
            toStart.Clear();
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            Invoke(behaviour, "Awake");
            toStart.Add(behaviour);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            routines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine routine)
        {
            routine.stopped = true;
            routines.Remove(routine);
        }

        private static void Step(Coroutine routine)
        {
            bool running;
            try
            {
                running = routine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                running = false;
            }

            if (!running || routine.stopped)
            {
                StopCoroutine(routine);
                return;
            }
            // A WaitForSeconds waits that much game time; anything else waits for the next frame.
            routine.resumeTime = routine.routine.Current is WaitForSeconds wait ? time + wait.seconds : time;
        }

        private static void Invoke(MonoBehaviour behaviour, string message)
        {
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(behaviour, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError(e.InnerException);
                    }
                    return;
                }
            }
        }
    }
}
