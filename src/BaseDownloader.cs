/*
 * Abstract base for downloaders a coroutine can yield on: subclasses set _isError, and callers
 * read isError after yielding, then call Dispose.
 */
using UnityEngine;

abstract class BaseDownloader : CustomYieldInstruction
{
    protected bool _isError;
    public bool isError { get { return _isError; } }
    /// <summary>
    /// Does nothing by default, so callers can call Dispose on any subclass.
    /// </summary>
    public virtual void Dispose()
    {
    }
}
