/// <summary>
/// Looks up an object of type T by a GuidRef&lt;T&gt; reference.
/// </summary>
public interface IObjManager<T, TR> where TR : GuidRef<T>
{
    T Get(TR guidRef);
}
