/*
 * Routes game-wide signals to listeners through one static table that maps each signal type to a
 * combined multicast delegate of Callback, Callback<T> or Callback<T, U>. Adding validates the
 * handler, creates the entry on first use, rejects an exact duplicate when safe is set and rejects
 * a handler whose delegate type differs from the one already registered, then combines it.
 * Removing subtracts the handler and drops the entry once no handlers remain. Send looks up the
 * entry and invokes it only if it casts to the callback type that matches the arguments given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Signal 
{
    /// <summary>
    /// Each value is the combined delegate for one signal; validation keeps all handlers under a
    /// key at one delegate type so the casts in AddListener, RemoveListener and Send hold.
    /// </summary>
    public static Dictionary<SignalType, Delegate> mEventTable = new Dictionary<SignalType, Delegate>();

    public static void AddListener(SignalType signalType, Callback handler, bool safe = true)
    {
        bool validate = ValidateAddListener(signalType, handler, safe);
        if (!validate)
            return;

        // The cast is needed because + on delegates only combines typed delegates; on the first
        // add the entry is null, and combining null with the handler yields the handler itself.
        mEventTable[signalType] = (Callback)mEventTable[signalType] + handler;
    }

    public static void AddListener<T>(SignalType signalType, Callback<T> handler, bool safe = true)
    {
        bool validate = ValidateAddListener(signalType, handler, safe);
        if (!validate)
            return;

        mEventTable[signalType] = (Callback<T>)mEventTable[signalType] + handler;
    }

    public static void AddListener<T, U>(SignalType signalType, Callback<T, U> handler, bool safe = true)
    {
        bool validate = ValidateAddListener(signalType, handler, safe);
        if (!validate)
            return;

        mEventTable[signalType] = (Callback<T, U>)mEventTable[signalType] + handler;
    }

    public static bool ValidateAddListener(SignalType signalType, Delegate listener, bool safe)
    {
        if (listener == null)
        {
            Debug.LogWarning("Error - Listener Delegate is null");
            return false;
        }

        // The key is created with a null value so the caller can read and combine it without a
        // missing-key check.
        if (!mEventTable.ContainsKey(signalType))
            mEventTable.Add(signalType, null);

        Delegate d = mEventTable[signalType];

        if (d != null && safe)
        {
            // check for duplicate signal being added
            var invocationList = d.GetInvocationList();
            foreach (var invocation in invocationList)
            {
                // Delegate equality matches both target and method, so the same method on the same
                // object counts as a duplicate while the same method on another object does not.
                if (invocation == listener)
                {
                    Debug.LogWarning("Error - You are trying to register the same signal Listener twice: " + signalType + "-" + listener.Method.Name);
                    return false;
                }
            }
        }
        // A signal first registered with Callback<int> cannot then take a Callback<string> or a
        // plain Callback, since the combining cast in AddListener needs one delegate type per key.
        if (d != null && d.GetType() != listener.GetType())
        {
            Debug.LogWarning("Error - Attempting to add listener of type: " + listener.GetType().Name + ", shoudl be type: " + d.GetType().Name);
            return false;
        }
        return true;
    }

    public static void RemoveListener(SignalType signalType, Callback handler)
    {
        bool validate = ValidateRemoveListener(signalType, handler);
        if (!validate)
            return;

        // Subtracting a handler that was never added leaves the delegate as it was; subtracting
        // the last one yields null, which OnRemove then uses to drop the key.
        mEventTable[signalType] = (Callback)mEventTable[signalType] - handler;
        OnRemove(signalType);
    }

    public static void RemoveListener<T>(SignalType signalType, Callback<T> handler)
    {
        bool validate = ValidateRemoveListener(signalType, handler);
        if (!validate)
            return;

        mEventTable[signalType] = (Callback<T>)mEventTable[signalType] - handler;
        OnRemove(signalType);
    }

    public static void RemoveListener<T, U>(SignalType signalType, Callback<T, U> handler)
    {
        bool validate = ValidateRemoveListener(signalType, handler);
        if (!validate)
            return;

        mEventTable[signalType] = (Callback<T, U>)mEventTable[signalType] - handler;
        OnRemove(signalType);
    }

    //private methods
    static bool ValidateRemoveListener(SignalType signalType, Delegate listener)
    {
        if (mEventTable.ContainsKey(signalType))
        {
            // signal is in the dictionary
        }
        else
        {
            Debug.Log("Cannot Remove Listener. Event Table does not contain the event name: " + signalType);
            return false; // cannot remove new listener
        }

        if (listener == null)
        {
            Debug.LogWarning("warning - Listener is Null");
            return false;
        }

        // Removal needs an entry whose delegate type is exactly the handler's, because the
        // subtraction cast in RemoveListener depends on it.
        if (mEventTable[signalType].GetType() != listener.GetType())
        {
            Debug.LogWarning("Warning - Type signature does not match when attempting to remove listener.");
            return false;
        }

        return true;
    }

    static void OnRemove(SignalType signalType)
    {
        if (mEventTable[signalType] == null)
        {
            //no other signals subscrubed to this event, safe to remove complete from collection 
            mEventTable.Remove(signalType);
        }
    }

    /// <summary>
    /// Broadcase a signal with no data to the rest of the game
    /// </summary>
    public static void Send(SignalType signalType)
    {
        if (!mEventTable.ContainsKey(signalType))
        {
            return;
        }

        Delegate d;
        if (mEventTable.TryGetValue(signalType, out d))
        {
            Callback callback = d as Callback;

            if (callback == null)
            {
                Debug.LogWarning("Signal Error - Callback is Null.");
                return;
            }
            else
            {
                // Handlers run in registration order on the calling thread, and an exception
                // thrown by one stops the rest.
                callback();
            }
        }
    }

    /// <summary>
    /// Broadcase a signal with one piece of data to the rest of the game
    /// </summary>
    public static void Send<T>(SignalType signalType, T arg1)
    {
        if (!mEventTable.ContainsKey(signalType))
        {
            return;
        }

        Delegate d;
        if (mEventTable.TryGetValue(signalType, out d))
        {
            // A signal registered with Callback<float> but sent as Send<int> fails this cast, so
            // the mismatch is logged and no listener runs.
            Callback<T> callback = d as Callback<T>;

            if (callback == null)
            {
                Debug.LogWarning("Signal Error - Callback is Null.");
                return;
            }
            else
            {
                callback(arg1);
            }
        }
    }

    /// <summary>
    /// Broadcast a signal with 2 pieces of data to the rest of the game
    /// </summary>
    public static void Send<T, U>(SignalType signalType, T arg1, U arg2)
    {
        if (!mEventTable.ContainsKey(signalType))
        {
            return;
        }

        Delegate d;
        if (mEventTable.TryGetValue(signalType, out d))
        {
            Callback<T, U> callback = d as Callback<T, U>;

            if (callback == null)
            {
                Debug.LogWarning("Signal Error - Callback is Null.");
                return;
            }
            else
            {
                callback(arg1, arg2);
            }
        }
    }

    public static void ClearAllListenersForSignal(SignalType signalType)
    {
        if (!mEventTable.ContainsKey(signalType))
        {
            return;
        }

        mEventTable.Remove(signalType);        
    }

    public static void ClearAll()
    {
        // Keys are copied first because removing from a Dictionary while enumerating its Keys
        // throws InvalidOperationException.
        List<SignalType> removeList = new List<SignalType>();

        foreach (SignalType key in mEventTable.Keys)
        {
            removeList.Add(key);
        }

        for (int i = 0; i < removeList.Count; i++)
        {
            mEventTable.Remove(removeList[i]);
        }
        removeList.Clear();
    }

    public static string RegisteredListeners()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine("-------------- SIGNAL LISTENERS -------------\n");

        // Each entry is listed as its key and combined delegate, followed by the target object and
        // method of every handler in invocation order.
        foreach (KeyValuePair<SignalType, Delegate> entry in mEventTable)
        {
            sb.AppendLine("    " + entry.Key.ToString() + " - " + entry.Value);

            Delegate dele = entry.Value;
            var invocationList = dele.GetInvocationList();
            foreach (var invocation in invocationList)
            {
                sb.AppendLine("         " + invocation.Target + " / " + invocation.Method);
            }
        }

        return sb.ToString();
    }
}
