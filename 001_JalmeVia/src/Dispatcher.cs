/*
 * Runs actions on the thread that calls Update: any thread queues work with Dispatch under a lock,
 * and each Update moves the queue into a second list and runs it outside the lock.
 */
using System;
using System.Collections.Generic;

public class Dispatcher : MonoSingleton<Dispatcher>
{
    List<Action> queue;
    List<Action> dequeue;

    protected override void Init()
    {
        queue = new List<Action>();
        dequeue = new List<Action>();
    }

    void Update()
    {
        lock (queue)
        {
            // Copying first and running outside the lock lets actions call Dispatch without
            // deadlock; those calls land in queue and run on the next Update.
            dequeue.AddRange(queue);
            queue.Clear();
        }
        for (int i = 0, size = dequeue.Count; i < size; ++i)
        {
            try
            {
                // Exceptions are logged, so that one failing action does not stop the rest.
                dequeue[i]();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        dequeue.Clear();
    }

    public void Dispatch(Action action)
    {
        lock (queue)
        {
            queue.Add(action);
        }
    }
}
