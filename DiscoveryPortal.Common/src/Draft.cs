namespace DiscoveryPortal.Common;

/// <summary>
/// A semi-immutable abstract record for tracking a value over time.
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract record Draft<T>
{
    /// <summary>
    /// Parameterless construction leaves both values at default(T).
    /// </summary>
    private T committed;
    private T draft;

    protected abstract T ComputeValue(T committed, T draft);
    
    public Draft()
    {
    }
    
    public Draft(T seed)
    {
        committed = seed;
    }
    
    /// <summary>
    /// The draft is not included here; use Value for the combined result.
    /// </summary>
    public T CommittedValue => committed;
    
    public T DraftValue => draft;

    /// <summary>
    /// The value computed from the committed and draft values.
    /// </summary>
    public T Value => ComputeValue(committed, draft);

    /// <summary>
    /// Convert <see cref="Draft{T}"/> instances to their values.
    /// </summary>
    /// <param name="counter">The <see cref="Draft{T}"/> instance to convert.</param>
    /// <returns>The value computed from the committed and draft values.</returns>
    public static implicit operator T(Draft<T> counter) => counter.Value;
    
    /// <summary>
    /// Transfers the draft value to the committed value.
    /// </summary>
    public void Commit()
    {
        // Folds the draft into the base, then clears it so the same amount is not counted twice,
        // e.g. committed 10 and draft 5 become committed 15 and draft 0.
        committed = ComputeValue(committed, draft);
        draft = default(T);
    }
    
    /// <summary>
    /// Resets the draft value.
    /// </summary>
    public void Reset() => draft = default(T);
 
    /// <summary>
    /// Sets the draft value (eventually committed).
    /// </summary>
    /// <param name="counter"></param>
    public void Set(T counter) => draft = counter;
}
