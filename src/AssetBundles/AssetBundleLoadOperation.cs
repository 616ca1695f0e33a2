/*
 * Base for asset bundle loads that can be yielded from a Unity coroutine: MoveNext returns true
 * until the subclass's IsDone reports completion, and Current is always null.
 */
using System.Collections;

using UnityEngine;

namespace AssetBundles
{
public abstract class AssetBundleLoadOperation : IEnumerator
{
    protected string m_error = string.Empty;

    public string Error
    {
        get {return m_error;}
        protected set {m_error = value;}
    }

    public abstract bool UpdateOperation ();
    public abstract bool IsDone ();

    protected AssetBundleLoadOperation ()
    {}

    public object Current
    {
        get { return null; }
    }

    public bool MoveNext()
    {
        return !IsDone();
    }

    public void Reset()
    {}
}

} // namespace AssetBundles
