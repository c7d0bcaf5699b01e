/*
 * Holds a request path with its csNetwork callback and offers a Monitor lock on the instance
 * itself; DebugCriticalSection has the same Enter and Leave but does nothing.
 */
using UnityEngine;
using System.Threading;

public class ReqURLInfo {
    public string             path;
    public csNetwork.OnNetwork_AckURL    cb;

    public ReqURLInfo(string path, csNetwork.OnNetwork_AckURL cb)
    {
        this.path = path;
        this.cb = cb;        
    }
}

public class CriticalSection
{
    public void Enter() { Monitor.Enter(this); }
    public void Leave() { Monitor.Exit (this); }
    public bool Try() { return Monitor.TryEnter(this); }
}

public class DebugCriticalSection
{
    public void Enter() { return; }
    public void Leave() { return ; }
}
