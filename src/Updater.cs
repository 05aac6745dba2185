/*
 * Singleton that rebroadcasts Unity's FixedUpdate, Update and LateUpdate, plus a step after each
 * physics update, to handler lists sorted by priority. Handlers run lowest priority first, and in
 * add order within one priority. A throwing handler is logged without stopping the rest. A removal
 * requested during Invoke waits until that Invoke finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[AddComponentMenu("")]
public class Updater : Singleton<Updater>
{
    /// <summary>
    /// Priorities stay sorted, with handlers[k] holding the handlers for priorities[k]; the two
    /// lists always change together.
    /// </summary>
    public class PrioritizedEvent
    {
        List<int> priorities = new List<int>();
        List<List<Action>> handlers = new List<List<Action>>();
        int currentlyIterating = 0;
        Queue<Action> handlersToRemove = new Queue<Action>();

        public void Add(int priority, Action handler)
        {
            // A miss returns the complement of the insertion index: with priorities -70 and 0,
            // adding 5 gives ~2 and inserts at index 2.
            int index = priorities.BinarySearch(priority);
            if (index < 0)
            {
                priorities.Insert(~index, priority);
                handlers.Insert(~index, new List<Action>());
                handlers[~index].Add(handler);
            }
            else
            {
                handlers[index].Add(handler);
            }
        }

        public void Add(Action handler)
        {
            Add(0, handler);
        }

        public void Remove (Action handler)
        {
            if (currentlyIterating > 0)
            {
                handlersToRemove.Enqueue(handler);
            }
            else
            {
                RemoveNow(handler);
            }
        }

        public void RemoveNow (Action handler)
        {
            // Removes one occurrence per priority and drops priorities left empty; walking
            // backward keeps the remaining indices valid.
            for (int i = handlers.Count - 1; i >= 0; --i)
            {
                handlers[i].Remove(handler);
                if (handlers[i].Count == 0)
                {
                    priorities.RemoveAt(i);
                    handlers.RemoveAt(i);
                }
            }
        }

        public void Invoke()
        {
            // This is a counter rather than a flag, so nested Invoke calls still defer removals.
            currentlyIterating++;

            for (int i = 0; i < handlers.Count; ++i)
            {
                for (int j = 0; j < handlers[i].Count; ++j)
                {
                    var h = handlers[i][j];
                    try
                    {
                        h();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            currentlyIterating--;
            while (handlersToRemove.Count > 0)
            {
                var h = handlersToRemove.Dequeue();
                RemoveNow(h);
            }
        }
    }

    public PrioritizedEvent OnFixedUpdate = new PrioritizedEvent();
    public PrioritizedEvent OnLateFixedUpdate = new PrioritizedEvent();
    public PrioritizedEvent OnUpdate = new PrioritizedEvent();
    public PrioritizedEvent OnLateUpdate = new PrioritizedEvent();

    void Start()
    {
        StartCoroutine(LateFixedUpdate());
    }

    IEnumerator LateFixedUpdate ()
    {
        while (true)
        {
            // WaitForFixedUpdate resumes after the physics step, so OnLateFixedUpdate handlers see
            // contacts already resolved.
            yield return new WaitForFixedUpdate();
            OnLateFixedUpdate.Invoke();
        }
    }

    void FixedUpdate()
    {
        OnFixedUpdate.Invoke();
    }

    void Update()
    {
        OnUpdate.Invoke();
    }

    void LateUpdate()
    {
        OnLateUpdate.Invoke();
    }
}
