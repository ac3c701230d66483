/*
 * Exposes the component's Unity lifecycle callbacks as inspector-assignable UnityEvents, so
 * listeners run on awake, start, enable, disable and destroy without extra code.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameObjectEvents : MonoBehaviour
{
    public UnityEvent OnAwake;
    public UnityEvent OnStart;
    public UnityEvent OnEnableEvent;
    public UnityEvent OnDisableEvent;
    public UnityEvent OnDestroyEvent;

    void Awake()
    {
        OnAwake.Invoke();
    }

    void Start()
    {
        OnStart.Invoke();
    }

    void OnEnable()
    {
        OnEnableEvent.Invoke();
    }

    void OnDisable()
    {
        OnDisableEvent.Invoke();
    }

    void OnDestroy()
    {
        OnDestroyEvent.Invoke();
    }
}
