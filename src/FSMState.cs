/*
 * Base for states run by FSMSystem<T>: each carries a fixed integer ID and implements Enter,
 * Execute and Exit against its owner; Value1 and Value2 are free parameters.
 */
using UnityEngine;
using CalmeRel;

public abstract class FSMState<T>
{
    private int _stateID;
    public abstract void Enter(T owner);
    public abstract void Execute(T owner);
    public abstract void Exit(T owner);
    
    public FSMState(int stateID)
    {
        _stateID = stateID;
    }

    public int StateID { get { return _stateID; } }
    public FSMSystem<T> OwnerSystem { get; set; }
    public float Value1 { get; set; }
    public float Value2 { get; set; }
}
